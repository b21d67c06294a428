/*
 * Drives an acid-spraying weapon. An attack plays the spray effect and switches on a damage
 * collider for `duration` seconds. Each part the collider touches gets an acid debuff owned by
 * this gun, or has its existing one refreshed. Attacks reach other clients through a Photon event
 * keyed by the slot key. Update points the particle streams along the barrel, lets auto-aim set
 * the barrel angle from the distance between cars, fires when reloaded, and turns the barrel
 * toward the target angle.
 */
using UnityEngine;
using LitJson;

public class AcidGun : Weapon 
{
    #region Attributes
    [Header("AcidGun")]
    public ParticleSystem mainEffect;
    public ParticleSystem[] velocityParticles;
    public float duration;										// продолжительность атаки
    public float debufDuration;									// продолжительность дебафа от столкновения с кислотой
    public float damagePeriod;									// период нанесения урона дебафом
    public DamageCollider damageCollider;
    [Header("AI")]
    public float minDistance;									// минимальное растояние между соперниками для автомата
    public float maxDistance;									// максимальное растояние между соперниками для автомата

    /// <summary>
    /// Target barrel angle set by SetSliderValue; Update turns currentAngle toward it a step at a
    /// time.
    /// </summary>
    protected float nextAngle;									// раcчетный угол наклона пушки
    #endregion

    #region BaseUnity
    public override bool ImportAttributes(JsonData data)
    {
        var isModified = false;

        if (data.ContainsKey("extra"))
        {
            float val = data["extra"]["duration"].ToFloat();
            if (duration != val)
            {
                duration = val;
                isModified = true;
            }
            val = data["extra"]["debufDuration"].ToFloat();
            if (debufDuration != val)
            {
                debufDuration = val;
                isModified = true;
            }
            val = data["extra"]["damagePeriod"].ToFloat();
            if (damagePeriod != val)
            {
                damagePeriod = val;
                isModified = true;
            }
        }
        
        // base.ImportAttributes sits on the left of the OR, so it always runs even when an extra
        // value already changed.
        return base.ImportAttributes(data) || isModified;
    }
    #endregion

    #region RPC
    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        var data = (object[])content;
        // Events carry the slot key as their first item; events for any other weapon slot are
        // ignored here.
        if ((string)data[0] == slot.key)
        {
            switch (eventcode)
            {
                case (byte)NetworkEvents.Attack:
                    AttackRPC(true);
                    break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }
    #endregion

    #region Attack
    protected override void Attack()
    {
        // The event goes to other clients, which run AttackRPC(true) from OnEvent; the local call
        // below plays the attack on this client.
        if (needReplicate)
        {
            PhotonNetwork.RaiseEvent((byte)NetworkEvents.Attack
                , new object[] { slot.key }
                , true
                , null);
        }
        AttackRPC(false);
    }
    protected override void AttackRPC(bool replicated = false, object[] content = null)
    {
        if (shotSound)
            SoundManager.Play(shotSound, 1, false);
        damageCollider.SetActive(true);
        mainEffect.Play();
        // The collider stays on for `duration` seconds; EndAttack, called by name through Invoke,
        // switches it off.
        Invoke("EndAttack", duration);
    }
    private void EndAttack ()
    {
        damageCollider.SetActive(false);
    }
    #endregion

    #region Actions
    public override void SetSliderValue(float value)
    {
        base.SetSliderValue(value);

        nextAngle = Mathf.Lerp(minAngle, maxAngle, value);
    }
    #endregion

    #region BaseUnity
    protected override void Update()
    {
        base.Update();
        if (!CanUpdate())
            return;

        foreach (var particles in velocityParticles)
        {
            if (particles)
            {
                var vol = particles.velocityOverLifetime;
                // Direction from the barrel pivot to the effect origin, scaled to length 5, so the
                // particles stream along the current barrel angle.
                var velocity = (mainEffect.transform.position - rotatable.position).normalized * 5;
                vol.yMultiplier = velocity.y;
                vol.xMultiplier = velocity.x;
            }

        }
        if (autoAim)
        {
            // Example: minDistance 2, maxDistance 10 and cars 5 apart give 9 after the +4 offset,
            // so the slider becomes (9-2)/8 = 0.875.
            var distance = Mathf.Clamp(MatchController.DistanceBetweenCars + 4, minDistance, maxDistance);
            SetSliderValue((distance - minDistance) / (maxDistance - minDistance));
            if( GetReloadingTime() == 0)
                Action();
        }

        if (currentAngle != nextAngle && rotatable)
        {
            // Turns at most rotationRate degrees per second, taking the shorter way around the
            // circle.
            currentAngle = Mathf.MoveTowardsAngle(currentAngle, nextAngle, Time.deltaTime * rotationRate);
            var rot = rotatable.localRotation.eulerAngles;
            rot.z = currentAngle;
            rotatable.localRotation = Quaternion.Euler(rot);
        }
    }
    #endregion

    #region Hit
    public override void OnDamageCollider(Collider2D collider)
    {
        // Colliders with no part above them, dead or immortal parts, and parts of the gun's own
        // vehicle are skipped.
        var part = collider.transform.GetComponentInParentRecursively<Additional>();
        if (!part || !part.isAlive || part.immortal || part.vehicle == vehicle)
            return;

        var isNotHasDebuff = true;
        // This runs on every trigger-stay step, so a part already carrying this gun's debuff only
        // has its timer refreshed and gets no second debuff from this gun.
        foreach (var debuff in part.debuffs)
        {
            if (debuff.owner == this)
            {
                debuff.Refresh(debufDuration);
                isNotHasDebuff = false;
                break;
            }
        }
        if(isNotHasDebuff)
            part.debuffs.Add(new Debuff(this, part, currentAttributes[VehicleAttribute.Damage], debufDuration, damagePeriod, DamageType.Acid));
    }
    #endregion
}
