/*
 * Builds a random enemy car whose parts roughly match the player's. It indexes the lab's slot
 * listing by slot type and size, then reads the player's body, the highest rating per part
 * category and the weapon counts. It picks a body of the same type and rating and loads it. Each
 * loaded part's slots are filled with random details at those ratings, and suspensions are loaded
 * in turn for their own slots. A counter of pending loads calls AIController.OnCarRandomed with
 * the finished JSON when it reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class AIRandomCar : MonoBehaviour
{
    AIController aIController;

    JsonData playerData;

    /// <summary>
    /// Layout passed on: "b" holds the body key, and "h" maps slot paths such as "3" or "3-0" to
    /// detail keys, where "0" means empty.
    /// </summary>
    JsonData data = new JsonData();

    /// <summary>
    /// Highest rating per category on the player's car; each is the target when filling matching
    /// slots.
    /// </summary>
    int r_body, r_melee, r_ranged, r_driver, r_susp, r_wheel, r_exhaust;
    /// <summary>
    /// Player weapon counts; the current counters stop more slots being filled than the player has.
    /// </summary>
    int rangedWeaponsCount, rangedWeaponsCurrentCount;
    int meleeWeaponsCount, meleeWeaponsCurrentCount;

    Dictionary<BodySlot.Type, Dictionary<BodySlot.Size, List<StructedDetail>>> structedDetails;
    Dictionary<string, StructedDetail> structedDictionary;
    BodyBase.Type bodyType;

    /// <summary>
    /// While false, GetDetail leaves out weapons that are not controllable.
    /// </summary>
    bool useRams;
    /// <summary>
    /// Loads started but not yet filled; OnCarRandomed fires when this drops to zero.
    /// </summary>
    int detailsInLoad;
    /// <summary>
    /// First picks, reused for every later suspension or wheel slot, so all of them match.
    /// </summary>
    string selected_susp, selected_wheel;

    /// <summary>
    /// The index must be built before the player's details can be looked up in it.
    /// </summary>
    public void Init(AIController aIController, JsonData playerData)
    {
        this.aIController = aIController;
        this.playerData = playerData;

        FillStructedDetails();
        FindRatings();
        MakeVehicle();
    }

    /// <summary>
    /// Entries are a bare key or "key,arg1[,arg2]". Body entries store a body type; weapon entries
    /// store melee ("0") and controllable ("1") flags and need both fields; suspensions and wheels
    /// store a position. A key listed twice makes Dictionary.Add throw.
    /// </summary>
    void FillStructedDetails()
    {
        structedDetails = new Dictionary<BodySlot.Type, Dictionary<BodySlot.Size, List<StructedDetail>>>();
        structedDictionary = new Dictionary<string, StructedDetail>();
        foreach (var t_key in Laboratory.lab["slots"].Keys)
        {
            BodySlot.Type bodySlotType = (BodySlot.Type)int.Parse(t_key);
            structedDetails.Add(bodySlotType, new Dictionary<BodySlot.Size, List<StructedDetail>>());
            foreach (var s_key in Laboratory.lab["slots"][t_key].Keys)
            {
                BodySlot.Size bodySlotSize = (BodySlot.Size)int.Parse(s_key);
                structedDetails[bodySlotType].Add(bodySlotSize, new List<StructedDetail>());
                for (int i = 0; i < Laboratory.lab["slots"][t_key][s_key].Count; i++)
                {
                    string detail = Laboratory.lab["slots"][t_key][s_key][i].ToString();
                    var args = detail.Split(',');
                    if (args.Length > 1)
                    {
                        var structedDetail = new StructedDetail(args[0], bodySlotType, bodySlotSize);
                        if (bodySlotType == BodySlot.Type.Body)
                        {
                            structedDetail.bodyType = (BodyBase.Type)int.Parse(args[1]);
                        }
                        else if (bodySlotType == BodySlot.Type.Weapon)
                        {
                            structedDetail.isMelee = args[1] == "0";
                            structedDetail.isControllable = args[2] == "1";
                        }
                        else if (bodySlotType == BodySlot.Type.Suspension || bodySlotType == BodySlot.Type.Wheel)
                        {
                            structedDetail.position = (PositionType)int.Parse(args[1]);
                        }
                        structedDetails[bodySlotType][bodySlotSize].Add(structedDetail);
                        structedDictionary.Add(args[0], structedDetail);
                    }
                    else
                    {
                        var structedDetail = new StructedDetail(detail, bodySlotType, bodySlotSize);
                        structedDetails[bodySlotType][bodySlotSize].Add(structedDetail);
                        structedDictionary.Add(detail, structedDetail);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The player's body key must be in the listing, since its result is used without a null check;
    /// "0" and unknown keys are skipped. For example, melee weapons rated 2 and 4 give r_melee 4
    /// and meleeWeaponsCount 2.
    /// </summary>
    void FindRatings()
    {
        string detail = playerData["b"].ToString();
        var structedDetail = GetStructed(detail);
        bodyType = structedDetail.bodyType;
        r_body = structedDetail.rating;
        foreach (string key in playerData["h"].Keys)
        {
            detail = playerData["h"][key].ToString();
            if (detail != "0")
            {
                structedDetail = GetStructed(detail);
                if (structedDetail != null)
                {
                    if (structedDetail.type == BodySlot.Type.Driver)
                    {
                        r_driver = Mathf.Max(structedDetail.rating, r_driver);
                    }
                    else if (structedDetail.type == BodySlot.Type.Exhaust)
                    {
                        r_exhaust = Mathf.Max(structedDetail.rating, r_exhaust);
                    }
                    else if (structedDetail.type == BodySlot.Type.Suspension)
                    {
                        r_susp = Mathf.Max(structedDetail.rating, r_susp);
                    }
                    else if (structedDetail.type == BodySlot.Type.Wheel)
                    {
                        r_wheel = Mathf.Max(structedDetail.rating, r_wheel);
                    }
                    else if (structedDetail.type == BodySlot.Type.Weapon)
                    {
                        if (structedDetail.isMelee)
                        {
                            r_melee = Mathf.Max(structedDetail.rating, r_melee);
                            ++meleeWeaponsCount;
                        }
                        else
                        {
                            r_ranged = Mathf.Max(structedDetail.rating, r_ranged);
                            ++rangedWeaponsCount;
                        }
                    }
                }
            }
        }
    }

    void MakeVehicle()
    {
        string body = GetRandomBody(r_body, bodyType);
        data["b"] = body;
        data["h"] = new JsonData();
        LoadDetail(body);
    }

    /// <summary>
    /// Runs once per finished load. detailsInLoad drops even when this component or the part is
    /// gone, so the final callback is not lost.
    /// </summary>
    void FillSlots(Additional part, string prefix = "")
    {
        if (this && part)
        {
            foreach (BodySlot slot in part.slots)
            {
                if (!slot)
                    continue;
                string detail = "0";
                switch (slot.type)
                {
                    case BodySlot.Type.Exhaust:
                        detail = GetDetail(BodySlot.Type.Exhaust, slot.size, r_exhaust);
                        break;
                    case BodySlot.Type.Driver:
                        detail = GetDetail(BodySlot.Type.Driver, slot.size, r_driver);
                        break;
                    case BodySlot.Type.Suspension:
                        // Picked with the first suspension slot's size and position.
                        if (string.IsNullOrEmpty(selected_susp))
                        {
                            selected_susp = GetRandomSuspension(slot.size, r_susp, slot.position);
                        }
                        detail = selected_susp;
                        break;
                    case BodySlot.Type.Wheel:
                        if (string.IsNullOrEmpty(selected_wheel))
                        {
                            selected_wheel = GetRandomWheel(slot.size, r_wheel, slot.position);
                        }
                        detail = selected_wheel;
                        break;
                    case BodySlot.Type.Weapon:
                        // Weapon slots beyond the player's count of that kind stay "0".
                        if (slot.weaponType == BodySlot.WeaponType.Melee)
                        {
                            if (meleeWeaponsCount > meleeWeaponsCurrentCount)
                            {
                                detail = GetRandomWeapon(slot.size, r_melee, true);
                                ++meleeWeaponsCurrentCount;
                            }
                        }
                        else
                        {
                            if (rangedWeaponsCount > rangedWeaponsCurrentCount)
                            {
                                detail = GetRandomWeapon(slot.size, r_ranged, false);
                                ++rangedWeaponsCurrentCount;
                            }
                        }
                        break;
                }
                // Nested keys carry the parent index: wheel slot 0 on the suspension in slot 3
                // becomes "3-0".
                data["h"][prefix + slot.index] = detail;
                if (detail != "0")
                {
                    // Only suspensions are opened for their own slots; other details are just
                    // written to the layout.
                    if (slot.type == BodySlot.Type.Suspension)
                    {
                        LoadDetail(detail, (prefix + slot.index.ToString() + "-"));
                    }
                }
            }
        }
        detailsInLoad--;
        if(detailsInLoad <= 0)
        {
            if (aIController)
                aIController.OnCarRandomed(data);
        }
    }

    /// <summary>
    /// The counter rises before loading, so an outer part cannot reach zero while a nested load it
    /// started is pending.
    /// </summary>
    void LoadDetail(string detail, string prefix = "")
    {
        detailsInLoad++;
        BundlesManager.Load<Additional>(detail, (part) =>
        {
            FillSlots(part, prefix);
        });
    }

    string GetRandomBody(int rating, BodyBase.Type type)
    {
        return GetDetail(BodySlot.Type.Body, BodySlot.Size.Universal, rating, type);
    }

    string GetRandomWheel(BodySlot.Size size, int rating, PositionType position)
    {
        return GetDetail(BodySlot.Type.Wheel, size, rating, BodyBase.Type.Scout, position);
    }

    string GetRandomSuspension(BodySlot.Size size, int rating, PositionType position)
    {
        return GetDetail(BodySlot.Type.Suspension, size, rating, BodyBase.Type.Scout, position);
    }

    string GetRandomWeapon(BodySlot.Size size, int rating, bool isMelee)
    {
        return GetDetail(BodySlot.Type.Weapon, size, rating, BodyBase.Type.Scout, PositionType.Forward, isMelee);
    }
    
    /// <summary>
    /// A candidate needs stock left (count &gt; 0), a rating exactly equal to rating +
    /// add_rating_difference, and a size no larger than the slot's; a Universal slot accepts any
    /// size. Bodies must match bodyType and weapons the melee flag. Suspensions and wheels are
    /// rejected only when both positions are specific and differ. If nothing fits, the search
    /// retries one rating lower: rating 3 tries 3, 2, 1 and 0, then returns "0".
    /// </summary>
    string GetDetail(BodySlot.Type type, BodySlot.Size size, int rating, BodyBase.Type bodyType = BodyBase.Type.Scout, 
        PositionType position = PositionType.Universal, bool isMelee = true, int add_rating_difference = 0)
    {
        var dict = structedDetails[type];
        var candidates = new List<StructedDetail>();
        foreach (var item in dict)
        {
            if (size == BodySlot.Size.Universal || item.Key <= size)
            {
                foreach (var detailItem in item.Value)
                {
                    if (detailItem.count > 0)
                    {
                        if (detailItem.rating == rating + add_rating_difference)
                        {
                            switch (type)
                            {
                                case BodySlot.Type.Body:
                                    if (detailItem.bodyType != bodyType)
                                    {
                                        // continue here moves to the next detail of the loop and
                                        // skips the Add.
                                        continue;
                                    }
                                    break;
                                case BodySlot.Type.Suspension:
                                case BodySlot.Type.Wheel:
                                    if (detailItem.position != position && position != PositionType.Universal && detailItem.position != PositionType.Universal)
                                    {
                                        continue;
                                    }
                                    break;
                                case BodySlot.Type.Weapon:
                                    if (detailItem.isMelee != isMelee || (!useRams && !detailItem.isControllable))
                                    {
                                        continue;
                                    }
                                    break;
                            }
                            candidates.Add(detailItem);
                        }
                    }
                }
            }
        }
        if (candidates.Count != 0)
        {
            int index = Random.Range(0, candidates.Count);
            // Using up stock makes later searches fall to lower ratings.
            candidates[index].count--;
            return candidates[index].key;
        }
        if (rating + add_rating_difference > 0)
        {
            return GetDetail(type, size, rating, bodyType, position, isMelee, add_rating_difference - 1);
        }
        return "0";
    }

    /// <summary>
    /// Returns null for keys the listing lacks.
    /// </summary>
    StructedDetail GetStructed(string key)
    {
        if (structedDictionary.ContainsKey(key))
        {
            return structedDictionary[key];
        }
        else
        {
            return null;
        }
    }
}
