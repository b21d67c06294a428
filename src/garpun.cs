/*
 * A harpoon weapon that fires a GarpunProjectile, tethers the enemy car to its vehicle with a
 * distance joint on a hit, and damages the hooked part over time. Use replicates the shot, and
 * Shot launches the prepared projectile and schedules a fresh one after the attack-speed delay.
 * The projectile reports contacts through CheckHit and OnHit; OnHit applies damage on the owner
 * and replicates the hit, then AttachRPC pins the projectile and calls SetDistanceJoint. Update
 * keeps the kinematic holder body at the vehicle, shortens the joint toward the enemy and releases
 * it after holdTime or when the part dies, while PeriodicDamage hurts the part as the vehicle
 * backs away.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

[RequireComponent(typeof(DistanceJoint2D))]
public class Garpun : ExtraBase
{
    [Header("Garpun")]
    public float periodicalDamage;
    public float damagePeriod;

    public Animator animator;
    public GarpunProjectile projectile;
    public Transform chainstart;
    public float holdTime;

    /// <summary>
    /// The joint used for tethering is the one Construct adds to holder, not a component on this
    /// object.
    /// </summary>
    private DistanceJoint2D dj2d;
    private Additional attachedPart;
    /// <summary>
    /// prepared is the projectile waiting on the weapon; launched is the last one fired, kept for
    /// attaching and for releasing the chain.
    /// </summary>
    private GarpunProjectile prepared;
    private GarpunProjectile launched;
    /// <summary>
    /// Time of the latest tether, compared with holdTime in Update.
    /// </summary>
    private float attachTime;

    protected bool lastCrit;

    private bool replicatedShot;
    private object[] attachParams;

    private Rigidbody2D holder;

    public override bool ImportAttributes(JsonData data)
    {
        bool haveChanges = false;
        if (data.ContainsKey("extra"))
        {
            // Each value is overwritten, and a change reported, only when it differs from the
            // JSON. base.ImportAttributes sits first in the || so it always runs.
            if (this.periodicalDamage != data["extra"]["periodicalDamage"].ToFloat())
            {
                this.periodicalDamage = data["extra"]["periodicalDamage"].ToFloat();
                haveChanges = true;
            }
            if (this.damagePeriod != data["extra"]["damagePeriod"].ToFloat())
            {
                this.damagePeriod = data["extra"]["damagePeriod"].ToFloat();
                haveChanges = true;
            }
        }
        return base.ImportAttributes(data) || haveChanges;
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);

        // The template projectile is hidden; the copies made in PrepareProjectile are the ones
        // that fly.
        projectile.gameObject.SetActive(false);
        PrepareProjectile();

        // Preview vehicles get no physics tether and no periodic damage.
        if (vehicle.vPreview == null)
        {
            // The kinematic holder is a standalone scene object that Update moves to the vehicle;
            // the joint on it holds the enemy car within range.
            holder = new GameObject().AddComponent<Rigidbody2D>();
            holder.isKinematic = true;

            dj2d = holder.gameObject.AddComponent<DistanceJoint2D>();
            // maxDistanceOnly lets the cars come closer but not move apart beyond distance.
            // Auto-configure is off, so the values set in SetDistanceJoint and Update stay in
            // place.
            dj2d.maxDistanceOnly = true;
            dj2d.autoConfigureDistance = false;
            dj2d.enabled = false;
            dj2d.enableCollision = true;

            // Only the owning client or a bot runs the damage timer, which starts at once and
            // repeats every damagePeriod seconds.
            if (this.isControlledByBot || this.isLocal)
            {
                this.InvokeRepeating("PeriodicDamage", 0, this.damagePeriod);
            }
        }
    }

    private void PeriodicDamage()
    {
        // Damage is dealt only while the vehicle moves backward, the tether is active and the
        // hooked part is alive.
        if (this.vehicle.vPlayer.IsMovingBackward && this.dj2d != null && this.dj2d.enabled && this.attachedPart != null && this.attachedPart.isAlive)
        {
            this.attachedPart.ApplyDamage(this.periodicalDamage);
            this.MakeFlyDamage(this.attachedPart.transform.position, this.periodicalDamage, false, this.attachedPart.GetArmor() > 0);
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = content as object[];
        // Events reach every weapon, so only those carrying this slot's key are handled. RPC_HIT
        // unpacks the payload in the order OnHit sends it: slot key, name, position, rotation.
        if ((string)data[0] == this.slot.key)
        {
            switch (eventcode)
            {
                case RPC_USE:
                    this.Shot(true);
                    break;

                case RPC_HIT:
                    this.AttachRPC((string)data[1], (string)data[2], (Vector3)data[3], (Quaternion)data[4]);
                    break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }

    public virtual void PrepareProjectile()
    {
        // The copy is placed under the template's parent and linked to this weapon, which keeps
        // its colliders off until launch.
        this.prepared = projectile.Instantiate<GarpunProjectile>(this.projectile.transform, true, true, true);
        this.prepared.transform.parent = this.projectile.transform.parent;
        this.prepared.gameObject.SetActive(true);
        this.prepared.Init(this);
    }

    public override void Use()
    {
        base.Use();
        if (this.needReplicate)
        {
            PhotonNetwork.RaiseEvent(RPC_USE, new object[] { this.slot.key }, true, null);
        }
        this.Shot();
    }

    private void Shot(bool replicated = false)
    {
        // If the previous prepare has not fired yet, the pending one is cancelled and a projectile
        // is made now, so this shot has one to launch.
        if (this.prepared == null)
        {
            this.CancelInvoke("PrepareProjectile");
            this.PrepareProjectile();
        }

        if (this.animator != null)
        {
            this.animator.SetBool("shoot", true);
        }
        this.launched = this.prepared;
        this.prepared = null;
        this.launched.Activate(replicated);

        // The next projectile appears after AttackSpeed seconds; for example, 1.5 makes a new
        // harpoon ready 1.5 s after this shot.
        this.Invoke("PrepareProjectile", this.currentAttributes[VehicleAttribute.AttackSpeed]);
    }

    protected override void Update()
    {
        base.Update();

        if (this.isAlive && this.CanUpdate())
        {
            // The holder follows the vehicle every frame, so the tether stays anchored to the
            // shooter.
            holder.transform.position = vehicle.transform.position;
            if (this.animator != null)
            {
                // The idle clip is scrubbed to the slider position, with the time clamped to 0
                // through 0.999.
                this.animator.Play("idle", -1, Mathf.Clamp(this.sliderValue, 0, 0.999f));
            }
            if (this.dj2d != null)
            {
                // The tether is released once holdTime has passed since SetDistanceJoint or the
                // hooked part has died; with attachTime 10 and holdTime 3 it releases once time
                // passes 13. Releasing also calls LimitMaxSpeed with -1 in place of the cap
                // SetDistanceJoint set.
                if ((this.dj2d.enabled && (this.attachTime + this.holdTime) < this.time) || (this.attachedPart != null && !this.attachedPart.isAlive))
                {
                    this.dj2d.enabled = false;
                    this.vehicle.LimitMaxSpeed(-1);
                    if (this.launched != null)
                    {
                        this.launched.DetachChain();
                        this.attachedPart = null;
                    }
                }
                else
                {
                    // Otherwise the joint length can only shrink: it becomes the smaller of its
                    // current value and the gap to the enemy, but never less than 6. A length of
                    // 12 with a gap of 8 gives 8, and a gap of 4 gives 6.
                    dj2d.distance = Mathf.Min(dj2d.distance, Mathf.Max(6, Vector3.Distance(this.vehicle.transform.position, MatchController.GetEnemyCar(this.vehicle.vPlayer).transform.position)));
                }

            }
        }
    }

    /// <summary>
    /// Two independent rolls: the weapon's miss chance first, then the target part's evasion.
    /// Either one succeeding means no hit.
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
    /// Returns base damage, multiplied by CritMultiplier when the crit roll succeeds, and records
    /// the outcome for IsLastCrit. Damage 40 with multiplier 1.5 gives 60 on a crit.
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

    public void OnHit(string slotKey, string name, Vector3 position, Quaternion rotation)
    {
        // Only the owning client applies damage and replicates the hit. This copy then attaches
        // through AttachRPC, as remote copies do on RPC_HIT.
        if (this.isLocal)
        {
            // No slot key means nothing to damage, as in a world contact.
            if (!string.IsNullOrEmpty(slotKey))
            {
                var enemy = MatchController.GetEnemyCar(this.vehicle.vPlayer);
                var part = enemy.FindPart(slotKey);
                if (part)
                {
                    var damage = part.ApplyDamage(GetDamage());
                    this.MakeFlyDamage(position, damage, this.IsLastCrit(), part.GetArmor() > 0);
                }
            }
            if (this.needReplicate)
            {
                PhotonNetwork.RaiseEvent(RPC_HIT, new object[] { this.slot.key, slotKey, name, position, rotation }, true, null);
            }
        }

        this.AttachRPC(slotKey, name, position, rotation);
    }

    public void AttachRPC(string slotKey, string name, Vector3 position, Quaternion rotation)
    {
        if (this.animator != null)
        {
            this.animator.SetBool("shoot", false);
        }

        // Without a launched projectile the name is cleared, so the world-pin branch runs and does
        // nothing.
        if (this.launched == null)
        {
            name = null;
        }

        if (string.IsNullOrEmpty(name))
        {
            if (this.launched != null)
                this.launched.AttachTo(null, position, rotation, null);
        }
        else
        {
            var enemy = MatchController.GetEnemyCar(this.vehicle.vPlayer);
            var part = enemy.FindPart(slotKey);
            if (part)
            {
                Transform target = part.transform;
                // The hit collider may be a child of the part, so its name is looked up under the
                // part's transform.
                if (part.transform.name != name)
                {
                    target = part.transform.Find(name);
                }
                if (target)
                {
                    this.launched.AttachTo(target, position, rotation, part);
                    // Only a living weapon tethers the enemy and tracks the part for periodic
                    // damage.
                    if (this.isAlive)
                    {
                        this.SetDistanceJoint();
                        this.attachedPart = part;
                    }
                }
                else
                {
                    // When the named child cannot be found, the projectile is pinned where it
                    // currently is.
                    this.launched.AttachTo(null, this.launched.transform.position, this.launched.transform.rotation, null);
                }
            }
            else
            {
                this.launched.AttachTo(null, this.launched.transform.position, this.launched.transform.rotation, null);
            }
        }
    }

    /// <summary>
    /// Records when the tether started for the holdTime check and anchors the joint at the enemy's
    /// forward point in the enemy's local space. The joint starts at the current distance between
    /// the cars, and this vehicle's speed is capped at the enemy's motor speed.
    /// </summary>
    public void SetDistanceJoint()
    {
        var enemy = MatchController.GetEnemyCar(this.vehicle.vPlayer);
        this.attachTime = this.time;

        this.dj2d.connectedBody = enemy.rigidbody2D;
        this.dj2d.connectedAnchor = enemy.transform.InverseTransformPoint(enemy.ForwardPoint);
        this.dj2d.distance = Vector3.Distance(this.vehicle.transform.position, enemy.transform.position);

        this.dj2d.enabled = true;
        this.vehicle.LimitMaxSpeed(enemy.motorSpeed);
    }

    /// <summary>
    /// On destruction the tether and the speed cap are released and the chain is dropped before the
    /// base handling runs.
    /// </summary>
    public override void DestroyedRPC()
    {
        this.dj2d.enabled = false;
        this.vehicle.LimitMaxSpeed(-1);
        if (this.launched != null)
        {
            this.launched.DetachChain();
        }
        base.DestroyedRPC();
    }

    /// <summary>
    /// The holder is a separate scene object, so it goes with this weapon.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (holder)
            Destroy(holder.gameObject);
    }

    /// <summary>
    /// Adds the periodic damage to the base parameter list under period_damage.
    /// </summary>
    public override Dictionary<string, string> GetListOfParams()
    {
        var parameters = base.GetListOfParams();
        parameters.Add("period_damage", this.periodicalDamage.ToString());
        return parameters;
    }
}
