/*
 * Attaches a wheel to the vehicle through a spring joint and orients the suspension for the slot's
 * side. Construct mirrors the part by scale or rotates the damper. When the child wheel loads,
 * OnChildrenLoaded creates a WheelJoint2D on the vehicle object, tunes its spring from
 * dampingRatio and frequency, and adds it to the vehicle's wheels list, which the player vehicle
 * drives.
 */
using UnityEngine;
using System.Collections.Generic;

public class SuspensionBase : Additional
{
    [Header("Suspension")]
    public PositionType position;
    public Transform damper;
    public GlueJoint2D glueJoint;
    public bool inverseByScale;
    [Range(-180f, 180f)]
    public float angle;
    public WheelBase wheel;

    [Tooltip("Амортизация")]
    [Range(0f, 1f)]
    public float dampingRatio = 0.4f;

    [Tooltip("Частота колебания")]
    [Range(0f, 100f)]
    public float frequency = 4f;

    public override void Init()
    {
        sortingOrder = 2;
        base.Init();
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        Rotation = slot.rotation;

        // Scale mirroring takes precedence over damper rotation; for a rear slot, an angle of 30
        // turns the damper to 150.
        if (inverseByScale)
        {
            transform.localScale = new Vector3(slot.position == PositionType.Forward ? 1 : -1, 1f, 1f);
        } else if (damper)
        {
            damper.localRotation = Quaternion.Euler(0f, 0f, slot.position == PositionType.Forward ? angle : 180f - angle);
        }
        
        base.Construct(vehicle, slot);
    }

    public override void SetDirection(VehicleOrientation direction)
    {
        if (inverseByScale)
        {
            transform.localScale = new Vector3(slot.position == PositionType.Forward ? 1 : -1, 1f, 1f);
        }
        base.SetDirection(direction);
    }

    /// <summary>
    /// The wheel field ends up holding the part from the last wheel slot found.
    /// </summary>
    public override void OnChildrenLoaded(BodySlot childSlot)
    {
        foreach (BodySlot bodyChildSlot in slots)
        {
            if (bodyChildSlot.type == BodySlot.Type.Wheel)
            {
                // get child data
                wheel = (WheelBase)bodyChildSlot.additional;
                if (wheel)
                {
                    // Если это превью
                    if (vehicle.vPreview)
                    {
                        // Preview wheels lose their physics and get no joint.
                        wheel.transform.RemoveAllPhysics();
                        continue;
                    }

                    // если это ходячая бронетановка
                    if (glueJoint)
                    {
                        glueJoint.target = wheel.transform;
                    }

                    // create suspension joint on vehicle
                    wheel.joint = vehicle.gameObject.AddComponent<WheelJoint2D>();

                    // setup joint
                    wheel.joint.anchor = wheel.transform.localPosition;
                    // The joint lives on the vehicle, anchored at the wheel's local position and
                    // connected to the wheel's rigidbody.
                    wheel.joint.connectedBody = wheel.GetComponent<Rigidbody2D>();

                    JointSuspension2D js = new JointSuspension2D();
                    js.dampingRatio = dampingRatio;
                    js.frequency = frequency;
                    // A right-facing vehicle with a forward slot gets -125 and a left-facing one
                    // 125; a rear slot reverses each.
                    js.angle = (vehicle.direction == VehicleOrientation.Right ^ slot.position == PositionType.Forward) ? 125 : -125;
                    wheel.joint.suspension = js;

                    if (vehicle.vPlayer)
                    {
                        // The vehicle at index 0 of the match list gets the master layer and
                        // others the client layer; admin vehicles always get the master layer.
                        gameObject.SetLayer((vehicle.vPlayer == MatchController.self.vehicles[0]) ?
                            GameSettings.LayerMaster : GameSettings.LayerClient);

                        vehicle.vPlayer.wheels.Add(wheel.joint);
                    } else if (vehicle.vAdmin)
                    {
                        gameObject.SetLayer(GameSettings.LayerMaster);
                        vehicle.vAdmin.wheels.Add(wheel.joint);
                    }
                }
            }
        }
        base.OnChildrenLoaded(childSlot);
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        Dictionary<string,string> partParams = base.GetListOfParams();
        partParams.Add("susp_damping", dampingRatio.ToString());
        partParams.Add("susp_frequency", frequency.ToString());

        return partParams;
    }

    /// <summary>
    /// After destruction the glue link to the wheel is disabled and any scale mirroring is reset to
    /// one.
    /// </summary>
    public override void DestroyedRPC()
    {
        base.DestroyedRPC();

        if (glueJoint)
        {
            glueJoint.enabled = false;
            transform.localScale = Vector3.one;
        }
    }
}
