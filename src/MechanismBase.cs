/*
 * Drives a movable vehicle part, through an animator, a rotatable transform or both, toward target
 * values. Input only stores nextState and nextRotation. Update then eases currentState and
 * currentRotation toward those targets each frame, clamps the rotation to the slot's limits offset
 * by the vehicle's tilt, and applies both through SetMechState. Melee parts in child slots supply
 * the icon, the action and the reload time.
 */
using System.Collections.Generic;
using UnityEngine;

public class MechanismBase : Additional
{
    [Header("Mechanism")]
    public bool isPlatform;
    public bool oneDirection;
    public float mechSpeed;
    public float mechRotationSpeed;
    public Transform rotatable;

    [Header("Animation")]
    public Animator animator;

    public float replicationWaitTime = 0.2f; 	// for multiplayer and rollback mechanisms statuses

    protected float nextState;				// for multiplayer
    protected float nextRotation;				// for multiplayer
    protected float currentState;				// for rollback mechanisms
    protected float currentRotation;			// for rollback mechanisms

    protected int idleAnimHash = Animator.StringToHash("Idle"); 	// Animator hashes
    protected int idleLayerIndex;

    protected float lastInvokeTime; 			// for spam protection

    /// <summary>
    /// A part with neither an animator nor a rotatable has nothing to drive, so SetControlElements
    /// registers no control for it.
    /// </summary>
    public bool isControllable
    {
        get
        {
            return animator || rotatable;
        }
    }

    public override void Init()
    {
        sortingOrder = 2;
        base.Init();
    }
    /// <summary>
    /// Seeding both the current and next rotation from the rotatable's world z keeps Update from
    /// turning the part on the first frame.
    /// </summary>
    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        if (animator)
        {
            idleLayerIndex = animator.GetLayerIndex("Base Layer");
        }

        if (rotatable)
        {
            currentRotation = rotatable.rotation.eulerAngles.z;
            nextRotation = currentRotation;
        }

        base.Construct(vehicle, slot);
    }

    /// <summary>
    /// Only the local player's vehicle or an admin vehicle registers controls; one-direction
    /// mechanisms are registered as weapons and the rest as mechs.
    /// </summary>
    public override void SetControlElements()
    {
        if (vehicle.vPlayer && vehicle.vPlayer.player != null)
        {
            if (vehicle.vPlayer.player.IsLocal && isControllable)
            {
                if (oneDirection)
                {
                    MatchController.RegisterWeapon(this);
                } else
                {
                    MatchController.RegisterMech(this);
                }
            }
        } else if (vehicle.vAdmin && isControllable)
        {
            if (oneDirection)
            {
                AdminController.RegisterWeapon(this);
            } else
            {
                AdminController.RegisterMech(this);
            }
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        // content must be an object array whose first item is a slot key string; events meant for
        // other slots are dropped here.
        object[] data = (object[])content;
        if ((string)data[0] == slot.key)
        {
            base.OnEvent(eventcode, content, senderid);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (currentState != nextState ||
            currentRotation != nextRotation)
        {
            currentState = Mathf.MoveTowards(currentState, nextState, mechSpeed * Time.deltaTime);
            currentRotation = Mathf.MoveTowardsAngle(currentRotation, nextRotation, mechRotationSpeed * Time.deltaTime);

            // Maps euler z from 0..360 onto -180..180, so 350 becomes -10, so that it can offset
            // the slot limits.
            float vehicleRotation = vehicle.transform.rotation.eulerAngles.z - (vehicle.transform.rotation.eulerAngles.z > 180f ? 360 : 0);
            // With slot limits -30 and 60 and a vehicleRotation of -10, the flipped range is -70
            // to 20 and the unflipped range is -40 to 50.
            if (isFlipped)
            {
                currentRotation = Mathf.Clamp(currentRotation, (slot.mechRotationMax - vehicleRotation) * -1f, (slot.mechRotationMin - vehicleRotation) * -1f);
            } else
            {
                currentRotation = Mathf.Clamp(currentRotation, slot.mechRotationMin + vehicleRotation, slot.mechRotationMax + vehicleRotation);
            }

            SetMechState(currentState, currentRotation);
        }
    }

    /// <summary>
    /// Uses the first Melee found in a child slot, otherwise the base icon; GetReloadingTime does
    /// the same search and returns 0 when there is none.
    /// </summary>
    public override ControllerIcon GetIcon()
    {
        foreach (BodySlot slot in slots)
        {
            if (slot.additional && slot.additional is Melee)
            {
                return slot.additional.GetIcon();
            }
        }
        return base.GetIcon();
    }

    /// <summary>
    /// Triggers every alive Melee part in the child slots; the mechanism has no action of its own.
    /// </summary>
    public override void Action()
    {
        foreach (BodySlot slot in slots)
        {
            if (slot.additional && slot.additional is Melee && slot.additional.isAlive)
            {
                (slot.additional as Melee).Action();
            }
        }
    }

    public override void SetSliderValue(float value)
    {
        SetNextMechState(value, 0f);
    }

    public virtual void SetMechState(float state, float rotation)
    {
        if (rotatable)
        {
            rotatable.rotation = Quaternion.Euler(0f, 0f, rotation);
        }
        if (animator)
        {
            // state is used as the normalized time of the idle animation, so the slider scrubs
            // through the clip instead of playing it.
            animator.Play(idleAnimHash, idleLayerIndex, state);        
        }
    }

    public virtual void SetNextMechState(float state, float rotation)
    {
        // One-direction mechanisms ignore rotation input. When flipped, the sign of the input is
        // inverted and its magnitude goes through Remap from 0..180 onto 180..0.
        if (!oneDirection)
        {
            nextRotation = isFlipped ? ((Mathf.Abs(rotation)).Remap(0f, 180f, 180f, 0f) * (rotation > 0f ? -1 : 1)) : rotation;
        }
        
        // Capped at 0.99 so the normalized animation time stays below the end of the clip.
        nextState = Mathf.Clamp(state, 0f, 0.99f);
    }

    public override float GetReloadingTime()
    {
        foreach (BodySlot slot in slots)
        {
            if (slot.additional && slot.additional is Melee)
            {
                return (slot.additional as Melee).GetReloadingTime();
            }
        }
        return 0f;
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        Dictionary<string,string> partParams = base.GetListOfParams();
        partParams.Add("mech_speed", mechSpeed.ToString());
        partParams.Add("mech_rot_speed", mechRotationSpeed.ToString());

        return partParams;
    }
}
