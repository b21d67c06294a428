/*
 * Drives an enemy vehicle against the player's vehicle. Init sets tuning numbers from the
 * difficulty. It then either builds the car from the given JSON or hands that job to an
 * AIRandomCar, which calls OnCarRandomed back once the car is built; that call starts two
 * repeating timers. Each frame, once the match runs and both cars live, Update measures the
 * horizontal gap between the cars. It then either runs a melee cycle driven by timer-set flags or
 * holds a preferred distance, and finally aims and fires every ranged weapon.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class AIController : MonoBehaviour
{
    PlayerVehicle vehicle, playerVehicle;
    Difficulty difficulty;
    bool weaponCollected;
    float currMeleeAttackDistance;
    bool goingToUseMelee, canUseMelee;
    bool forceMoving;
    /// <summary>
    /// Band kept by HoldDistance; both ends are exclusive, so a gap of exactly 5 backs away and
    /// exactly 14 drives forward.
    /// </summary>
    float preferredMinDistance = 5f;
    float preferredMaxDistance = 14f;
    float currentDistance;
    float chanceToMove;
    float minMovinTime;
    float maxMovingTime;
    /// <summary>
    /// Multiplies the first melee weapon's length to give currMeleeAttackDistance; a length of 2
    /// gives 3 units.
    /// </summary>
    float meleeAttackDistance = 1.5f;
    float minMeleeAttackTime = 3f;
    float maxMeleeAttackTime = 13f;
    float minRamAttackTime = 2f;
    float maxRamAttackTime = 4f;
    /// <summary>
    /// Scale a ranged weapon's AttackTime into a random extra reload delay after each shot.
    /// </summary>
    float maxExtraReloadTimeMultiplier = 0.3f;
    float minExtraReloadTimeMultiplier = 0.3f;

    float minDistanceMiss;
    float maxDistanceMiss;
    float currentDistanceMiss;
    float predictionRange;
    /// <summary>
    /// Lead added to the aim distance. While the player moves backward it is +predictionRange times
    /// the size of its moving direction, while it moves otherwise it is the negative of that, and
    /// while it stands still it is 0. On Hard a player reversing at direction -1 adds 2.
    /// </summary>
    float prediction
    {
        get
        {
            return Mathf.Abs(playerVehicle.currentMovingDirection) *
                (playerVehicle.IsMoving ? playerVehicle.IsMovingBackward ? predictionRange : -predictionRange : 0f);
        }
    }

    List<Ranged> rangeds = new List<Ranged>(); 
    List<Melee> melees = new List<Melee>();

    public enum Difficulty
    {
        Easy,
        Normal,
        Hard
    }

    /// <summary>
    /// An unlisted difficulty keeps the field defaults. Without JSON the layout is randomised from
    /// the player's own vehicle data; both paths end in OnCarRandomed.
    /// </summary>
    public void Init(PlayerVehicle vehicle, PlayerVehicle playerVehicle, Difficulty difficulty, JsonData data = null)
    {
        this.vehicle = vehicle;
        this.playerVehicle = playerVehicle;
        this.difficulty = difficulty;

        if (this.difficulty == Difficulty.Easy)
        {
            chanceToMove = 2f;
            minMovinTime = 0.5f;
            maxMovingTime = 1f;

            maxExtraReloadTimeMultiplier = 1f;
            minExtraReloadTimeMultiplier = 0.4f;

            minDistanceMiss = -20f;
            maxDistanceMiss = 15f;

            minMeleeAttackTime = 8f;
            maxMeleeAttackTime = 15f;

            predictionRange = 0f;
        }
        else if (this.difficulty == Difficulty.Normal)
        {
            chanceToMove = 25f;

            minMovinTime = 0.5f;
            maxMovingTime = 1f;

            maxExtraReloadTimeMultiplier = 0.7f;
            minExtraReloadTimeMultiplier = 0.1f;

            minDistanceMiss = -10f;
            maxDistanceMiss = 7f;

            minMeleeAttackTime = 3f;
            maxMeleeAttackTime = 10f;

            predictionRange = 1f;
        }
        else if (this.difficulty == Difficulty.Hard)
        {
            chanceToMove = 50f;

            minMovinTime = 0.5f;
            maxMovingTime = 2f;

            maxExtraReloadTimeMultiplier = 0.1f;
            minExtraReloadTimeMultiplier = 0f;

            minDistanceMiss = -2f;
            maxDistanceMiss = 0f;

            minMeleeAttackTime = 1f;
            maxMeleeAttackTime = 8f;

            predictionRange = 2f;
        }

        if (data == null)
        {
            var randomCar = gameObject.AddComponent<AIRandomCar>();
            randomCar.Init(this, playerVehicle.data);
        }
        else
        {
            OnCarRandomed(data);
        }
    }
    /// <summary>
    /// Unity looks these timers up by method name, so renaming ChangeDistanceMiss or ForceMoving
    /// stops them silently.
    /// </summary>
    public void OnCarRandomed(JsonData data)
    {
        vehicle.Construct(data, false);
        vehicle.CalcLevel();
        InvokeRepeating("ChangeDistanceMiss", 0f, 1f);
        InvokeRepeating("ForceMoving", 0f, 0.5f);
    }
    /// <summary>
    /// Sums the lab rating "r" of the body and each attached detail found in Laboratory.labData,
    /// subtracts GameSettings.MinLevel and floors the result at 1.
    /// </summary>
    int CalcRating(JsonData data)
    {
        int rating = 0;
        string detail = data["b"].ToString();
        if (Laboratory.labData.ContainsKey(detail))
        {
            rating += (int)Laboratory.labData[detail]["r"];
        }
        foreach (string key in data["h"].Keys)
        {
            detail = data["h"][key].ToString();
            if (Laboratory.labData.ContainsKey(detail))
            {
                rating += (int)Laboratory.labData[detail]["r"];
            }
        }
        return Mathf.Max(1, rating - GameSettings.MinLevel);
    }
    /// <summary>
    /// weaponCollected is set only when a body exists, so Update keeps retrying while the body is
    /// missing.
    /// </summary>
    void CollectWeapon()
    {
        if (!vehicle.body)
            return;
        weaponCollected = true;
        CollectWeaponRecursively(vehicle.body);
    }
    /// <summary>
    /// Depth-first walk: a weapon ends its branch, and any other attached part is searched for more
    /// slots. Only melees[0] is used later, so the first melee weapon found sets the attack range.
    /// </summary>
    void CollectWeaponRecursively(Additional part)
    {
        foreach (BodySlot item in part.slots)
        {
            if (item.additional)
            {
                if (item.additional is Ranged)
                {
                    rangeds.Add(item.additional as Ranged);
                }
                else if (item.additional is Melee)
                {
                    melees.Add(item.additional as Melee);
                }
                else
                {
                    CollectWeaponRecursively(item.additional);
                }
            }
        }
        if (hasMeleeWeapon())
        {
            currMeleeAttackDistance = melees[0].length * meleeAttackDistance;
        }
    }
    /// <summary>
    /// Runs every 0.5 s. It starts a random-direction drive only when no melee charge or earlier
    /// forced move is running, and SetForceMoving ends that drive after minMovinTime to
    /// maxMovingTime seconds.
    /// </summary>
    void ForceMoving()
    {
        if (!goingToUseMelee && !forceMoving && CWUtils.Chance(chanceToMove))
        {
            forceMoving = true;
            Invoke("SetForceMoving", Random.Range(minMovinTime, maxMovingTime));
            vehicle.MoveInDirection(CWUtils.Chance(50f) ? 1 : -1);
        }
    }
    /// <summary>
    /// The +5 shifts the range: Easy gives -15 to 20 units of aim error and Hard gives 3 to 5,
    /// re-rolled each second.
    /// </summary>
    void ChangeDistanceMiss()
    {
        currentDistanceMiss = Random.Range(minDistanceMiss, maxDistanceMiss) + 5f;
    }
    void Update()
    {
        if (MatchController.self.state != MatchState.InProgress || !vehicle.isAlive || !playerVehicle.isAlive || !vehicle.constructed)
        {
            vehicle.MoveInDirection(0);
            return;
        }
        if (!weaponCollected)
        {
            CollectWeapon();
            Invoke("SetCanUseMelee", Random.Range(minMeleeAttackTime, maxMeleeAttackTime));
        }
        // Only the x gap between the forward points counts.
        currentDistance = Mathf.Abs(playerVehicle.ForwardPoint.x - vehicle.ForwardPoint.x);
        if (goingToUseMelee)
        {
            AttackingMelee();
        }
        else
        {
            // A timer has armed melee, so a charge starts. For a non-controllable weapon,
            // SetGoingToUseMelee ends the charge within maxRamAttackTime, and re-arming waits
            // longer than that, so it never lands inside the charge.
            if (canUseMelee && hasMeleeWeapon())
            {
                goingToUseMelee = true;
                canUseMelee = false;
                if (!melees[0].controllable)
                {
                    Invoke("SetGoingToUseMelee", Random.Range(minRamAttackTime, maxRamAttackTime));
                    Invoke("SetCanUseMelee", maxRamAttackTime + Random.Range(minMeleeAttackTime, maxMeleeAttackTime));
                }
            }
            else
            {
                if (hasMeleeWeapon() && melees[0].controllable && currentDistance <= currMeleeAttackDistance && melees[0].GetReloadingTime() == 0f)
                {
                    melees[0].Action();
                }
                HoldDistance();
            }
        }
        UpdateRangedWeapons();
    }
    struct RangedInfo
    {
        public float minRange, maxRange;
        public float p_speed, p_falling;
    }
    /// <summary>
    /// Clamps the aim distance to each weapon's range and normalises it. With 5 and 25, an aim
    /// distance of 15 gives slider 0.5, and anything past 25 gives 1. A reloaded weapon fires at
    /// once.
    /// </summary>
    void UpdateRangedWeapons()
    {
        float dist = currentDistance + currentDistanceMiss + prediction;
        foreach (var item in rangeds)
        {
            if (item && item.isAlive)
            {
                float fraction = Mathf.Clamp(dist, item.minDistance, item.maxDistance);
				fraction = (fraction-item.minDistance) / (item.maxDistance - item.minDistance);
                item.SetSliderValue(fraction);
                if (item.GetReloadingTime() == 0f)
                {
                    item.Action();
                    item.extraReloadTime = Random.Range(item.AttackTime() * minExtraReloadTimeMultiplier, item.AttackTime() * maxExtraReloadTimeMultiplier);
                }
            }
        }
    }

    /// <summary>
    /// Drives forward until within reach. A controllable weapon then waits for its reload, swings
    /// once and re-arms through SetCanUseMelee. A ram keeps pushing until its timer ends the
    /// charge. Losing the weapon ends the charge at once.
    /// </summary>
    void AttackingMelee()
    {
        if (currentDistance > currMeleeAttackDistance && hasMeleeWeapon())
        {
            if (vehicle.currentMovingDirection != vehicle.Forward)
            {
                vehicle.MoveInDirection(vehicle.Forward);
            }
        }
        else if (hasMeleeWeapon())
        {
            if (melees[0].controllable)
            {
                if (currentDistance > currMeleeAttackDistance || melees[0].GetReloadingTime() != 0f)
                {
                    if (vehicle.currentMovingDirection != vehicle.Forward)
                    {
                        vehicle.MoveInDirection(vehicle.Forward);
                    }
                    return;
                }
                melees[0].Action();
                goingToUseMelee = false;
                Invoke("SetCanUseMelee", Random.Range(minMeleeAttackTime, maxMeleeAttackTime));
            }
            else
            {
                if (vehicle.currentMovingDirection != vehicle.Forward)
                {
                    vehicle.MoveInDirection(vehicle.Forward);
                }
            }
        }
        else
        {
            goingToUseMelee = false;
            return;
        }
    }
    /// <summary>
    /// Too close normally means reversing, but while MatchController.ApplyDamageOverTime is set the
    /// car stops instead.
    /// </summary>
    void HoldDistance()
    {
        if (forceMoving)
            return;
        if (currentDistance > preferredMinDistance && currentDistance < preferredMaxDistance)
        {
            vehicle.MoveInDirection(0);
        }
        else
        {
            if (currentDistance > preferredMinDistance)
            {
                if (vehicle.currentMovingDirection != vehicle.Forward)
                {
                    vehicle.MoveInDirection(vehicle.Forward);
                }
            }
            else
            {
                if (MatchController.ApplyDamageOverTime)
                {
                    vehicle.MoveInDirection(0);
                }
                else
                {
                    if (vehicle.currentMovingDirection != vehicle.Backward)
                    {
                        vehicle.MoveInDirection(vehicle.Backward);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Only the first melee weapon counts; if it is destroyed or dead, all melee behaviour is off.
    /// </summary>
    bool hasMeleeWeapon()
    {
        return melees.Count > 0 && melees[0] && melees[0].isAlive;
    }

    void SetCanUseMelee()
    {
        canUseMelee = true;
    }
    void SetGoingToUseMelee()
    {
        goingToUseMelee = false;
    }
    void SetForceMoving()
    {
        forceMoving = false;
    }
}
