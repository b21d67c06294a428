/*
 * Drives one harpoon shot for the Garpun weapon. Init links the chain to the weapon and turns
 * colliders off; Activate unparents the head, rolls the miss chance once and starts flight; Update
 * moves it forward while turning its nose toward straight down. The trigger callback resolves
 * contacts, asks the weapon to roll a hit on enemy parts and reports hits back through
 * weapon.OnHit, after which the weapon calls AttachTo to pin the head. Once attached, the
 * projectile watches the part it is stuck in and removes itself holdTime plus one second later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GarpunProjectile : MonoBehaviour
{
    public float force;
    public float fallingSpeed;
    /// <summary>
    /// Extra distance the head is pushed along its flight direction on impact, so it sits inside
    /// the surface it hit.
    /// </summary>
    public float insertion = 0.3f;
    public Transform chainstart;
    public Chain chain;

    protected Garpun weapon;
    protected bool replicated;
    protected bool launched;
    protected VehicleOrientation direction;
    protected bool missed;

    /// <summary>
    /// Parts already rolled against during this flight, so a part is tested only once even when
    /// several of its colliders trigger.
    /// </summary>
    protected List<Additional> checkedHits = new List<Additional>();

    private Additional attachedPart;
    private bool attached;

    public void Init(Garpun weapon)
    {
        // Colliders stay off while the projectile waits on the weapon, so it cannot trigger
        // anything before launch.
        SetColliders(false);

        this.weapon = weapon;
        this.chain.Init(this.chainstart, this.weapon.chainstart);
    }

    public virtual void Activate(bool replicated)
    {
        // Unparenting lets the head fly in world space instead of following the vehicle.
        transform.parent = null;
        SetColliders(true);
        this.replicated = replicated;
        // The miss roll is taken once at launch. A missed shot still flies, but it passes through
        // enemy parts and shows a popup only on the first one.
        this.missed = CWUtils.Chance(weapon.currentAttributes[VehicleAttribute.MissChance]);
        this.direction = weapon.direction;
        if (this.direction == VehicleOrientation.Right)
        {
            // Mirroring on X flips the graphic for rightward shots. Movement direction is chosen
            // separately in Update.
            transform.localScale = new Vector3(-1, 1, 1);
        }
        this.launched = true;
    }

    public void SetColliders(bool state)
    {
        var colliders = transform.GetComponentsInChildrenAll<Collider2D>(true);
        foreach (var cl in colliders)
        {
            cl.enabled = state;
        }
    }

    protected virtual void Update()
    {
        if (this.launched)
        {
            // Each frame the head advances force units per second. Its z angle turns toward 90 for
            // left shots or -90 for right shots at fallingSpeed degrees per second, which bends
            // the path downward; for example, fallingSpeed 45 takes 2 s to point straight down
            // from level.
            var newRotation = transform.rotation.eulerAngles;
            if (this.direction == VehicleOrientation.Left)
            {
                transform.Translate(Vector3.left * force * Time.deltaTime, Space.Self);
                newRotation.z = Mathf.MoveTowardsAngle(newRotation.z, 90, fallingSpeed * Time.deltaTime);
            }
            else
            {
                transform.Translate(Vector3.right * force * Time.deltaTime, Space.Self);
                newRotation.z = Mathf.MoveTowardsAngle(newRotation.z, -90, fallingSpeed * Time.deltaTime);
            }
            transform.rotation = Quaternion.Euler(newRotation);
        }
        else if (this.attached)
        {
            // When the part the head is stuck in dies or is destroyed, the chain is released and
            // the object is removed holdTime + 1 seconds later.
            if (this.attachedPart == null || !this.attachedPart.isAlive)
            {
                this.attached = false;
                this.DetachChain();
                Invoke("DestroyMe", this.weapon.holdTime + 1);
            }
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (this.launched)
        {
            // Each contact is resolved to its owning part by walking up the hierarchy; colliders
            // that belong to no part are handled in the else branch.
            var additional = other.GetComponentInParentRecursively<Additional>(true);
            if (additional)
            {
                // Replicated copies never resolve part hits themselves, because the owner's
                // RPC_HIT drives their attachment through Garpun.AttachRPC. Parts of the shooter's
                // own vehicle are ignored.
                if (!this.replicated && additional.vehicle != weapon.vehicle)
                {
                    if (!this.missed && !additional.immortal && !this.checkedHits.Contains(additional))
                    {
                        this.checkedHits.Add(additional);
                        if (weapon.CheckHit(additional))
                        {
                            // On a hit the colliders are removed so no further triggers fire. The
                            // head is pushed insertion units deeper and parented to the collider
                            // it hit, and the weapon receives the slot key, the collider's name
                            // and the local pose, so remote copies can find the same transform.
                            this.RemoveComponents<Collider2D>();
                            transform.Translate(((this.direction == VehicleOrientation.Left) ? Vector3.left : Vector3.right) * insertion, Space.Self);
                            transform.SetParent(other.transform);
                            weapon.OnHit(additional.slot ? additional.slot.key : null, other.transform.name, transform.localPosition, transform.localRotation);
                            this.launched = false;
                        }
                        else
                        {
                            // A failed roll leaves the projectile flying, so it can still hit
                            // another part further along its path.
                            this.weapon.MakeFlyDamage(transform.position, -1f, false);
                        }
                    }
                    else
                    {
                        // For a missed shot only the first enemy part touched shows a zero-damage
                        // popup; later contacts are skipped because checkedHits is no longer
                        // empty.
                        if (this.missed && this.checkedHits.Count == 0)
                        {
                            this.checkedHits.Add(additional);
                            this.weapon.MakeFlyDamage(transform.position, 0f, false);
                        }
                    }
                }
            }
            else
            {
                // Any collider that is neither a part nor another projectile stops the head where
                // it is. OnHit with a null slot key and name makes the weapon pin it in world
                // space.
                var projectile = other.transform.GetComponentInParentRecursively<Projectile>(true);
                if (!projectile)
                {
                    this.RemoveComponents<Collider2D>();
                    transform.Translate(((this.direction == VehicleOrientation.Left) ? Vector3.left : Vector3.right) * insertion, Space.Self);

                    this.weapon.OnHit(null, null, transform.position, transform.rotation);
                    this.launched = false;
                }
            }
        }
    }

    /// <summary>
    /// Called by the weapon once a hit is settled. A null parent pins the head at a world pose and
    /// drops the chain, while a parent makes the pose local. Only a non-null part is tracked for
    /// the death check in Update.
    /// </summary>
    public virtual void AttachTo(Transform parent, Vector3 position, Quaternion rotation, Additional part)
    {
        this.launched = false;
        if (part)
        {
            this.attachedPart = part;
            this.attached = true;
        }

        if (parent)
        {
            transform.SetParent(parent);
            transform.localPosition = position;
            transform.localRotation = rotation;
        }
        else
        {
            transform.position = position;
            transform.rotation = rotation;
            this.DetachChain();
        }
        // Cleanup is scheduled whether or not a part was hooked; for example, holdTime 3 removes
        // the head 4 seconds after attaching.
        Invoke("DestroyMe", this.weapon.holdTime + 1);
    }

    public void DetachChain()
    {
        this.chain.Disconnect();
    }

    private void DestroyMe()
    {
        Destroy(this.gameObject);
    }
}
