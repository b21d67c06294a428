/*
 * Defines the vehicle's body part. It reads ramming-damage speed limits from JSON and sets the
 * body layer when it is built. When a wheel or suspension child finishes loading, it joins that
 * child to the vehicle with a sprung WheelJoint2D, except on preview vehicles, and registers the
 * joint with the player or admin controller. On a collision it damages another vehicle's body,
 * scaled by horizontal speed, and then waits one second before it can deal ramming damage again.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class BodyBase : Additional
{
    [Header("Body")]
    public Type type;
    public Transform forwardPoint;

    protected bool canDamage;

    public float minVelocityToDamage, maxVelocityToDamage;

    public override bool ImportAttributes(JsonData data)
    {
        // Set when either limit differs from its current value, so callers can tell whether
        // anything changed.
        bool valueChanged = false;
        // Without an "extra" block both limits keep their current values; with one, both keys are
        // read.
        if (data.ContainsKey("extra"))
        {
            float value = data["extra"]["minVelocityToDamage"].ToFloat();
            if (minVelocityToDamage != value)
            {
                minVelocityToDamage = value;
                valueChanged = true;
            }
            value = data["extra"]["maxVelocityToDamage"].ToFloat();
            if (maxVelocityToDamage != value)
            {
                maxVelocityToDamage = value;
                valueChanged = true;
            }
        }
        // The base call comes first in the expression, so the || short-circuit never skips it.
        return base.ImportAttributes(data) || valueChanged;
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        gameObject.SetLayer(GameSettings.LayerBody);
        // The vehicle's part count is reset here, before base.Construct runs for the body.
        vehicle.partsCount = 0;
        // Damage is enabled at once, so a newly built body can ram without waiting for the
        // cooldown.
        canDamage = true;

        base.Construct(vehicle, slot);
    }

    public override void OnChildrenLoaded(BodySlot childSlot)
    {
        // Only wheel and suspension slots get joints; every other child goes straight to the base
        // handler.
        if (childSlot.type == BodySlot.Type.Wheel || childSlot.type == BodySlot.Type.Suspension)
        {
            WheelBase wheel = childSlot.additional as WheelBase;
            if (wheel)
            {
                // Preview vehicles strip the wheel's physics instead of jointing it, so the wheel
                // stays static.
                if (vehicle.vPreview)
                {
                    wheel.transform.RemoveAllPhysics();
                }
                else
                {
                    // The joint sits on the vehicle object, anchored at the wheel's local position
                    // and connected to the wheel's own Rigidbody2D; wheel.joint keeps the
                    // reference.
                    wheel.joint = vehicle.gameObject.AddComponent<WheelJoint2D>();
                    wheel.joint.anchor = wheel.transform.localPosition;
                    wheel.joint.connectedBody = wheel.GetComponent<Rigidbody2D>();

                    JointSuspension2D spring = new JointSuspension2D();
                    spring.dampingRatio = 0.4f;
                    spring.frequency = 7;
                    // rotate left or right
                    spring.angle = vehicle.direction == VehicleOrientation.Right ^ childSlot.position == PositionType.Forward ? 125 : -125;

                    wheel.joint.suspension = spring;

                    // The joint goes into the player's wheel list if there is one, otherwise the
                    // admin's. A vehicle with neither keeps the joint unregistered.
                    if (vehicle.vPlayer)
                    {
                        vehicle.vPlayer.wheels.Add(wheel.joint);
                    }
                    else if (vehicle.vAdmin)
                    {
                        vehicle.vAdmin.wheels.Add(wheel.joint);
                    }
                }
            }
        }

        base.OnChildrenLoaded(childSlot);
    }

    /// <summary>
    /// Makes the body kinematic when either its own kinematicRigidbody flag or the request says so,
    /// then passes the request down every slot.
    /// </summary>
    public virtual void SetKinematic(bool isKinematic)
    {
        var rb = GetComponent<Rigidbody2D>();

        if (rb)
        {
            rb.isKinematic = kinematicRigidbody || isKinematic;
        }

        foreach (BodySlot slot in slots)
        {
            slot.SetKinematic(isKinematic);
        }
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        Dictionary<string, string> lop = base.GetListOfParams();

        // The label is looked up by the lowercased enum name, so Tank becomes "tank".
        lop.Add("body_type", Localization.Get(type.ToString().ToLower()));

        return lop;
    }

    public override void OnEnterCollision(Collision2D collision)
    {
        // Damage is computed only by the local or bot-controlled copy, and only while the cooldown
        // allows it.
        if (canDamage && (isLocal || isControlledByBot))
        {
            // Leaves unless the vehicle moves the way it faces; a horizontal speed of exactly 0
            // also leaves.
            if ((direction == VehicleOrientation.Right && vehicle.rigidbody2D.velocity.x <= 0) ||
                (direction == VehicleOrientation.Left && vehicle.rigidbody2D.velocity.x >= 0))
            {
                return;
            }

            // The hit collider's parents are searched for a part, which must be a body of a
            // different vehicle.
            Additional target = collision.collider.transform.GetComponentInParentRecursively<Additional>();

            if (target && target.vehicle != vehicle && target is BodyBase)
            {
                float absVel = Mathf.Abs(vehicle.rigidbody2D.velocity.x);

                // удар фронтом или тараном
                if (minVelocityToDamage <= absVel)
                {                
                    // ниже минимальной скорости нанесения урона урон нанести нельзя
                    float damage = currentAttributes[VehicleAttribute.Damage];
                    

                    // между мин и макс? нанесение урона возрастает пропорционально скорости
                    if (maxVelocityToDamage != minVelocityToDamage)
                    {
                        // The lerp weight is the speed's position between the two limits. With min
                        // 2, max 10 and speed 6 the weight is 0.5, giving the midpoint of Damage
                        // and MaxDamage. Mathf.Lerp clamps the weight, so speeds above max give
                        // MaxDamage. Equal limits skip this step to avoid dividing by zero and
                        // keep plain Damage.
                        damage = Mathf.Lerp(currentAttributes[VehicleAttribute.Damage], currentAttributes[VehicleAttribute.MaxDamage], (absVel - minVelocityToDamage) / (maxVelocityToDamage - minVelocityToDamage));
                    }

                    if (damage > 0)
                    {
                        // отправляем урон
                        target.ApplyDamage(damage, collision.collider);

                        // Starts the one-second cooldown; SetCanDamage is called by name, so
                        // renaming it breaks the timer.
                        canDamage = false;
                        Invoke("SetCanDamage", 1);

                        // The damage number appears at the first contact point, flagged by whether
                        // the target has armor.
                        MakeFlyDamage(collision.contacts[0].point, damage, false, target.GetArmor() > 0, DamageType.Physical);
                    }
                }
            }
        }
    }

    void SetCanDamage()
    {
        canDamage = true;
    }

    /// <summary>
    /// Body classes; the value is shown in the parameter list by its localized name.
    /// </summary>
    public enum Type
    {
        Scout, Middle, Tank
    }
}
