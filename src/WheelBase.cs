/*
 * Configures a wheel part. Its friction comes from the extra data, clamped to the inspector range,
 * and is placed on a per-wheel physics material. Construct sets the collision layer and Photon
 * syncing for player wheels and strips Photon components from preview and admin vehicles.
 * DestroyedRPC hands destruction of a wheel on a living suspension to that suspension; otherwise
 * it releases the wheel's joints.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class WheelBase : Additional 
{
    #region Attributes
    [Header("Wheel")]
    public PositionType position;
    [Range(0.01f, 2f)]						public float friction;
    public bool attachableToBody = false;
    [HideInInspector] 						public WheelJoint2D joint;
    #endregion

    public override bool ImportAttributes(JsonData data) {
        bool isModified = false;
        if (data.ContainsKey("extra")) {
            // Clamped to 0.01..2, so 5 in the data is stored as 2.
            float val = Mathf.Clamp(data["extra"]["friction"].ToFloat(), 0.01f, 2f);
            if (friction != val) {
                friction = val;
                isModified = true;
            }
        }
        return base.ImportAttributes(data) || isModified;
    }

    public override void Init ()
    {
        sortingOrder = 1;
        base.Init();
    }
    public override void Construct (VehicleBase vehicle, BodySlot slot = null)
    {
        if (!vehicle.vPreview)
        {
            // A new material for each wheel, so changing one wheel's friction leaves the others
            // alone.
            var physMatirial = new PhysicsMaterial2D();
            physMatirial.friction = friction;
            GetComponent<CircleCollider2D>().sharedMaterial = physMatirial;

            if (vehicle.vPlayer)
            {
                // The local player's first vehicle gets the master layer; every other player
                // vehicle gets the client layer.
                gameObject.SetLayer(vehicle.vPlayer == MatchController.self.vehicles[0] ? GameSettings.LayerMaster : GameSettings.LayerClient);
                
                var pt = GetComponent<PhotonTransformView>();
                pt.SetPhotonView(vehicle.vPlayer.photonView);
                // Registering both views lets the vehicle's photonView sync this wheel's transform
                // and rigidbody.
                vehicle.vPlayer.photonView.ObservedComponents.Add(pt);
                vehicle.vPlayer.photonView.ObservedComponents.Add(GetComponent<PhotonRigidbody2DView>());
            }
            else if (vehicle.vAdmin)
            {
                gameObject.SetLayer(GameSettings.LayerMaster);
            }
        }

        if (vehicle.vPreview || vehicle.vAdmin)
            transform.RemovePhotonComponents();
        
        base.Construct(vehicle, slot);

        // Preview wheels move to z 10 after base construction.
        if (vehicle.vPreview)
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 10);
    }
    
    protected override void Update()
    {
        base.Update();
    }

    public override void SetSortingOrders ()
    {
        if (vehicle)
        {
            var sortGroup = GetComponent<UnityEngine.Rendering.SortingGroup>();
            if (sortGroup)
            {
                // Wheels draw at the vehicle's part count, 10 lower when hung on a suspension.
                sortGroup.sortingOrder = vehicle.partsCount + ((slot.owner is SuspensionBase) ? -10 : 0);
            }
        }
    }

    public override void DestroyedRPC()
    {
        // A wheel on a living suspension destroys the suspension instead of itself.
        if (slot.owner is SuspensionBase && slot.owner.isAlive)
        {
            slot.owner.DestroyedRPC();
        }
        else
        { 
            base.DestroyedRPC();
            joint.enabled = false;
            // The wheel joint is disabled and cut from its connected body, and the owner's glue
            // joint also drops its target.
            joint.connectedBody = null;
            if (slot.owner)
            {
                var gj = slot.owner.GetComponentInChildren<GlueJoint2D>(true);
                if (gj)
                    gj.target = null;
            }
        }
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        var dict = base.GetListOfParams();
        dict.Add("friction", friction.ToString());
        return dict;
    }
}
