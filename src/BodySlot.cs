/*
 * Defines an attachment point on a part. It holds the rules for which part may go there: type,
 * size, forward flag, position and weapon type. It also holds the part placed there (additional)
 * and the part that owns the slot (owner). Construct builds the key from a prefix and the index,
 * looks up the part name and loads the part. Admin vehicles load from a hierarchy dictionary,
 * other vehicles through BundlesManager with a callback. The loaded part is checked and
 * instantiated, and the owner is told through OnChildrenLoaded when the slot ends up empty.
 * Children get prefixes from MakePrefix, so keys form a path. Serialize and the remaining methods
 * walk the same tree recursively: kinematics, compatibility search, required checks, and
 * highlighting with temporary parts.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class BodySlot : MonoBehaviour
{
    public int order;
    public string index;
    [HideInInspector]
    public string key;
    public bool required;
    public bool forward;
    [Range(-360, 360)]
    public float rotation;
    public bool rotateHorizontal;
    [Range(-360, 360)]
    public float horizontalRotation;
    public Type type;
    public Size size;
    [HideInInspector, SerializeField]
    public PositionType position;
    [HideInInspector, SerializeField]
    public WeaponType weaponType;
    [HideInInspector, SerializeField]
    public Additional additional;
    [HideInInspector]
    public Additional owner;
    [HideInInspector, SerializeField]
    public float mechRotationMin, mechRotationMax;

    [HideInInspector]
    public VehicleBase vehicle;

    public void Construct(VehicleBase vehicle, string prefix = "")
    {
        this.vehicle = vehicle;
        key = prefix + index;

        // Outside play mode the part is always reloaded. In play mode an already filled slot just
        // reports to its owner.
        if (additional == null || !Application.isPlaying)
        {
            // Dummy slots and the name "0" mean the slot is empty, matching what Serialize and
            // GetName write.
            if (type != Type.Dummy && GetName() != "0")
            {
                if (vehicle.vAdmin)
                {
                    // Admin vehicles take the prefab from the hierarchy dictionary at once; others
                    // load it by name and receive it later in Contruct.
                    Contruct(vehicle.vAdmin.heirarchy.dic[key]);
                }
                else
                {
                    BundlesManager.Load<Additional>(GetName(), Contruct);
                }
            }
            else // слот пустой
            {
                owner.OnChildrenLoaded(this);
                }
        }
        else
        {
            owner.OnChildrenLoaded(this);
        }
    }

    private void Contruct(Additional part)
    {
        // Unity's destroyed-object check: if the slot was destroyed before the load returned,
        // nothing is done.
        if (!this)
        {
            return;
        }

        if (CheckCompatibility(part))
        {
            bool available = true;

            // For the main preview car, a part is placed only if the hangar has stock under its
            // lab key, and placing it takes one from that stock. A missing key or a count of zero
            // leaves the slot empty.
            if (vehicle.vPreview && vehicle.vPreview.mainPreviewCar)
            {
                string key = Laboratory.GetLabItemKey(GetName());

                if (!string.IsNullOrEmpty(key) && Hangar.currentDetails[key].currentCount > 0)
                {
                    Hangar.currentDetails[key].currentCount--;
                }
                else
                {
                    available = false;
                }
            }

            if (available)
            {
                // The copy is parented under the vehicle's transform, then constructed with this
                // slot.
                additional = part.Instantiate<Additional>(vehicle.transform, true, true);

                if (additional)
                {
                    additional.Construct(vehicle, this);
                }
            }
        }

        // The owner is notified here only when nothing was placed; a constructed part does not
        // trigger this call.
        if (additional == null)
        {
            owner.OnChildrenLoaded(this);
        }
    }

    public void Serialize(JsonData data)
    {
        // A filled slot writes its part name under its key and recurses into the part's non-dummy
        // slots. An empty slot writes "0".
        if (additional)
        {
            data[key] = GetName();
            foreach (BodySlot slot in additional.slots)
            {
                if (slot.type != Type.Dummy)
                {
                    slot.Serialize(data);
                }
            }
        }
        else
        {
            data[key] = "0";
        }
    }

    public string GetName()
    {
        // Any exception while reading, such as a missing key, yields "0", so a missing entry reads
        // as an empty slot.
        try
        {
            if (vehicle.vAdmin)
            {
                return vehicle.vAdmin.heirarchy.dic[key].transform.name;
            }
            else
            {
                return vehicle.data["h"][key].ToString();
            }
        }
        catch
        {
            return "0";
        }
    }

    public void SetKinematic(bool isKinematic)
    {
        if (additional)
        {
            var rb = additional.GetComponent<Rigidbody2D>();

            if (rb)
            {
                rb.isKinematic = additional.kinematicRigidbody || isKinematic;
            }

            foreach (BodySlot slot in additional.slots)
            {
                slot.SetKinematic(isKinematic);
            }
        }
    }

    public string MakePrefix()
    {
        return key + "-";
    }
    

    /// <summary>
    /// Depth-first: this slot is added if the part fits, then every child slot is searched. The
    /// result reports whether the shared list holds anything, including entries added before this
    /// call.
    /// </summary>
    public bool FindCompatible(Additional part, ref List<BodySlot> list)
    {
        if (CheckCompatibility(part))
        {
            list.Add(this);
        }

        if (additional)
        {
            foreach (BodySlot slot in additional.slots)
            {
                if (slot)
                {
                    slot.FindCompatible(part, ref list);
                }
            }
        }

        return list.Count > 0;
    }

    public bool CheckCompatibility(Additional part)
    {
        if (!part)
        {
            return false;
        }
            
        // The forward-only and never-forward rules are checked before size and type.
        if (part.placedOnlyForward && !forward)
        {
            return false;
        }

        if (part.notPlacedForward && forward)
        {
            return false;
        }

        bool isCompatible = false;

        // Sizes compare by enum order, Small < Middle < Big < Mega. A Small part fits a Big slot,
        // but a Mega part does not fit a Middle one. Universal on either side matches any size.
        if (part.size <= size || part.size == Size.Universal || size == Size.Universal)
        {
            switch (type)
            {
                case Type.Driver:
                    if (part is Driver)
                    {
                        isCompatible = true;
                    }
                    break;
                case Type.Exhaust:
                    if (part is ExhaustBase)
                    {
                        isCompatible = true;
                    }
                    break;
                // Weapons first match by weaponType. If the slot's owner is a mechanism that is a
                // platform, is not controllable, or the weapon is attachableToMechanisms, the
                // weapon is accepted even when its weapon type does not match.
                case Type.Weapon:
                    if (part is Weapon)
                    {
                        if (weaponType == WeaponType.Universal)
                        {
                            isCompatible = true;
                        }
                        else if (weaponType == WeaponType.Melee && part is Melee)
                        {
                            isCompatible = true;
                        }
                        else if (weaponType == WeaponType.Ranged && part is Ranged)
                        {
                            isCompatible = true;
                        }
                        if (owner is MechanismBase)
                        {
                            if ((owner as MechanismBase).isPlatform || !(owner as MechanismBase).isControllable || (part as Weapon).attachableToMechanisms)
                            {
                                isCompatible = true;
                            }
                        }
                    }
                    else if (part is MechanismBase && !(owner is MechanismBase))
                    {
                        isCompatible = true;
                    }
                    else if (part is Shield)
                    {
                        isCompatible = true;
                    }
                    else if (part is ExtraBase)
                    {
                        // An extra needs placeableAsWeapon, and the owner must not be a
                        // controllable mechanism.
                        isCompatible = (!(owner is MechanismBase) || !(owner as MechanismBase).isControllable) && (part as ExtraBase).placeableAsWeapon;
                    }
                    break;
                case Type.Mechanism:
                    if (part is MechanismBase)
                    {
                        isCompatible = true;
                    }
                    break;
                case Type.Suspension:
                    if (part is SuspensionBase)
                    {
                        // Accepted when either side has Universal position or both positions are
                        // equal.
                        isCompatible = position == PositionType.Universal || (part as SuspensionBase).position == position || (part as SuspensionBase).position == PositionType.Universal;
                    }
                    else if (part is WheelBase)
                    {
                        // A wheel can also fill a suspension slot when it is attachableToBody.
                        isCompatible = (part as WheelBase).attachableToBody;
                    }
                    break;
                case Type.Wheel:
                    if (part is WheelBase)
                    {
                        isCompatible = position == PositionType.Universal || (part as WheelBase).position == position || (part as WheelBase).position == PositionType.Universal;
                    }
                    break;
                case Type.Jumper:
                    if (part is Jumper)
                    {
                        isCompatible = true;
                    }
                    break;
                case Type.Shield:
                    if (part is Shield)
                    {
                        isCompatible = true;
                    }
                    break;
                case Type.Flag:
                    if (part is Flag)
                    {
                        isCompatible = true;
                    }
                    break;
                case Type.FlagPole:
                    if (part is FlagPole)
                    {
                        isCompatible = true;
                    }
                    break;
                case Type.Rocket:
                    if (part is Rocket)
                    {
                        isCompatible = true;
                    }
                    break;
            }
        }

        return isCompatible;
    }

    /// <summary>
    /// Returns false when a required slot is empty. Otherwise it checks filled slots' children and
    /// stops at the first failure. An empty, non-required slot passes without looking deeper.
    /// </summary>
    public bool CheckForRequireds()
    {
        if (required && !additional)
        {
            return false;
        }
        else
        {
            bool allOk = true;
            if (additional && additional.slots.Count > 0)
            {
                foreach (BodySlot slot in additional.slots)
                {
                    if (!slot.CheckForRequireds())
                    {
                        allOk = false;
                        break;
                    }
                }
            }

            return allOk;
        }
    }

    /// <summary>
    /// With state true and an empty slot, the given part is placed as a temporary copy so it can be
    /// shown. With state false, a temporary part is destroyed and a permanent one is unhighlighted.
    /// </summary>
    public virtual void HightLight(bool state = false, Additional part = null)
    {
        if (state)
        {
            if (!additional && part)
            {
                additional = part.Instantiate<Additional>(vehicle.transform, true, true);
                additional.temporal = true;
                additional.Construct(vehicle, this);
            }

            if (additional)
            {
                additional.HightLight(true);
            }
        }
        else if (additional)
        {
            if(additional.temporal)
            {
                additional.gameObject.ObjectDestroy();
            }
            else
            {
                additional.HightLight(false);
            }
        }
    }

    /// <summary>
    /// With state false, a temporary part is destroyed and the reference is cleared, and its
    /// children are not visited. Otherwise the part and all its descendants take the state.
    /// </summary>
    public virtual void HightLightAll(bool state = false)
    {
        if (additional)
        {
            if (!state && additional.temporal)
            {
                additional.gameObject.ObjectDestroy();
                additional = null;
            }
            else
            {
                additional.HightLight(state);
                foreach (BodySlot slot in additional.slots)
                {
                    slot.HightLightAll(state);                    
                }
            }
        }
    }

    /// <summary>
    /// Destroys temporary parts; below a permanent part it keeps searching, but a temporary part's
    /// subtree goes with it.
    /// </summary>
    public virtual void RemoveTemporalParts()
    {
        if (additional)
        {
            if (additional.temporal)
            {
                additional.gameObject.ObjectDestroy();
            }
            else
            {
                foreach (BodySlot slot in additional.slots)
                {
                    if (slot)
                    {
                        slot.RemoveTemporalParts();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The declared order is the size order used by the &lt;= check in CheckCompatibility.
    /// </summary>
    public enum Size
    {
        Universal, Small, Middle, Big, Mega
    }

    public enum Type
    {
        Dummy,
        Suspension,
        Wheel,
        Exhaust,
        Driver,
        Weapon,
        Mechanism,
        Shield,
        Jumper,
        Flag,
        FlagPole,
        Body,
        Rocket
    }

    public enum WeaponType
    {
        Universal,
        Melee,
        Ranged
    }
}
