/*
 * Holds a vehicle's build data and body part, and routes construction, direction, damage and
 * destruction to that body. Construct(data, preload) can first preload the bundles named in the
 * data's "b" and "h" entries. The parameterless Construct then resets the part count, and
 * OnConstructed collects attributes and fires OnConstruct. Damage is applied locally in offline
 * and bot matches, and part destruction only offline; otherwise both go out as Photon RPCs to all
 * clients. Both look parts up by slot key, where an empty key means the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

public class VehicleBase : Photon.MonoBehaviour 
{
    #region Attributes
    public JsonData data;
    [NonSerialized]					public BodyBase body;					// реферанс на машину
    [NonSerialized] 				public bool constructed = false;		// состоялась ли создание машины
    [NonSerialized] 				public int detailsInLoad = 0;
    [HideInInspector] 				public string flagCode;					// код флага на спине машины
    [HideInInspector] 				public int level = 0;					// уровень машины
    [HideInInspector] 				public Flag flag;						// реферанс на флаг (баннер) машины
    [NonSerialized] public bool isAlive = true;								// машина жива или сдохла
    public Action<VehicleBase> 		OnConstruct = null;						// делегат, вызывается по окончанию конструирования
    public Action<VehicleBase> 		OnDamage = null;						// делегат, вызывается по окончанию вычисления урона
    public Action<VehicleBase> 		OnDeath = null;							// делегат, вызывается по смерти машины
    
    private VehicleOrientation curentDirection;								// код направления текущей машины
    [HideInInspector] public int partsCount = 0;							// колличество запчастей в машине
    
    protected ExhaustBase exhaust = null;									// рефенанс на выхлоп
    /// <summary>
    /// Stays -1 until LimitMaxSpeed stores a limit.
    /// </summary>
    protected float maxSpeedLimit = -1;										// предел максимальной скорости для машины
    #endregion

    #region Properties
    public VehicleOrientation direction // код направления текущей машины
    { 
        get { return curentDirection;  }
        set { SetDirection(value); }
    }
    public PreviewVehicle vPreview { get { return this as PreviewVehicle; } }
    public PlayerVehicle vPlayer { get { return this as PlayerVehicle; } }
    public AdminVehicle vAdmin { get { return this as AdminVehicle; } }
    /// <summary>
    /// Looked up with GetComponent on each access.
    /// </summary>
    public Rigidbody2D rigidbody2D { get { return transform.GetComponent<Rigidbody2D>(); } }
    #endregion

    #region Base Unity 
    public virtual void Construct (JsonData data, bool preload = false) {
        this.data = data;
        if (preload) {
            // With an empty "b" entry nothing is preloaded and construction runs at once.
            if (!string.IsNullOrEmpty(data["b"].ToString())) {
                List<string> preloadIds = new List<string>();
                // "0" entries are skipped, so they request no bundle.
                if (data["b"].ToString() != "0")
                    preloadIds.Add(data["b"].ToString());
                if (data["h"].GetJsonType() == JsonType.Object) {
                    foreach (string key in data["h"].Keys) {
                        if (!string.IsNullOrEmpty((string)data["h"][key]) && data["h"][key].ToString() != "0") {
                            preloadIds.Add(data["h"][key].ToString());
                        }
                    }
                }
                // The parameterless Construct is passed as Preload's callback.
                Core.Coroutine(BundlesManager.Preload(preloadIds, Construct));
            } else
                Construct();
        } else {
            Construct();
        }
    }
    protected virtual void Construct () {
        partsCount = 0;
        OnConstructed ();
    }
    protected virtual void ConstructBody (BodyBase bodyObject) {}
    protected virtual void OnConstructed ()
    {
        // Unity's overloaded check stops here when this component has been destroyed by the time
        // construction ends.
        if (!this)
            return;
        CollectAttributes();
        if (this.OnConstruct != null)
            this.OnConstruct(this);
    }

    /// <summary>
    /// Level is the sum of the "r" values in Laboratory.labData for the body id in "b" and each
    /// part id in "h"; ids missing from labData add nothing. Example: a body with r 2 and two parts
    /// with r 1 and 3 give 6.
    /// </summary>
    public int CalcLevel()
    {
        level = 0;
        if (data == null)
            return level;

        // With neither "b" nor "h" present the level stays 0; parts count only when "h" is an
        // object.
        if (!data.ContainsKey("b") && !data.ContainsKey("h"))
            return level;

        // Without a body the level is 0, whatever the data holds.
        if (!body) {
            level = 0;
            return level;
        }
        var detailId = data["b"].ToString();
        if (Laboratory.labData.ContainsKey(detailId))
            level += (int)Laboratory.labData[detailId]["r"];
        if (data.ContainsKey("h") && data["h"].GetJsonType() == JsonType.Object)
            foreach (string key in data["h"].Keys)
            {
                detailId = data["h"][key].ToString();
                if (Laboratory.labData.ContainsKey(detailId))
                    level += (int)Laboratory.labData[detailId]["r"];
            }

        return level;
    }

    public virtual void OnDetailsLoaded()
    {
        OnConstructed();
    }

    #endregion

    public virtual void CollectBonuses(ref List<AdditionalBonus> list, BonusType flags)
    {
        if (body)
            body.CollectBonuses(ref list, flags);
    }
    public virtual void CollectAttributes() {}

    protected virtual void SetKinematic () {
        // Turns physics on: the vehicle's rigidbody and the body both become non-kinematic.
        GetComponent<Rigidbody2D>().isKinematic = false;
        body.SetKinematic (false);
    }

    // Установка направления машины, машина поворачивается, а так же поворачиваются и части подвешанные к направлениям.
    public virtual void SetDirection(VehicleOrientation dir, bool force = false)
    {
        // Repeating the current direction does nothing unless force is set.
        if (curentDirection == dir && !force)
            return;

        curentDirection = dir;
        // Left gives scale x 1 and any other direction mirrors with -1; vehicles with a
        // ScaleByCanvas keep their scale.
        if (!GetComponent<ScaleByCanvas>())
            transform.localScale = new Vector3(dir == VehicleOrientation.Left ? 1 : -1, 1, 1);

        if (body)
            body.SetDirection(dir);
    }

    //ограничение максимальной скорости
    public virtual void LimitMaxSpeed(float limit)
    {
        maxSpeedLimit = limit;
    }
    
    // установка частей для машины
    public virtual void AddMod(ExhaustBase mod)
    {
        exhaust = mod;
    }

    // снос частей с машины
    public virtual void RemoveMod(ExhaustBase mod) 
    {
        // Clears the exhaust whatever mod is passed.
        exhaust = null;
    }

    public virtual void ApplyDamage(float damage, string slotKey, bool isPeriodic = false, DamageType dType = DamageType.Physical)
    {
        // Offline and bot matches apply damage directly; otherwise an RPC to all clients, the
        // sender included, applies it everywhere.
        if (MatchController.offlineMode || MatchController.matchWithBot)
            ApplyDamageRPC(damage, slotKey, isPeriodic, dType);
        else
            photonView.RPC("ApplyDamageRPC", PhotonTargets.All, damage, slotKey, isPeriodic, dType);
    }

    [PunRPC]
    //обработка попадания
    public virtual void ApplyDamageRPC (float damage, string slotKey, bool isPeriodic = false, DamageType dType = DamageType.Physical)
    {
        Additional part = FindPart(slotKey);
        if (part)
        {
            part.ApplyDamageRPC(damage, dType);
        }
        // OnDamage fires even when no part matched the slot key.
        if (this.OnDamage != null)
            this.OnDamage(this);
    }

    public virtual void DetailDestroyed(string slotKey)
    {
        // Only offline mode applies this locally; bot matches still go through the RPC, unlike
        // ApplyDamage.
        if (MatchController.offlineMode)
            DetailDestroyedRPC(slotKey);
        else
            photonView.RPC("DetailDestroyedRPC", PhotonTargets.All, slotKey);
    }
    [PunRPC]
    public virtual void DetailDestroyedRPC(string slotKey)
    {
        Additional part = FindPart(slotKey);
        if (part)
        {
            // Losing the body kills the vehicle; any other part is destroyed on its own.
            if (part is BodyBase)
                Death();
            else
                part.DestroyedRPC();
        }
    }

    public Additional FindPart(string slotKey)
    {
        // A null or empty slot key selects the body itself.
        if (string.IsNullOrEmpty(slotKey))
            return body;
        return body.FindPart(slotKey);
    }

    public virtual void Death()
    {
        isAlive = false;
        if (this.OnDeath != null)
            this.OnDeath(this);
        // isAlive is cleared and OnDeath fires before the body is destroyed.
        body.DestroyedRPC();
    }
    public virtual void SetSliderValue(float value) {}
}
