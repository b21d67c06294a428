/*
 * A boost extra that throws its own vehicle with a single impulse. Action fires only when
 * reloading time is zero: it records the use time, pushes the body along the part's right axis,
 * shows the effect for fxActiveTime seconds and replicates the use. Remote copies only show the
 * effect on RPC_USE.
 */
using UnityEngine;
using LitJson;

public class Rocket : ExtraBase
{
    [Header("Rocket")]
    public float force;
    public GameObject fx;
    public float fxActiveTime;

    public override bool ImportAttributes(JsonData data)
    {
        var haveChanges = false;
        if (data.ContainsKey("extra"))
        {
            var force = data["extra"]["force"].ToFloat();
            if (this.force != force)
            {
                this.force = force;
                haveChanges = true;
            }
        }
        return base.ImportAttributes(data) || haveChanges;
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);
    }

    public override void Action()
    {
        // An Action call is ignored unless GetReloadingTime returns exactly zero.
        if (this.GetReloadingTime() == 0)
        {
            this.lastUseTime = Time.timeSinceLevelLoad;
            // The sign flips with facing: when direction equals initialDirection the push is along
            // -right, otherwise along +right. With force 10 in the initial facing, the impulse is
            // 10 against transform.right.
            this.vehicle.rigidbody2D.AddForce(transform.right * this.force * (this.direction == this.initialDirection ? -1 : 1), ForceMode2D.Impulse);
            if (fx != null)
            {
                this.fx.SetActive(true);
                this.Invoke("SetFxInactive", this.fxActiveTime);
            }

            if (this.needReplicate)
            {
                PhotonNetwork.RaiseEvent(RPC_USE, new object[] { this.slot.key }, true, null);
            }
        }
    }

    /// <summary>
    /// Runs from Invoke; the null check covers a part with no effect assigned.
    /// </summary>
    private void SetFxInactive()
    {
        if (this.fx != null)
        {
            this.fx.SetActive(false);
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = content as object[];
        if ((string)data[0] == this.slot.key)
        {
            switch (eventcode)
            {
                case RPC_USE:
                    // Remote copies show only the effect, because the owner's impulse moves the
                    // vehicle.
                    if (this.fx != null)
                    {
                        this.fx.SetActive(true);
                        this.Invoke("SetFxInactive", this.fxActiveTime);
                    }
                    break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }
}
