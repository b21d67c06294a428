/*
 * Runs a two-mode weapon. Each mode has its own projectile, launch delay, charge animator, shot
 * sound, damage and reload period, chosen by the private mode field. Transformate toggles the mode
 * and blocks attacks and further toggles for transformationDuration. An attack blocks toggling
 * until its delayed launch coroutine fires the projectile, whose id records the mode. GetDamage
 * and OnHit read that id, so second-mode projectiles deal smDamage and push the hit vehicle by
 * impulse.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;

public class Iskra : Weapon 
{
    #region Attributes
    [Header("Iskra")]
    public Animator iskraAnimator;
    public float transformationDuration;
    public AudioClip transformSound;

    [Header("Fisrt Mode")]
    public Projectile fmProjectile;																// префаб снаяда первого режима
    public float fmLaunchDelay;																	// задержка перед пуском снаяда для первого режима
    public Animator charge1;

    [Header("Second Mode")]
    public Projectile smProjectile;																// префаб снаяда второго режима
    public float smDamage;																		// домаг второго режима
    public float smLaunchDelay;																	// задержка перед пуском снаяда для второго режима
    public float smAttackSpeed;																	// 	скорость атаки второго режима					
    public Vector2 impulse;																		// силы импульса, добовляемая к машине при попадании
    public Animator charge2;
    public AudioClip         smShotSound;														// звук выстрела

    [Header("AI")]
    public float minDistance;
    public float maxDistance;																	// максимальное растояние между соперниками для автомата

    protected float nextAngle;																	// раcчетный угол наклона пушки

    /// <summary>
    /// Only 0 and 1 occur; Transformate flips between them, and the properties below treat any
    /// non-zero value as the second mode.
    /// </summary>
    private int mode = 0;																		// режим в котором находится пушка (0 - первый, 1 - второй)
    /// <summary>
    /// Cleared while a mode change plays out; Action refuses to fire until SetCanAttack runs.
    /// </summary>
    private bool canAttack = true;
    /// <summary>
    /// Cleared during a mode change and between an attack and its projectile launch, so ExtraAction
    /// cannot switch modes in those windows.
    /// </summary>
    private bool canTransformate = true;
    #endregion

    #region Properties
    private Animator chargeAnimator { get { return mode == 0 ? charge1 : charge2; } }
    private float launchDelay { get { return mode == 0 ? fmLaunchDelay : smLaunchDelay; } }
    private Projectile modeProjectile { get { return mode == 0? fmProjectile : smProjectile; } }
    private AudioClip modeShotSound { get { return mode == 0 ? shotSound : smShotSound; } }
    #endregion

    #region BaseUnity
    public override bool ImportAttributes(JsonData data)
    {
        var isModified = false;

        if (data.ContainsKey("extra"))
        {
            float val = data["extra"]["impulse_x"].ToFloat();
            if (impulse.x != val)
            {
                impulse.x = val;
                isModified = true;
            }
            val = data["extra"]["impulse_y"].ToFloat();
            if (impulse.y != val)
            {
                impulse.y = val;
                isModified = true;
            }
            val = data["extra"]["smDamage"].ToFloat();
            if (smDamage != val)
            {
                smDamage = val;
                isModified = true;
            }
            val = data["extra"]["smAttackSpeed"].ToFloat();
            if (smAttackSpeed != val)
            {
                smAttackSpeed = val;
                isModified = true;
            }
        }

        
        return base.ImportAttributes(data) || isModified;
    }
    #endregion

    #region Transforming
    public virtual void Transformate() // метод перевода пушки в следующий режим
    {
        if (!canTransformate)
            return;

        if (transformSound)
            SoundManager.Play(transformSound, 1, false);

        canTransformate = false;
        // Example: mode 0 becomes 1 and the animator's Mode integer is set to 1; the next call
        // returns both to 0.
        mode = mode == 0 ? 1 : 0;
        iskraAnimator.SetInteger("Mode", mode);

        if (needReplicate)
        {
            // Event code 1 means a mode change; OnEvent on other clients runs Transformate for the
            // same slot.
            PhotonNetwork.RaiseEvent(1
                , new object[] { slot.key }
                , true
                , null);
        }
        canAttack = false;
        // SetCanAttack re-enables both attacking and transforming once the transformation time has
        // passed.
        Invoke("SetCanAttack", transformationDuration);
    }

    private void SetCanAttack()
    {
        canAttack = true;
        canTransformate = true;
    }
    #endregion

    #region RPC
    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        var data = (object[])content;
        if ((string)data[0] == slot.key)
        {
            switch (eventcode)
            {
                case (byte)NetworkEvents.Attack:
                    AttackRPC(true);
                    break;
                case 1:
                    Transformate();
                    break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }
    #endregion
    #region Attack
    public override void ExtraAction()
    {
        Transformate();
    }
    public override void Action()
    {
        if (!canAttack)
            return;
        base.Action();
    }
    protected override void Attack()
    {
        canTransformate = false;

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
        if (modeShotSound)
            SoundManager.Play(modeShotSound, 1, false);
        chargeAnimator.SetTrigger("Shot");
        StartCoroutine(Launch(replicated));
    }

    IEnumerator Launch(bool replicated)
    {
        // launchDelay is read for the mode current when the shot starts.
        yield return new WaitForSeconds(launchDelay);

        // подготавливаем экземпляр снаряда
        var prepared = modeProjectile.Instantiate<Projectile>(modeProjectile.transform, true, true);

        // параметризуем для пуска снаряда
        prepared.transform.SetParent(null);
        prepared.gameObject.SetActive(true);

        // пуск
        prepared.Init(this);
        // The mode is passed as the projectile id; GetDamage and OnHit branch on it.
        prepared.Activate(this, replicated, mode);
        // The launch is done, so the mode may change again.
        canTransformate = true;
    }
    #endregion

    #region Hit

    #region Attributes get
    public override float GetDamage(Projectile projectile = null)
    {
        lastCrit = false;
        var damage = 0f;
        // Id 0 uses the Damage attribute, or a random value between Damage and MaxDamage when
        // randomDamage is set; any other id uses smDamage.
        switch (projectile.id)
        {
            case 0: damage = randomDamage ? UnityEngine.Random.Range(currentAttributes[VehicleAttribute.Damage], currentAttributes[VehicleAttribute.MaxDamage]) : currentAttributes[VehicleAttribute.Damage]; break;
            default: damage = smDamage; break;
        }
        if (CWUtils.Chance(currentAttributes[VehicleAttribute.CritChance]))
        {
            lastCrit = true;
            // Example: smDamage 20 with CritMultiplier 2 gives 40 on a crit, and lastCrit records
            // that the hit was critical.
            damage *= currentAttributes[VehicleAttribute.CritMultiplier];
        }
        return damage;
    }
    #endregion

    #region On Hit
    public override void OnHit(Projectile projectile, float damage, bool isCrit, bool hasArmor, bool playSound = true)
    {
        var makeSimpleHit = true;
        if (projectile.id != 0)
        {
            // Second-mode hits push the hit vehicle's rigidbody by impulse at the projectile's
            // position.
            projectile.hitedPart.vehicle.rigidbody2D.AddForceAtPosition(impulse, projectile.transform.position, ForceMode2D.Impulse);
            // With smDamage zero or below, the second mode only knocks back and skips the normal
            // hit handling.
            if (smDamage <= 0)
                makeSimpleHit = false;
        }
        
        if(makeSimpleHit)
            base.OnHit(new Vector3(projectile.transform.position.x, projectile.transform.position.y, 0), damage, isCrit, hasArmor, playSound);
    }
    #endregion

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

        if (autoAim)
        {
            var distance = Mathf.Clamp(MatchController.DistanceBetweenCars + 4, minDistance, maxDistance);
            // Distance plus 4 is clamped to the AI range and mapped to 0..1 for the barrel angle.
            // Example: a range of 3 to 11 with cars 3 apart gives (7-3)/8 = 0.5.
            SetSliderValue((distance - minDistance) / (maxDistance - minDistance));
            if (GetReloadingTime() == 0)
                Action();
        }

        if (currentAngle != nextAngle && rotatable)
        {
            currentAngle = Mathf.MoveTowardsAngle(currentAngle, nextAngle, Time.deltaTime * rotationRate);
            var rot = rotatable.localRotation.eulerAngles;
            rot.z = currentAngle;
            rotatable.localRotation = Quaternion.Euler(rot);
        }
    }
    #endregion

    #region Attack
    public override float GetReloadingTime()
    {
        try
        {
            // The reload period is the AttackSpeed attribute in the first mode and smAttackSpeed
            // in the second, plus extraReloadTime.
            float period = (mode == 0 ? currentAttributes[VehicleAttribute.AttackSpeed] : smAttackSpeed) + extraReloadTime;

            // Returns 0 when the weapon was never used or the period has passed, otherwise the
            // fraction still to wait. Example: period 2 and 0.5 s elapsed give 1 - 0.5/2 = 0.75.
            if (lastUseTime == 0 || period < time - lastUseTime)
                return 0;
            else
                return 1 - (time - lastUseTime) / period;
        }
        catch
        {
            // Any exception reports a full reload, so Update's auto-fire check does not fire.
            return 1;
        }
    }
    #endregion
}
