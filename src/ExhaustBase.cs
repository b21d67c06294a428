/*
 * Defines an accelerator part. It reads the boost duration and size from JSON. Preview vehicles
 * lose its particle objects; otherwise smoke starts off and the part registers with
 * MatchController for the local player or with AdminController. Use adds the part as a vehicle
 * mod, shows smoke, sends event 0, plays the sound, and schedules RemoveMod after
 * accelerationDuration. Remote copies only show smoke and play the sound, and destruction removes
 * the mod.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class ExhaustBase : Additional
{
    [Header("Exhaust")]
    public ParticleSystem[] particles;
    public float accelerationDuration;
    [Tooltip("Бонус скорости в процентах. 0.5 - 50%. 1 - 100%. 2 - 200%")]
    public float acceleration;
    public AudioClip sound;

    public override bool ImportAttributes(JsonData data)
    {
        bool valueChanged = false;
        if (data.ContainsKey("extra"))
        {
            float value = data["extra"]["accelerationDuration"].ToFloat();
            if (accelerationDuration != value)
            {
                accelerationDuration = value;
                valueChanged = true;
            }
            value = data["extra"]["acceleration"].ToFloat();
            if (acceleration != value)
            {
                acceleration = value;
                valueChanged = true;
            }
        }
        return base.ImportAttributes(data) || valueChanged;
    }

    public override void Init()
    {
        // The sorting order is set before base.Init runs.
        sortingOrder = 2;

        base.Init();
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        if (vehicle.vPreview)
        {
            foreach(ParticleSystem ps in particles)
            {
                ps.gameObject.ObjectDestroy();
            }
        }
        else
        {
            SetParticles(false);

            if (vehicle.vPlayer && vehicle.vPlayer.player != null)
            {
                // Only the local player's exhaust registers; remote players' exhausts do not.
                if(vehicle.vPlayer.player.IsLocal)
                MatchController.RegisterAccelerator(this);
            }
            else if (vehicle.vAdmin)
            {
                AdminController.RegisterAccelerator(this);
            }
        }
        base.Construct(vehicle, slot);
    }

    // Включение дыма
    public virtual void SetParticles(bool isOn)
    {
        foreach(ParticleSystem ps in particles)
        {
            ps.gameObject.SetActive(isOn);
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = (object[])content;
        if ((string)data[0] == slot.key)
        {
            if (eventcode == 0)
            {
                // Remote copies show smoke and schedule RemoveMod without having called AddMod.
                SetParticles(true);
                Invoke("RemoveMod", accelerationDuration);
                if (sound)
                {
                    SoundManager.Play(sound, 1);
                }
            }
            else
                base.OnEvent(eventcode, content, senderid);
        }
    }

    public override void Use()
    {
        base.Use();
        vehicle.AddMod(this);
        SetParticles(true);
        // Each use schedules its own RemoveMod call by name.
        Invoke("RemoveMod", accelerationDuration);

        if(needReplicate)
        {
            PhotonNetwork.RaiseEvent(0, new object[] { slot.key }, true, null);
        }

        if (sound)
        {
            SoundManager.Play(sound, 0.7f);
        }
    }

    // Отменяем мод
    public virtual void RemoveMod()
    {
        vehicle.RemoveMod(this);
        SetParticles(false);
    }

    // Уничтожение
    public override void DestroyedRPC()
    {
        // The mod is removed before base destruction, so a destroyed exhaust leaves no speed bonus
        // behind.
        RemoveMod();
        base.DestroyedRPC();
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        Dictionary<string, string> lop = base.GetListOfParams();

        // The fraction is shown as a percent, so 0.5 becomes "50%".
        lop.Add("acceleration", acceleration * 100 + "%");
        lop.Add("accelerationDuration", accelerationDuration.ToString());

        return lop;
    }
}
