/*
 * A jump ability that lifts the vehicle by moving its transform directly rather than through
 * physics forces. Use triggers the animation and sound, then starts the jump at once or after
 * jumpDelay. DelayedJump saves the body's velocity and makes the body kinematic. Update raises the
 * vehicle at jumpSpeed toward jumpEndY while carrying it forward horizontally, and on arrival
 * restores dynamics and the saved velocity. Remote copies only replay the jump animation on
 * RPC_USE.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class Jumper : ExtraBase
{
    [Header("Jumper")]
    public float jumpHeight = 2;
    public float jumpSpeed = 1;
    public float velocityInJump = 2;

    public AudioClip jumpSound;
    public Animator animator;
    public float jumpDelay = 0;

    /// <summary>
    /// Jump state shared by DelayedJump and Update. velocity is the body's velocity at the start of
    /// the jump, reused for horizontal drift and restored at the end.
    /// </summary>
    protected bool isJumping;
    protected float jumpEndY;
    protected float jumpCurrentY;
    protected Vector2 velocity;

    /// <summary>
    /// Reads jump height, speed and the in-jump velocity factor from the extra block, and reports a
    /// change only when one of them differs.
    /// </summary>
    public override bool ImportAttributes(JsonData data)
    {
        var haveChanges = false;
        if (data.ContainsKey("extra"))
        {
            var jumpHeight = data["extra"]["jumpHeight"].ToFloat();
            if (this.jumpHeight != jumpHeight)
            {
                this.jumpHeight = jumpHeight;
                haveChanges = true;
            }

            var jumpSpeed = data["extra"]["jumpSpeed"].ToFloat();
            if (this.jumpSpeed != jumpSpeed)
            {
                this.jumpSpeed = jumpSpeed;
                haveChanges = true;
            }

            var velocityInJump = data["extra"]["velocityInJump"].ToFloat();
            if (this.velocityInJump != velocityInJump)
            {
                this.velocityInJump = velocityInJump;
                haveChanges = true;
            }
        }
        return base.ImportAttributes(data) || haveChanges;
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        // The flag is cleared before base.Construct runs, so it is already false during base
        // construction.
        this.controllable = false;
        base.Construct(vehicle, slot);
    }

    /// <summary>
    /// Replaces the base control setup. The local player's jumper registers with MatchController,
    /// and an admin vehicle's registers with AdminController; other vehicles register nowhere.
    /// </summary>
    public override void SetControlElements()
    {
        if (this.vehicle.vPlayer && this.vehicle.vPlayer.player != null)
        {
            if (this.isLocal)
                MatchController.RegisterJumper(this);
        }
        else if (this.vehicle.vAdmin)
        {
            AdminController.RegisterJumper(this);
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = content as object[];
        if ((string)data[0] == this.slot.key)
        {
            switch (eventcode)
            {
                case RPC_USE:
                    this.JumpRPC(true);
                    break;
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (this.CanUpdate())
        {
            if (this.isJumping)
            {
                // Height moves linearly at jumpSpeed units per second, so a height of 2 at speed 1
                // takes 2 s. X advances by the saved horizontal velocity times velocityInJump.
                this.jumpCurrentY = Mathf.MoveTowards(this.jumpCurrentY, this.jumpEndY, this.jumpSpeed * Time.deltaTime);
                this.vehicle.transform.position = new Vector3(this.vehicle.transform.position.x + this.velocity.x * this.velocityInJump * Time.deltaTime, this.jumpCurrentY, this.vehicle.transform.position.z);
                // Exact equality is reached because MoveTowards stops at the target value. The
                // body then becomes dynamic again with its pre-jump velocity.
                if (this.jumpCurrentY == this.jumpEndY)
                {
                    this.isJumping = false;
                    this.vehicle.GetComponent<Rigidbody2D>().isKinematic = false;
                    this.vehicle.GetComponent<Rigidbody2D>().velocity = this.velocity;
                }
            }
        }
    }

    public override void Use()
    {
        base.Use();

        if (this.animator != null)
        {
            this.animator.SetTrigger("Jump");
        }

        if (this.jumpSound)
        {
            SoundManager.Play(this.jumpSound);
        }

        if (this.jumpDelay == 0)
        {
            this.DelayedJump();
        }
        else
        {
            this.Invoke("DelayedJump", this.jumpDelay);
        }

        // Only player vehicles in online play broadcast the jump, and remote copies only replay
        // the animation.
        if (this.vehicle.vPlayer && !MatchController.offlineMode)
        {
            var content = new List<object>() { this.slot.key };
            PhotonNetwork.RaiseEvent(RPC_USE, content.ToArray(), true, null);
        }
    }

    public virtual void DelayedJump()
    {
        this.isJumping = true;
        this.velocity = this.vehicle.GetComponent<Rigidbody2D>().velocity;
        // A kinematic body is not moved by gravity or collisions, so the scripted rise is not
        // disturbed.
        this.vehicle.GetComponent<Rigidbody2D>().isKinematic = true;
        this.jumpCurrentY = this.vehicle.transform.position.y;
        // The target is fixed when the jump starts; starting at y 1 with jumpHeight 2 gives
        // jumpEndY 3.
        this.jumpEndY = jumpCurrentY + this.jumpHeight;
    }

    public virtual void JumpRPC(bool replicated)
    {
        if (replicated && this.animator != null)
        {
            this.animator.Play("Jump");
        }
    }

    /// <summary>
    /// Reads AttackSpeed from the base attributes, not from currentAttributes.
    /// </summary>
    public virtual float JumpTime()
    {
        return this.attributes[VehicleAttribute.AttackSpeed];
    }
}
