/*
 * Builds the hangar preview of a car from JSON and, for the main preview, keeps the hangar's part
 * counts and edited-car data in step. Construct checks that the body is an available lab item,
 * consumes one count for the main preview, and loads the body into ConstructBody. OnConstructed
 * writes the serialized car back to Hangar. Highlighting loads a chosen part and marks the
 * matching slots, and SelectSlot writes the choice into Hangar.editedCar and rebuilds from it.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class PreviewVehicle : VehicleBase
{
    public bool mainPreviewCar;

    Additional activePart;
    string activePartItemKey;
    string activePartKey;
    bool needToLimit = false;

    /// <summary>
    /// The main preview shows a loading indicator here, which Construct or OnConstructed hides
    /// again.
    /// </summary>
    public override void Construct(JsonData data, bool preload = false)
    {
		if (!this)
		{
			return;
		}
        if (mainPreviewCar)
        {
            Gui.Loading(true, "loading");
        }
        base.Construct(data, preload);
    }

    public void SetSortingLayerName(string layerName)
    {
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>(true);

        foreach (SpriteRenderer sp in sprites)
        {
            sp.sortingLayerName = layerName;
        }
    }

    protected override void Construct()
    {
		if (!this)
		{
			return;
		}
        // reset detail infos
        if (mainPreviewCar)
        {
            // Counts are reset before each rebuild, so this build's body draws from the full
            // stock.
            Hangar.ResetDetailCounts();
        }

        transform.RemoveChildren();

        // no more details
        bool bad = false;

        if (data == null)
        {
            bad = true;
        }
        else
        {
            string labItemKey = Laboratory.GetLabItemKey(data["b"].ToString());
            if (string.IsNullOrEmpty(labItemKey))
            {
                bad = true;
            }
            else if (!Hangar.currentDetails.ContainsKey(labItemKey))
            {
                bad = true;
            }
            else
            {
                // Only the main preview consumes a count: with currentCount 1 the body loads and
                // the count drops to 0; with 0 the body is treated as unavailable. Other previews
                // still need the key in currentDetails.
                if (!mainPreviewCar || Hangar.currentDetails[labItemKey].currentCount > 0)
                {
                    if (mainPreviewCar)
                    {
                        Hangar.currentDetails[labItemKey].currentCount--;
                    }

                    // Load from asset bundle
                    BundlesManager.Load<BodyBase>(data["b"].ToString(), ConstructBody);
                }
                else
                {
                    bad = true;
                }
            }
        }

        // A failed main build hides the loading indicator here, since no body load was started.
        if (bad && mainPreviewCar)
        {
            Gui.Loading(false, "loading");
        }
    }

    protected override void ConstructBody(BodyBase bodyObject)
    {
		if (!this)
			return;
        if (bodyObject)
        {
            body = CWUtils.Instantiate(bodyObject, transform, true, true, false);
            body.Construct(this);
        }
        else
        {
            OnConstructed();
        }
    }

    protected override void OnConstructed()
    {
		if (!this)
			return;
        // Update json data in Hangar
        if (mainPreviewCar && string.IsNullOrEmpty(activePartItemKey))
        {
            // Runs only for the main preview with no part highlighted, so a temporary highlight
            // body never overwrites the edited car, the counts or the level.
            data = Serialize();

            Hangar.editedCar["car"] = Serialize();
            Hangar.RefreshDetails();

            CalcLevel();
            Hangar.self.carLevel.text = level.ToString();
        }
        needToLimit = true;

        base.OnConstructed();

        if (body)
        {
            body.RemoveUnnecessaryComponents();
        }

        if (mainPreviewCar)
        {
            Gui.Loading(false, "loading");
        }
    }

    public void OnRenderObject()
    {
        if (needToLimit)
        {
            needToLimit = false;
        }
        
        BoundsLimiter limiter = GetComponent<BoundsLimiter>();
        if (limiter)
        {
            limiter.Limit();
        }
    }

    /// <summary>
    /// A key starts an asynchronous load of that detail's part and shows loading. An unknown key
    /// returns early with the key still stored. Null clears all highlights.
    /// </summary>
    public virtual void HightlightDetail(string key = null)
    {
        activePartItemKey = key;
        if (!string.IsNullOrEmpty(activePartItemKey))
        {
            if (!Hangar.currentDetails.ContainsKey(activePartItemKey))
            {
                return;
            }
            Gui.Loading(true, "loading");
            activePartKey = Hangar.currentDetails[key].detailName;
            BundlesManager.Load<Additional>(activePartKey, HightlightDetailLoaded);
        }
        else if (body)
        {
            body.HightLight(false);
            foreach (BodySlot slot in body.slots)
            {
                slot.HightLightAll(false);
            }
        }
    }

    public virtual void HightlightDetailLoaded(Additional part)
    {
		if (!this)
			return;
        Gui.Loading(false, "loading");

        activePart = part;
        
        if (!activePart)
        {
            HightlightDetail(null);
            Debug.LogErrorFormat("Part Not Found: {0}", activePartItemKey);
            return;
        }

        // With no body yet, only a body part is used: it becomes a temporary body and is
        // highlighted as a whole.
        if (!body)
        {
            if (!(activePart is BodyBase))
            {
                return;
            }

            body = CWUtils.Instantiate(activePart as BodyBase, transform, true, true, false);
            body.temporal = true;
            body.Construct(this);
            body.HightLight(true);
            return;
        }

        // Just hightlight
        foreach (BodySlot slot in body.slots)
        {
            slot.HightLightAll(false);
        }

        if (activePart is BodyBase)
        {
            body.HightLight(true);
        }
        else
        {
            // Each slot's FindCompatible fills one shared list, and only the listed slots are
            // highlighted.
            List<BodySlot> compatibles = new List<BodySlot>();
            foreach (BodySlot slot in body.slots)
            {
                slot.FindCompatible(activePart, ref compatibles);
            }

            foreach (BodySlot compSlot in compatibles)
            {
                compSlot.HightLight(true, activePart);
            }
        }
    }

    // Call from Additional
    public virtual void SelectSlot(Additional part)
    {
        // Choosing the body writes the body key; choosing a compatible slot writes the part under
        // that slot's key in h. Either way the selection clears, and the car is rebuilt from the
        // edited JSON and marked as edited.
        if (activePart && part && Hangar.self)
        {
            if (part is BodyBase && activePart is BodyBase)
            {
                Hangar.editedCar["car"]["b"] = activePartKey;
            }
            else if (part.slot && part.slot.CheckCompatibility(activePart))
            {
                Hangar.editedCar["car"]["h"][part.slot.key] = activePartKey;
            }
            Hangar.SelectDetail(null);
            Construct(Hangar.editedCar["car"], false);

            Hangar.self.SetCarEdited(true);
        }
    }

    /// <summary>
    /// b holds the body key, or "0" with no body. h is filled by each body slot's Serialize, or
    /// gets entry "1" set to "0" when there is no body.
    /// </summary>
    public virtual JsonData Serialize()
    {
        JsonData car = new JsonData();
        car["b"] = body ? data["b"].ToString() : "0";
        car["h"] = new JsonData();
        if (body)
        {
            foreach (BodySlot bodySlot in body.slots)
            {
                bodySlot.Serialize(car["h"]);
            }
        }
        else
        {
            car["h"]["1"] = "0";
        }
        return car;
    }
    /// <summary>
    /// A car counts as finished only with a body and every non-null slot passing CheckForRequireds.
    /// </summary>
    public virtual bool IsFinished()
    {
        if (!body)
        {
            return false;
        }

        foreach (BodySlot bodySlot in body.slots)
        {
            if (bodySlot && !bodySlot.CheckForRequireds())
            {
                return false;
            }
        }
        return true;
    }

    #region editor

    [ContextMenu("ClearCar Car")]
    public void ClearCar()
    {
        Hangar.editedCar["car"]["b"] = "0";
        Hangar.editedCar["car"]["h"] = new JsonData();
        Construct(Hangar.editedCar["car"], false);
    }

    #endregion
}
