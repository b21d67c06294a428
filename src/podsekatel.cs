/*
 * A melee extra that swings when used and strikes what it touches in the next half second. Use
 * replicates the swing, plays the shot animation through UserRPC and opens a 0.5 s window using
 * used and UnUse. During that window, on the owner or a bot, a trigger contact with a part rolls
 * CheckHit. A hit closes the window, pushes the target's vehicle with an impulse at
 * collisionPoint, applies damage and shows it; a miss shows a miss popup and leaves the window
 * open.
 */
using UnityEngine;
using LitJson;

public class Podsekatel : ExtraBase
{
    [Header("Podsekatel")]
    public Animator animator;
    /// <summary>
    /// The impulse vector applied to the struck vehicle; only x and y come from imported data.
    /// </summary>
    public Vector3 force;
    public Transform collisionPoint;

    protected bool lastCrit;
    private bool used;

    /// <summary>
    /// Overwrites force.x and force.y only when they differ from the JSON. The base import always
    /// runs first.
    /// </summary>
    public override bool ImportAttributes(JsonData data)
    {
        var haveChanges = false;
        if (data.ContainsKey("extra"))
        {
            var forceX = data["extra"]["forceX"].ToFloat();
            if (this.force.x != forceX)
            {
                this.force.x = forceX;
                haveChanges = true;
            }

            var forceY = data["extra"]["forceY"].ToFloat();
            if (this.force.y != forceY)
            {
                this.force.y = forceY;
                haveChanges = true;
            }
        }
        return base.ImportAttributes(data) || haveChanges;
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = content as object[];
        // Remote copies only play the swing animation, and other events go to the base.
        if ((string)data[0] == this.slot.key)
        {
            switch (eventcode)
            {
                case RPC_USE:
                    this.UserRPC();
                    break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }

    /// <summary>
    /// The weapon's miss chance is rolled first, then the target's evasion.
    /// </summary>
    public virtual bool CheckHit(Additional additional)
    {
        if (CWUtils.Chance(this.currentAttributes[VehicleAttribute.MissChance]))
        {
            return false;
        }
        if (CWUtils.Chance(additional.currentAttributes[VehicleAttribute.Evasion]))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Damage 20 with CritMultiplier 2 gives 40 on a crit; lastCrit keeps the result for
    /// IsLastCrit.
    /// </summary>
    public virtual float GetDamage(Projectile projectile = null)
    {
        this.lastCrit = false;
        var damage = this.currentAttributes[VehicleAttribute.Damage];

        if (this.currentAttributes[VehicleAttribute.CritChance] > 0)
        {
            if (CWUtils.Chance(this.currentAttributes[VehicleAttribute.CritChance]))
            {
                this.lastCrit = true;
                damage *= this.currentAttributes[VehicleAttribute.CritMultiplier];
            }
        }
        return damage;
    }

    public virtual bool IsLastCrit()
    {
        return this.lastCrit;
    }

    public override void Use()
    {
        base.Use();

        if (this.isLocal)
        {
            if (this.needReplicate)
            {
                PhotonNetwork.RaiseEvent(RPC_USE, new object[] { this.slot.key }, true, null);
            }
        }

        this.UserRPC();

        this.used = true;
        //Wait for collision
        this.Invoke("UnUse", 0.5f);
    }

    private void UnUse()
    {
        this.used = false;
    }

    public void UserRPC()
    {
        if (this.animator != null)
        {
            this.animator.SetTrigger("shot");
        }
    }

    public override void OnEnterTrigger(Collider2D other)
    {
        // Only the owner or a bot resolves hits; remote copies only show the swing.
        if (this.isLocal || this.isControlledByBot)
        {
            if (this.used)
            {
                var additional = other.transform.GetComponentInParentRecursively<Additional>(false);
                if (additional)
                {
                    if (this.CheckHit(additional))
                    {
                        var damage = this.GetDamage();
                        // Clearing used before applying effects limits each swing to one hit.
                        this.used = false;
                        // The impulse is applied in world space at collisionPoint, so an
                        // off-center push also spins the target.
                        additional.vehicle.rigidbody2D.AddForceAtPosition(this.force, this.collisionPoint.position, ForceMode2D.Impulse);
                        additional.ApplyDamage(damage, other);
                        this.MakeFlyDamage(this.collisionPoint.position, damage, this.IsLastCrit(), additional.GetArmor() > 0);
                    }
                    else
                    {
                        this.MakeFlyDamage(this.collisionPoint.position, -1f, false);
                    }
                }
            }
        }
    }
}
