/*
 * Defines a lift extra. Use stores a target height above the vehicle's current y, starts the
 * animation and sound, replicates with RPC_USE, and schedules Stop after duration. While it is
 * active, FixedUpdate pushes the vehicle upward at the copter's position until that height is
 * reached. Calling Action again ends it early, and Stop sets extraReloadTime from how much of the
 * duration was used.
 */
using LitJson;
using UnityEngine;

public class Copter : ExtraBase
{
    [Header("Copter")]
    public float speed;
    public float duration;
    public float height;
    public Animator animator;
    public AudioClip sound;

    AudioSource asource;

    bool inUse;
    float destination;

    float usedTime;

    public override bool ImportAttributes(JsonData data)
    {
        bool valueChanged = false;
        if (data.ContainsKey("extra"))
        {
            float value = data["extra"]["speed"].ToFloat();
            if (speed != value)
            {
                speed = value;
                valueChanged = true;
            }
            value = data["extra"]["duration"].ToFloat();
            if (duration != value)
            {
                duration = value;
                valueChanged = true;
            }
            value = data["extra"]["height"].ToFloat();
            if (height != value)
            {
                height = value;
                valueChanged = true;
            }
        }
        return base.ImportAttributes(data) || valueChanged;
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = (object[])content;
        // Events for other slots are ignored entirely; other codes reach the base handler only
        // when the key matches.
        if ((string)data[0] == slot.key)
        {
            if (eventcode == RPC_USE)
            {
                if (animator)
                {
                    animator.SetBool("Active", true);
                }

                // Remote copies only animate and schedule Stop; inUse stays false there, so no
                // force is applied.
                Invoke("Stop", duration);
            }
            else
                base.OnEvent(eventcode, content, senderid);
        }
    }

    public override void Action()
    {
        if (inUse)
        {
            Stop();
        }
        else
        {
            base.Action();
        }
    }

    public override void Use()
    {
        base.Use();

        extraReloadTime = 0;

        inUse = true;

        // An absolute y value, fixed at the moment of use.
        destination = vehicle.transform.position.y + height;

        if (animator)
        {
            animator.SetBool("Active", true);
        }

        if (needReplicate)
        {
            PhotonNetwork.RaiseEvent(RPC_USE, new object[] { slot.key }, true, null);
        }

        if (sound)
        {
            asource = SoundManager.Play(sound, 1);
        }

        Invoke("Stop", duration);
    }

    void Stop()
    {
        CancelInvoke("Stop");

        inUse = false;

        if (animator)
        {
            animator.SetBool("Active", false);
        }

        if (asource)
        {
            asource.Stop();
        }

        // The time elapsed since lastUseTime.
        float usedTime = time - lastUseTime;

        if (usedTime < duration)
        {
            // For duration 4, 1 second used and AttackSpeed 10, this gives (0.25 - 1) * (10 - 1) =
            // -6.75. A full-length use leaves the value at 0 from Use.
            extraReloadTime = ((usedTime / duration) - 1) * (currentAttributes[VehicleAttribute.AttackSpeed] - usedTime);
        }
    }

    protected void FixedUpdate()
    {
        if (isAlive && inUse)
        {
            if (vehicle.transform.position.y < destination)
            {
                // The force is speed * fixedDeltaTime * 100; speed 5 at a 0.02 step gives 10 per
                // step. Pushing at the copter's position, not the vehicle's center, can also turn
                // the vehicle.
                vehicle.rigidbody2D.AddForceAtPosition(Vector2.up * speed * Time.fixedDeltaTime * 100, transform.position);
            }
        }
    }

    /// <summary>
    /// The sound is stopped as well, since it would otherwise keep playing after destruction.
    /// </summary>
    public override void DestroyedRPC()
    {
        base.DestroyedRPC();

        if (asource)
        {
            asource.Stop();
        }
    }
}
