/*
 * A suspension whose animation places the wheels. The local player's or admin's vehicle collects
 * it in a mechSuspensions list, and the slider value, capped at 0.99, sets the target point in the
 * idle animation. Update eases the animation time toward that target at speed per second, then
 * moves each living wheel's joint anchor to its slot's current position in vehicle space, so the
 * wheels follow the animated slots.
 */
using UnityEngine;
using LitJson;

public class MechSuspension : SuspensionBase
{
    [Header("MechSuspension")]
    public Animator animator;
    public float speed;

    private int idleLayerIndex;

    /// <summary>
    /// The hash is computed once, so Play avoids a string lookup every frame.
    /// </summary>
    private int idleAnimHash = Animator.StringToHash("Idle");

    private float currentLerpTime;


    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);

        this.idleLayerIndex = this.animator.GetLayerIndex("Base Layer");

        if (vehicle.vPreview == null)
        {
            if (this.isLocal)
            {
                vehicle.vPlayer.mechSuspensions.Add(this);
            }
            else if (vehicle.vAdmin)
            {
                vehicle.vAdmin.mechSuspensions.Add(this);
            }
        }
    }

    public override void SetSliderValue(float value)
    {
        base.SetSliderValue(Mathf.Clamp(value, 0, 0.99f));
    }

    protected override void Update()
    {
        base.Update();

        if (this.CanUpdate())
        {
            if (this.currentLerpTime != this.sliderValue && this.animator != null)
            {
                // With speed 0.5, moving from 0 to a target of 0.9 takes 1.8 s.
                this.currentLerpTime = Mathf.MoveTowards(this.currentLerpTime, this.sliderValue, this.speed * Time.deltaTime);
                this.animator.Play(this.idleAnimHash, this.idleLayerIndex, this.currentLerpTime);
            }

            for (var i = 0; i < slots.Count; ++i)
            {
                if (this.slots[i].type == BodySlot.Type.Wheel)
                {
                    // The wheel field is reused for each wheel slot in turn.
                    this.wheel = (WheelBase)this.slots[i].additional;
                    if (this.wheel && this.slots[i].additional.isAlive)
                    {
                        var targetAnchor = this.vehicle.transform.InverseTransformPoint(this.slots[i].transform.position);
                        this.wheel.joint.anchor = targetAnchor;
                    }
                }
            }
        }
    }
}
