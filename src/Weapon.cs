/*
 * Extends Additional with attacking, damage rolls, hit and miss handling, and network replication.
 * Attack, OnHit and OnMiss each raise a reliable Photon event when needReplicate is set, with
 * slot.key as the first element, then run the matching local handler on the sender. Receivers
 * reach the same handlers through OnEvent. OnEvent drops any event whose data[0] is not this
 * slot's key and dispatches the rest by event code. GetDamage rolls the damage and records whether
 * it was a crit, which IsLastCrit reports until the next roll.
 */
using UnityEngine;

public class Weapon: Additional {
    [Header("Weapon")]
    public bool attachableToMechanisms;
    public bool needProjectileOnHit;

    [Header("Sounds")]
    public AudioClip shotSound;
    [Range(0, 1)]
    public float shotSoundDelay = 0.5f;
    public AudioClip reloadSound;
    [Range(0, 1)]
    public float reloadSoundDelay = 0.5f;
    public AudioClip hitSound;
    public AudioClip missSound;

    [HideInInspector]
    public bool autoAim;

    [Header("Animations")]
    public Transform rotatable;
    public Animator animator;
    public float minAngle;
    public float maxAngle;
    public float rotationRate;
    public float animationTime = 1;

    protected float currentAngle;
    /// <summary>
    /// Set only by GetDamage, so IsLastCrit must be read after the GetDamage call for the same
    /// shot.
    /// </summary>
    protected bool lastCrit;

    /// <summary>
    /// The animator hash is computed once per instance and played in DeathColliders.
    /// </summary>
    private int deathAnimHash = Animator.StringToHash("Death");

    /// <summary>
    /// This is true only when MaxDamage is strictly greater than Damage; equal values give fixed
    /// damage.
    /// </summary>
    public bool randomDamage => currentAttributes[VehicleAttribute.MaxDamage] > currentAttributes[VehicleAttribute.Damage];

    public override void Construct(VehicleBase vehicle, BodySlot slot = null) {
        // Captures the rotatable's current z Euler angle, which Unity reports in the 0 to 360
        // range, as the starting angle.
        if (rotatable) {
            currentAngle = rotatable.localRotation.eulerAngles.z;
        }

        base.Construct(vehicle, slot);
    }

    public override void SetControlElements() {
        // A player-owned vehicle registers its weapon only for the local player and only when the
        // weapon is controllable. Otherwise an admin vehicle registers with AdminController.
        if(vehicle.vPlayer && vehicle.vPlayer.player != null) {
            if (controllable && vehicle.vPlayer.player.IsLocal) {
                // Registers unless the slot's owner is a controllable MechanismBase. Ranged
                // weapons register even in that case.
                if (!(slot.owner is MechanismBase) || !(slot.owner as MechanismBase).isControllable || this is Ranged) {
                    MatchController.RegisterWeapon(this);
                }
            }
        }else if(vehicle.vAdmin && controllable) {
            // Same owner rule as the player branch, but registered with AdminController.
            if (!(slot.owner is MechanismBase) || !(slot.owner as MechanismBase).isControllable || this is Ranged) {
                AdminController.RegisterWeapon(this);
            }
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid) {
        object[] data = (object[])content;
        // Every instance that receives the event checks the key first, so only the weapon in the
        // matching slot reacts.
        if ((string)data[0] != slot.key) {
            return;
        }

        switch (eventcode) {
            case (byte)NetworkEvents.Attack:
                // Remote copies pass replicated = true; the sender's own call in Attack passes
                // false.
                AttackRPC(true, data);
                break;
            case (byte)NetworkEvents.OnHit:
                // Payload layout is [key, x, y, damage, isCrit, hasArmor, playSound], matching
                // OnHit below; z is 0. playSound defaults to true when the array has six or fewer
                // elements.
                OnHitRep(new Vector3((float)data[1], (float)data[2]), (float)data[3], (bool)data[4], (bool)data[5], data.Length > 6 ? (bool)data[6] : true);
                break;
            case (byte)NetworkEvents.OnMiss:
                OnMissRep();
                break;
            default:
                base.OnEvent(eventcode, content, senderid);
                break;
        }
    }

    public override void Use() {
        base.Use();
        Attack();
    }

    protected virtual void Attack() {
        // Subclasses can extend the payload through GetAttackEventContent; the same array is sent
        // and also passed to the local AttackRPC.
        object[] attackContent = GetAttackEventContent().ToArray();

        if (needReplicate) {
            PhotonNetwork.RaiseEvent((byte)NetworkEvents.Attack, attackContent, true, null);
        }

        AttackRPC(false, attackContent);
    }

    /// <summary>
    /// Overrides must leave slot.key at index 0, because OnEvent reads it from data[0].
    /// </summary>
    protected virtual System.Collections.Generic.List<object> GetAttackEventContent(System.Collections.Generic.List<object> objects= null) {
        // slot.key is appended, so it lands at index 0 only when the list passed in is null or
        // empty.
        if (objects == null) {
            objects = new System.Collections.Generic.List<object>();
        }

        objects.Add(slot.key);
        return objects;
    }

    /// <summary>
    /// The base version does nothing; subclasses carry out the attack here, with replicated telling
    /// a received event from a local one.
    /// </summary>
    protected virtual void AttackRPC(bool replicated = false, object[] content = null) {

    }

    public virtual float GetDamage(Projectile projectile = null) {
        lastCrit = false;
        // Example: Damage 10 and MaxDamage 15 give a float from Random.Range between 10 and 15,
        // say 12. A crit with CritMultiplier 1.5 then turns that into 18.
        float damage = randomDamage ? Random.Range(currentAttributes[VehicleAttribute.Damage], currentAttributes[VehicleAttribute.MaxDamage]):currentAttributes[VehicleAttribute.Damage];
        if (CWUtils.Chance(currentAttributes[VehicleAttribute.CritChance], 1, 100)) {
            lastCrit = true;
            damage *= currentAttributes[VehicleAttribute.CritMultiplier];
        }

        return damage;
    }

    public virtual bool IsLastCrit() {
        return lastCrit;
    }

    public virtual bool CheckHit(Additional additional) {
        // MissChance applies only to weapons that are not controllable, while the target's Evasion
        // is checked for every attack; either roll succeeding makes the attack miss.
        if(!controllable && CWUtils.Chance(currentAttributes[VehicleAttribute.MissChance], 1, 100)) {
            return false;
        }

        if (CWUtils.Chance(additional.currentAttributes[VehicleAttribute.Evasion], 1, 100)) {
            return false;
        }
        return true;
    }

    public virtual float AttackTime() {
        // Returns the AttackSpeed attribute unchanged.
        return currentAttributes[VehicleAttribute.AttackSpeed];
    }

    public virtual void OnDamageCollider(Collider2D collider) {
        
    }

    public virtual void OnHit(Projectile projectile, float damage, bool isCrit, bool hasArmor, bool playSound = true) {

    }

    public virtual void OnHit(Vector3 hitPosition, float damage, bool isCrit, bool hasArmor, bool playSound = true) {
        // Sends the hit in the layout OnEvent reads, then shows it locally through OnHitRep.
        if (needReplicate) {
            PhotonNetwork.RaiseEvent((byte)NetworkEvents.OnHit, new object[] { slot.key, hitPosition.x, hitPosition.y, damage, isCrit, hasArmor, playSound }, true, null);
        }

        OnHitRep(hitPosition, damage, isCrit, hasArmor, playSound);
    }

    public virtual void OnHitRep(Vector3 hitPosition, float damage, bool isCrit, bool hasArmor, bool playSound = true) {
        // The sound needs playSound, an assigned clip and positive damage. The floating damage
        // number below is spawned in every case, including zero damage.
        if (playSound && hitSound && damage > 0) {
            SoundManager.Play(hitSound, 1f, false);
        }

        // The damage number is parented to the GUI canvas and always tagged as physical damage.
        FlyDamage instance = CWUtils.Instantiate(GameSettings.FlyDamagePrefab, Gui.canvas.transform, false, true, false);
        instance.Init(hitPosition, damage, isCrit, hasArmor, DamageType.Physical);
    }

    public virtual void OnMiss(Projectile projectile = null) {
        // Only the slot key is sent, because OnMissRep needs no other data.
        if (needReplicate) {
            PhotonNetwork.RaiseEvent((byte)NetworkEvents.OnMiss, new object[] { slot.key }, true, null);
        }

        OnMissRep();
    }

    public virtual void OnMissRep() {
        if (missSound) {
            SoundManager.Play(missSound, 1f, false);
        }
    }

    protected override void Update() {
        base.Update();

        if (!CanUpdate()) {
            return;
        }

        if (vehicle.vPreview) {
            return;
        }
    }

    protected override System.Collections.IEnumerator DeathColliders() {
        // Waits for the base coroutine to finish before playing the death animation. Angular
        // velocity is zeroed only when both an animator and a Rigidbody2D are present.
        yield return StartCoroutine(base.DeathColliders());

        if (animator) {
            animator.Play(deathAnimHash);
            Rigidbody2D rig = GetComponent<Rigidbody2D>();
            if (rig) {
                rig.angularVelocity = 0;
            }
        }
    }
}
