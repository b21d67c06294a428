/*
 * Defines a vehicle part that forms a tree: each part owns BodySlots, and each slot may hold a
 * child part. Construct binds the part to its vehicle and slot, then builds the child slots while
 * counting them in detailsInLoad; OnChildrenLoaded counts down and, at zero, reports upward until
 * the root calls vehicle.OnDetailsLoaded. Base attributes come from Laboratory.balance JSON, and
 * CollectAttributes merges them with bonuses gathered across the vehicle into currentAttributes.
 * Damage is reduced by armor and passed to the vehicle. ApplyDamageRPC and DestroyedRPC then lower
 * health and tear the part down. Photon events carry slider values and floating damage numbers,
 * keyed by slot key, to remote copies.
 */
using UnityEngine;
using UnityEngine.Rendering;

using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class Additional : MonoBehaviour, IClickable {
	[Tooltip("Не редактируйте без необходимости!")]
	public List<BodySlot> slots = new List<BodySlot>();
	[HideInInspector]
	public List<Debuff> debuffs = new List<Debuff>();
	
	/// <summary>
	/// Key into Laboratory.balance, used by the parameterless ImportAttributes to fetch this part's
	/// entry.
	/// </summary>
	public string key;
	/// <summary>
	/// When direction differs from this value the part counts as flipped, and horizontal parts get
	/// an extra 180 degrees in Rotation.
	/// </summary>
	public VehicleOrientation initialDirection;
	public BodySlot.Size size;
	public bool controllable;
	public bool kinematicRigidbody;
	public bool immortal;
	public bool updateChildrenPosition;
	public bool updateChildrenRotation;
	public bool horizontal;
	public bool placedOnlyForward;
	public bool notPlacedForward;
	/// <summary>
	/// Activated only when the part sits in a slot whose owner is a BodyBase and which has
	/// rotateHorizontal; onMechDetails get the opposite state.
	/// </summary>
	public GameObject[] horizontalDetails;
	public GameObject[] onMechDetails;
	
	[HideInInspector]
	public ExtraDamageParts extraDamageParts = new ExtraDamageParts();
	[HideInInspector]
	public VehicleAttributes attributes = new VehicleAttributes();

	[Header("Bonus")]
	[BitMask]
	public BonusType bonusFlags;
	/// <summary>
	/// Bonuses this part grants; they are gathered by CollectBonuses, not applied here.
	/// </summary>
	public AdditionalBonus[] bonuses;
	
	[Header("UI")]
	public SpriteRenderer mainRenderer;
	[HideInInspector]
	public int sortingOrder;
	[HideInInspector]
	public string description = string.Empty;
	[HideInInspector]
	public string title = string.Empty;
	public ControllerIcon icon;
	public Transform handAimHolder;
	public float handAimFill;
	public bool sliderRotationEnabled;
	public bool replicateSliderValue;

	public bool hasExtraAction;
	
	[NonSerialized]
	[HideInInspector]
	public VehicleAttributes currentAttributes;
	[NonSerialized]
	[HideInInspector]
	public VehicleAttributes modedAttributes;
	[HideInInspector]
	public VehicleOrientation direction;
	[HideInInspector]
	public VehicleBase vehicle;
	[HideInInspector]
	public BodySlot slot;
	[HideInInspector]
	public bool temporal;
	[HideInInspector]
	public bool hightlighted;
	/// <summary>
	/// Added to AttackSpeed to form the cooldown length in GetReloadingTime.
	/// </summary>
	[HideInInspector]
	public float extraReloadTime;
	
	public Action<Additional> OnDamage;
	public Action<Additional> OnDeath;
	
	private SpriteRenderer[] renderers;
	private float rotation;

	[HideInInspector]
	public bool constructed;
	[NonSerialized]
	public int detailsInLoad;
	/// <summary>
	/// Zero means never used, which GetReloadingTime treats as ready.
	/// </summary>
	protected float lastUseTime;

	protected float sliderValue;
	
	/// <summary>
	/// Compares title, desc, bonusFlags and every listed attribute with the JSON, writes the
	/// differences and returns true if any changed. desc, bonusFlags and attributes are read
	/// without a ContainsKey check; title and bonuses are optional.
	/// </summary>
	public virtual bool ImportAttributes(JsonData data) {
		bool changed = false;

		if(data.ContainsKey("title") && title != data["title"].ToJson(false)) {
			changed = true;
			title = data["title"].ToJson(false);
		}

		if(description != data["desc"].ToJson(false)) {
			changed = true;
			description = data["desc"].ToJson(false);
		}

		BonusType bType = (BonusType)((int)data["bonusFlags"]);

		if(bonusFlags != bType) {
			changed = true;
			bonusFlags = bType;
		}

		// Each key must be a VehicleAttribute name, because Enum.Parse throws otherwise.
		foreach(string key in data["attributes"].Keys) {
			VehicleAttribute attr = (VehicleAttribute)Enum.Parse(typeof(VehicleAttribute), key);
			float val = CWUtils.ToFloat(data["attributes"][key]);
			if(val != attributes[attr]) {
				changed = true;
				attributes[attr] = val;
			}
		}

		// Bonuses are rebuilt on every call, even when unchanged, and never affect the returned
		// flag.
		if(data.ContainsKey("bonuses")) {
			bonuses = new AdditionalBonus[data["bonuses"].Count];
			for(int i = 0; i < data["bonuses"].Count; i++) {
				JsonData bonus = data["bonuses"][i];
				bonuses[i] = new AdditionalBonus();
				bonuses[i].flags = (BonusType)CWUtils.ToInt(bonus["flags"]);
				bonuses[i].attribute = (VehicleAttribute)Enum.Parse(typeof(VehicleAttribute), bonus["attribute"].ToString());
				bonuses[i].isPercent = (bool)bonus["isPercent"];
				bonuses[i].removeOnDeath = (bool)bonus["removeOnDeath"];
				bonuses[i].value = CWUtils.ToFloat(bonus["value"]);

			}
		} else {
			bonuses = new AdditionalBonus[0];
		}

		return changed;
	}

	/// <summary>
	/// Any exception is swallowed, so a missing key or a malformed entry leaves the fields that
	/// were already assigned with their new values and the rest unchanged.
	/// </summary>
	public virtual void ImportAttributes() {
		if(Laboratory.balance != null) {
			try {
				ImportAttributes(Laboratory.balance[key]);
			} catch {}
		}
	}

	/// <summary>
	/// Stores the raw angle. For horizontal parts in a rotateHorizontal slot it adds 180 when
	/// flipped, plus the slot offset: 30 flipped with horizontalRotation 10 gives 220. Slot is
	/// dereferenced only when horizontal is true.
	/// </summary>
	public float Rotation {
		get {
			return rotation;
		}
		set {
			rotation = value;
			if(horizontal && slot.rotateHorizontal) {
				transform.rotation = Quaternion.Euler(0, 0, rotation + (direction != initialDirection ? 180 : 0) + slot.horizontalRotation);
			} else {
				transform.rotation = Quaternion.Euler(0, 0, rotation);
			}

			
		}
	}

	public bool isFlipped {
		get {
			return direction != initialDirection;
		}
	}

	/// <summary>
	/// True for player vehicles outside offline mode; this gates every RaiseEvent and the event
	/// subscription.
	/// </summary>
	public bool needReplicate {
		get {
			return vehicle.vPlayer && !MatchController.offlineMode;
		}
	}

	public bool isLocal {
		get {
			return vehicle.vPlayer && (vehicle.vPlayer.player != null) && vehicle.vPlayer.player.IsLocal;
		}
	}

	public bool isControlledByBot {
		get {
			return !isLocal && MatchController.offlineMode;
		}
	}
	
	[NonSerialized]
	public bool isAlive = true;

	protected float time { get { return Time.timeSinceLevelLoad; } }

	public virtual void Init() {
		GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID("Center");
		GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
	}
	
	//всвязи с тем, что детали могут быть вложенными, нам нужна своя система системы рендера спрайтов
	public virtual void SetSortingOrders() {
		if(vehicle) {
			//если элемент потенциально имеет дочерние элементы
			SortingGroup sg = GetComponent<SortingGroup>();
			if(sg) {
				sg.sortingOrder = vehicle.partsCount;
			}
		}
	}
	
	/// <summary>
	/// Slot is null for the root part. The order below matters: the part is positioned and counted
	/// before its children are built, and it reports loading only after they finish.
	/// </summary>
	public virtual void Construct(VehicleBase vehicle, BodySlot slot = null) {
		constructed = true;
		this.vehicle = vehicle;

		this.slot = slot;
		string prefix = string.Empty;
		// Balance data is imported only for player vehicles; other vehicles keep their serialized
		// values.
		if(vehicle.vPlayer) {
			ImportAttributes();
		}

		if(slot) {
			if(vehicle.vPreview) {
				transform.position = new Vector3(slot.transform.position.x, slot.transform.position.y, slot.transform.position.z);
			} else {
				transform.position = slot.transform.position;
			}
			// Goes through the Rotation setter so the horizontal flip logic applies.
			Rotation = slot.transform.rotation.eulerAngles.z;
			prefix = slot.MakePrefix();

			bool horizontalEnable = slot.owner is BodyBase && slot.rotateHorizontal;

			foreach(var go in horizontalDetails) {
				if(go) {
					go.SetActive(horizontalEnable);
				}
			}

			foreach(var go in onMechDetails) {
				if(go) {
					go.SetActive(!horizontalEnable);
				}
			}
		}
		
		vehicle.partsCount++;
		SetSortingOrders();

		// A leaf finishes at once: detailsInLoad goes from 0 to -1, which passes the <= 0 check in
		// OnChildrenLoaded.
		if(slots.Count == 0) {
			OnChildrenLoaded(null);
		} else {
			// The count is set before the loop because a child that finishes while being
			// constructed calls back into OnChildrenLoaded.
			detailsInLoad = slots.Count;
			foreach(BodySlot s in slots) {
				s.owner = this;
				s.Construct(vehicle, prefix);
			}
		}
		
		SetControlElements();

			// Only remote copies of replicated parts listen for events; Death and OnDestroy
			// unsubscribe.
			if(needReplicate && !isLocal) PhotonNetwork.OnEventCall += this.OnEvent;
	}

	/// <summary>
	/// For preview vehicles only, destroys every component in the hierarchy except colliders,
	/// parts, canvases, sprites, transforms, slots and sorting groups, then repeats for child
	/// parts.
	/// </summary>
	public virtual void RemoveUnnecessaryComponents() {
		if(vehicle.vPreview) {
			Component[] components = GetComponentsInChildren<Component>(true);
			foreach(var c in components) {
				//удаляем все нефункциональные компометы у Детали превьюшки, кроме спрайта, детали и коллайдеров
				if(
					c.GetType().IsSubclassOf(typeof(Collider2D))
					|| c.GetType().IsSubclassOf(typeof(Additional))
					|| c.GetType() == typeof(Additional)
					|| c.GetType() == typeof(Canvas)
					|| c.GetType() == typeof(SpriteRenderer)
					|| c.GetType() == typeof(Transform)
					|| c.GetType() == typeof(BodySlot)
					|| c.GetType() == typeof(SortingGroup)
					) {
					continue;
				}
				Destroy(c);
			}
			foreach(BodySlot s in slots) {
				if(s.additional) {
					s.additional.RemoveUnnecessaryComponents();
				}
			}
		}
	}

	/// <summary>
	/// A bonus is included when either side has the All flag; otherwise it is included when any
	/// requested flag is set on it. The break keeps a bonus matching A and B, requested with A|B,
	/// from being added twice. Dead parts still contribute unless removeOnDeath is set.
	/// </summary>
	public virtual void CollectBonuses(ref List<AdditionalBonus> list, BonusType flags) {
		foreach(var b in bonuses) {
			if(isAlive || !b.removeOnDeath) {
				if(b.flags.HasFlag(BonusType.All) || flags.HasFlag(BonusType.All)) {
					list.Add(b);
					continue;
				} else {
					foreach(var f in flags.GetFlags()) {
						if(b.flags.HasFlag(f)) {
							list.Add(b);
							break;
						}
					}
				}
			}
		}


		foreach(BodySlot s in slots) {
			if(s.additional)
				s.additional.CollectBonuses(ref list, flags);
		}
	}
	
	/// <summary>
	/// Sums flat and percent bonuses per attribute, then computes (base + flat) * (1 + percent /
	/// 100). For example, base 100 with flat +20 and percents 10 and 15 gives 120 * 1.25 = 150.
	/// </summary>
	public virtual void CollectAttributes() {
		if(!isAlive) {
			return;
		}

		List<AdditionalBonus> bonuses = new List<AdditionalBonus>();

		if(bonusFlags != 0) {
			vehicle.CollectBonuses(ref bonuses, bonusFlags);
		}

		Dictionary<VehicleAttribute, float> flatBonuses = new Dictionary<VehicleAttribute, float>();
		Dictionary<VehicleAttribute, float> percentBonuses = new Dictionary<VehicleAttribute, float>();
		foreach(AdditionalBonus ab in bonuses) {
			if(ab.isPercent) {
				if(!percentBonuses.ContainsKey(ab.attribute)) {
					percentBonuses.Add(ab.attribute, 0);
				}
				percentBonuses[ab.attribute] += ab.value;
			} else {
				if(!flatBonuses.ContainsKey(ab.attribute)) {
					flatBonuses.Add(ab.attribute, 0);
				}
				flatBonuses[ab.attribute] += ab.value;
			}
		}

		// Health is computed from the formula only on the first call. Later calls keep the current
		// health, so bonus changes neither heal nor raise it.
		float h = -1;
		if(currentAttributes) {
			h = currentAttributes[VehicleAttribute.Health];
		}

		currentAttributes = new VehicleAttributes();
		foreach(var kvp in attributes) {
			float flat = flatBonuses.ContainsKey(kvp.Key) ? flatBonuses[kvp.Key] : 0;
			float percent = percentBonuses.ContainsKey(kvp.Key) ? percentBonuses[kvp.Key] : 0;
			if(kvp.Key != VehicleAttribute.Health) {
				currentAttributes[kvp.Key] = (kvp.Value + flat) * (1 + (percent / 100f));
			} else {
				if(h < 0) {
					currentAttributes[kvp.Key] = (kvp.Value + flat) * (1 + (percent / 100f));
				}
			}
		}
		if(h > -1) {
			currentAttributes[VehicleAttribute.Health] = h;
		}

		if(!modedAttributes) modedAttributes = new VehicleAttributes(currentAttributes);
		
		// Children are recomputed after their parent, from the same vehicle-wide bonus pool.
		foreach(BodySlot s in slots) {
			if(s.additional) {
				s.additional.CollectAttributes();
			}
		}
	}


	/// <summary>
	/// Only controllable parts register: those on the local player's vehicle with MatchController,
	/// and those on admin vehicles with AdminController.
	/// </summary>
	public virtual void SetControlElements() {
		if(controllable) {
			//Здесь регистрировать кнопки (если это родительская деталь))

			if(vehicle.vPlayer && vehicle.vPlayer.player != null) {
				if(isLocal) {
					MatchController.RegisterWeapon(this);
				}
			} else if(vehicle.vAdmin) {
				AdminController.RegisterWeapon(this);
			}
		}
	}
	
	/// <summary>
	/// Payload element 0 is the sender's slot key, or null for the root body; the other elements
	/// follow the order used by SendSliderValue and MakeFlyDamage.
	/// </summary>
	protected virtual void OnEvent(byte eventcode, object content, int senderid)
	{
		object[] data = (object[])content;
		if((data[0] == null && this is BodyBase) || (slot && (string)data[0] == slot.key)) {
			
			switch (eventcode){
			case (byte)NetworkEvents.SliderValue:
				SetSliderValue((float)data[1]);
				break;
			case (byte)NetworkEvents.FlyDamage:
				MakeFlyDamageRPC((Vector3)data[1], (float)data[2], (bool)data[3], (bool)data[4], (DamageType)((byte)data[5]));
				break;
			}
		}
	}

	/// <summary>
	/// At zero, main preview parts get a kinematic Rigidbody2D and live parts get collision
	/// translators. Children are then snapped into place, and the notice moves up, so the vehicle
	/// hears only once the whole tree is loaded.
	/// </summary>
	public virtual void OnChildrenLoaded(BodySlot childSlot) {
		detailsInLoad--;
		if (detailsInLoad <= 0) {
			if (vehicle.vPreview)
			{
				if(vehicle.vPreview.mainPreviewCar && !GetComponent<Rigidbody2D>()) {
					//если это превьюшка
					Rigidbody2D rigidbody = gameObject.AddComponent<Rigidbody2D>();
					rigidbody.isKinematic = true;
				}
			} else {
				CWUtils.AddCollisionTranlaters(transform, this);
			}
			
			UpdateChildrenTransform();
			
			if (slot)
				slot.owner.OnChildrenLoaded(slot);
			else {
				vehicle.OnDetailsLoaded();
			}

		}
	}
	
	/// <summary>
	/// Resets scale to one for every part except SuspensionBase, then propagates the direction to
	/// all children.
	/// </summary>
	public virtual void SetDirection(VehicleOrientation direction) {
		this.direction = direction;

		if(this is SuspensionBase) {
		} else {
			transform.localScale = Vector3.one;
		}
		foreach(BodySlot s in slots) {
			if(s.additional) {
				s.additional.SetDirection(direction);
			}
		}
	}

	public virtual ControllerIcon GetIcon() {
		return icon;
	}

	public virtual void ExtraAction() {
		//действия, которые проиходят при удерживаении клавиши использования дополнительного девайса
	}
	
	/// <summary>
	/// Fires only when alive, when the cooldown is exactly zero, and when an admin controller
	/// exists or the match is in progress.
	/// </summary>
	public virtual void Action() {
		if(isAlive && GetReloadingTime() == 0) {
			if(AdminController.self || MatchController.self.state == MatchState.InProgress) {
				Use();
			}
		}
	}
	
	public virtual void Use() {
		lastUseTime = time;
	}
	
	/// <summary>
	/// Throttles replication: the first change schedules a send after 0.05 s, and later changes
	/// only overwrite the value, so the latest one is sent. Remote receivers are not local, so they
	/// never re-send.
	/// </summary>
	public virtual void SetSliderValue(float value) {
		sliderValue = value;
		if(replicateSliderValue && isLocal && needReplicate && !IsInvoking("SendSliderValue")) {
			Invoke("SendSliderValue", 0.05f);
		}
	}

	public virtual float GetSliderValue() {
		return sliderValue;
	}
	
	private void SendSliderValue() {
		PhotonNetwork.RaiseEvent((byte)NetworkEvents.SliderValue, new object[2]{slot ? slot.key : null, sliderValue}, true, null);
	}
	
	/// <summary>
	/// The root part, which has no slot, returns "0".
	/// </summary>
	public virtual string GetKey() {
		if(slot) {
			return slot.GetName();
		}
		return "0";
	}
	
	/// <summary>
	/// Unity's overloaded check returns an empty array once the object is destroyed; otherwise the
	/// child renderers are rescanned on every call.
	/// </summary>
	public virtual SpriteRenderer[] GetRenderers() {
		if(!this) {
			return new SpriteRenderer[0];
		}
		renderers = this.GetComponentsInChildrenAll<SpriteRenderer>(true);
		return renderers;
	}
	
	/// <summary>
	/// Depth-first search by slot key; it returns null when no part matches.
	/// </summary>
	public virtual Additional FindPart(string slotKey) {
		if(slot && slot.key == slotKey) {
			return this;
		}
		Additional find = null;
		foreach(BodySlot s in slots) {
			if(s.additional) {
				find = s.additional.FindPart(slotKey);
				if(find) {
					return find;
				}
			}
		}
		return find;
	}

	/// <summary>
	/// Turning highlight off restores full alpha; while it is on, Update pulses the alpha.
	/// </summary>
	public virtual void HightLight(bool state = false) {
		hightlighted = state;
		if(!state) {
			foreach(SpriteRenderer r in GetRenderers()) {
				Color c = r.color;
				c.a = 1;
				r.color = c;
			}
		}
	}
	
	public virtual float GetArmor() {
		if(currentAttributes) return currentAttributes[VehicleAttribute.Armor];
		return 0;
	}
	
	/// <summary>
	/// Returns the fraction of the cooldown left, from 1 down to 0. With a 2 s cooldown used 0.5 s
	/// ago it returns 1 - 0.25 = 0.75. If an exception occurs it returns 1, so Action does not
	/// fire.
	/// </summary>
	public virtual float GetReloadingTime() {
		try {
			float att = currentAttributes[VehicleAttribute.AttackSpeed] + extraReloadTime;
			if(lastUseTime == 0 || att < time - lastUseTime) {
				return 0;
			}
			return 1f - ((time - lastUseTime) / att);
		} catch {
			return 1;
		}
	}
	
	/// <summary>
	/// Reduction is 0.06a / (1 + 0.06a). Armor 10 gives 0.6 / 1.6 = 0.375, so 100 damage becomes
	/// 62.5 before any collider multiplier.
	/// </summary>
	public virtual float CalculateResistance(float damage, Collider2D collider) {
		float armor = GetArmor();
		damage -= damage * (0.06f * armor / (1 + 0.06f * armor));
		if(collider && extraDamageParts.dic.ContainsKey(collider)) {
			damage *= extraDamageParts.dic[collider];
		}
		return damage;
	}
	
	/// <summary>
	/// Broadcasts first, then shows the number locally. Receivers call MakeFlyDamageRPC from
	/// OnEvent, so they do not broadcast again.
	/// </summary>
	public virtual void MakeFlyDamage(Vector3 position, float damage, bool isCritical = false, bool decreasedWithArmor = false, DamageType dType = DamageType.Physical) {
		if(needReplicate) {
			PhotonNetwork.RaiseEvent((byte)NetworkEvents.FlyDamage, new object[6] {
				slot ? slot.key : null,
				position,
				damage,
				isCritical,
				decreasedWithArmor,
				(byte)dType
			}, 
			true, 
			null);
		}

		MakeFlyDamageRPC(position, damage, isCritical, decreasedWithArmor, dType);
	}

	public virtual void MakeFlyDamageRPC(Vector3 position, float damage, bool isCritical, bool decreasedWithArmor, DamageType dType = DamageType.Physical) {
		FlyDamage fd = CWUtils.Instantiate<FlyDamage>(GameSettings.FlyDamagePrefab, Gui.canvas.transform, false, true, false);
		fd.Init(position, damage, isCritical, decreasedWithArmor, dType);
	}

	/// <summary>
	/// Returns the armor-reduced damage and forwards it to the vehicle with this part's slot key,
	/// or null for the root.
	/// </summary>
	public virtual float ApplyDamage(float damage, Collider2D collider) {
		damage = CalculateResistance(damage, collider); //получаем актуальные повреждения
		vehicle.ApplyDamage(damage, slot ? slot.key : null);
		return damage;
	}

	public float ApplyDamage(float damage) { return ApplyDamage(damage, (Collider2D)null); }

	/// <summary>
	/// Only Physical damage is reduced by armor, and collider multipliers are not applied on this
	/// path.
	/// </summary>
	public virtual float ApplyDamage(float damage, DamageType dType) {
		if(dType == DamageType.Physical) {
			damage = CalculateResistance(damage, null);
		}
		vehicle.ApplyDamage(damage, slot ? slot.key : null, false, dType);
		return damage;
		
	}

	/// <summary>
	/// Health is clamped at zero. A surviving part is tinted between DamageColor and white by its
	/// health ratio, so 25 of 100 is a quarter of the way toward white.
	/// </summary>
	public virtual void ApplyDamageRPC(float damage, DamageType dType = DamageType.Physical) {

		currentAttributes[VehicleAttribute.Health] = Mathf.Max(0, currentAttributes[VehicleAttribute.Health] - damage); //отнимаем из здоровья новый полуенный урон
		if(OnDamage != null) {
			OnDamage(this);
		}
		if(currentAttributes[VehicleAttribute.Health] <= 0) { //проверем не погиб ли элемент
			Death(); //вызывам метод смети если элемент погиб
		} else {
			float colorRatio = Mathf.Clamp01(currentAttributes[VehicleAttribute.Health] / attributes[VehicleAttribute.Health]);
			Color flashColor = Color.Lerp(GameSettings.DamageColor, Color.white, colorRatio);
			foreach (SpriteRenderer r in GetRenderers())
				r.color = flashColor;
		}
	}
	
	/// <summary>
	/// Does not clear isAlive; that happens in DestroyedRPC.
	/// </summary>
	public virtual void Death() {
		PhotonNetwork.OnEventCall -= this.OnEvent;
		vehicle.DetailDestroyed(slot ? slot.key : null);


		if(isLocal) {
			HandAim.DetachFromAdditional(this);
		}
	}
	
	/// <summary>
	/// The guard makes repeated calls harmless. Children are destroyed first, then the part is
	/// detached. A dead body stops the vehicle's physics; any other part makes the vehicle
	/// recompute attributes, which drops removeOnDeath bonuses. The part is hidden 5 s later.
	/// </summary>
	public virtual void DestroyedRPC() {
		if(!isAlive) {
			return;
		}
		isAlive = false;
		foreach(BodySlot c in slots) {
			if(c.additional && c.additional.isAlive) {
				c.additional.DestroyedRPC();
			}
		}

		if(OnDeath != null) {
			OnDeath(this);
		}

		transform.parent = null;
		gameObject.SetLayer(LayerMask.NameToLayer("Destroyed Details"), true);
		if(this is BodyBase) {
			vehicle.rigidbody2D.simulated = false;
		} else {
			vehicle.CollectAttributes();
		}
		Invoke("Deactivate", 5);
		StartCoroutine(DeathColliders());
	}

	/// <summary>
	/// Waits four end-of-frame points, then makes the colliders solid and lets the part fall with a
	/// 40 degrees per second spin. If the part already had its own rigidbody, that mass is added to
	/// the vehicle.
	/// </summary>
	protected virtual IEnumerator DeathColliders() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		Collider2D[] colls = transform.GetComponentsInChildrenAll<Collider2D>(false);
		foreach(var c in colls) {
			c.isTrigger = false;
		}
		Rigidbody2D rigidbody = GetComponent<Rigidbody2D>();
		if(rigidbody) {
			vehicle.rigidbody2D.mass += rigidbody.mass;
		} else {
			rigidbody = gameObject.AddComponent<Rigidbody2D>();
		}
		rigidbody.isKinematic = false;
		rigidbody.angularVelocity = 40;
	}

	void Deactivate() {
		gameObject.SetActive(false);
	}
	
	public virtual bool CanUpdate() {
		if(!constructed) {
			return false;
		}
		if(vehicle.vPreview) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Highlight runs before the CanUpdate check, so preview parts pulse too; debuffs tick only on
	/// constructed, non-preview parts.
	/// </summary>
	protected virtual void Update() {
		if(hightlighted) {
			foreach(SpriteRenderer r in GetRenderers()) {
				Color c = r.color;
				Color c2 = r.color;
				c.a = 1;
				c2.a = GameSettings.DetailHightLightAlpha;
				r.color = Color.Lerp(c, c2, Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * GameSettings.DetailHightLightSpeed)));
			}
		}

		if(!CanUpdate()) return;

		foreach(Debuff d in debuffs) {
			d.Calc();
		}
	}

	/// <summary>
	/// Runs after movement so children follow their slots each frame.
	/// </summary>
	protected virtual void LateUpdate() {
		if(CanUpdate()) {
			UpdateChildrenTransform();
		}
	} 

	public virtual void UpdateChildrenTransform() {
		if(updateChildrenPosition || updateChildrenRotation) {

			foreach(BodySlot childSlot in slots) {
				if(childSlot.additional) {
					if(updateChildrenPosition) {
						childSlot.additional.UpdatePositionFromSlot(childSlot.transform.position);
					}
					if(updateChildrenRotation) {
						childSlot.additional.UpdateRotationFromSlot(childSlot.transform.rotation.eulerAngles.z);
					}
				}
			}
		}
	}
	
	public virtual void UpdatePositionFromSlot(Vector3 position) {
		transform.position = position;
	}

	public virtual void UpdateRotationFromSlot(float rotation) {
		this.Rotation = rotation;
	}
	
	/// <summary>
	/// Lists nonzero attributes outside the damage group, adding % to Evasion. Damage is shown as a
	/// range such as "10-15" only when MaxDamage is larger; crit entries appear only with a
	/// positive CritChance.
	/// </summary>
	public virtual Dictionary<string, string> GetListOfParams() {
		Dictionary<string, string> result = new Dictionary<string, string>();
		
		foreach(var kvp in attributes) {
			if(kvp.Value != 0 && kvp.Key != VehicleAttribute.Damage && kvp.Key != VehicleAttribute.MaxDamage && kvp.Key != VehicleAttribute.MissChance && kvp.Key != VehicleAttribute.CritChance && kvp.Key != VehicleAttribute.CritMultiplier)
				result.Add(kvp.Key.ToString(), kvp.Value + (kvp.Key == VehicleAttribute.Evasion ? "%" : string.Empty));
		}
		if(attributes[VehicleAttribute.Damage] > 0) {
			if(attributes[VehicleAttribute.MaxDamage] > attributes[VehicleAttribute.Damage]) {
				result.Add("damage", attributes[VehicleAttribute.Damage] + "-" + attributes[VehicleAttribute.MaxDamage]);
			} else {
				result.Add("damage", attributes[VehicleAttribute.Damage].ToString());
			}
			result.Add("missChance", attributes[VehicleAttribute.MissChance] + "%");
			if(attributes[VehicleAttribute.CritChance] > 0) {
				result.Add("critChance", attributes[VehicleAttribute.CritChance] + "%");
				result.Add("critMultiplier", attributes[VehicleAttribute.CritMultiplier].ToString());
			}
		}
		return result;
	}

	/// <summary>
	/// Preview only: removes children depth-first, clears the slot and body references, then
	/// destroys the object.
	/// </summary>
	public virtual void RemoveFromCar() {
		if(constructed && vehicle.vPreview) {
			foreach(BodySlot slot in slots) {
				if(slot.additional) {
					slot.additional.RemoveFromCar();
				}
			}
			if(slot) {
				slot.additional = null;
			}
			if(this is BodyBase) {
				vehicle.body = null;
			}
			CWUtils.ObjectDestroy(gameObject);
		}
	}

	
	public virtual void OnTouchDown()
	{
	}
	
	public virtual void OnTouchUp()
	{
	}
	
	/// <summary>
	/// In the main preview, a highlighted part accepts the selected arsenal detail; otherwise the
	/// tap toggles the active detail. On the local player's vehicle it toggles the hand aim.
	/// </summary>
	public virtual void OnTouchUpAsButton()
	{
		if(vehicle.vPreview && vehicle.vPreview.mainPreviewCar) {
			//если выбрана деталь с арсенала
			if(Hangar.selectedDetail) {
				//если слот детали подсвечен
				if(hightlighted) {
					//присоединяем деталь
					vehicle.vPreview.SelectSlot(this);
				}
			} else {
				Hangar.SetActiveDetail(Hangar.activeDetail != this ? this : null);
			}
		} else if(vehicle.vPlayer && isLocal) {
			if(HandAim.IsAdditionalAttached(this)) {
				HandAim.DetachFromAdditional(this);
			} else if(sliderRotationEnabled && handAimHolder) {
				HandAim.Init(this);
			}
		}
	}
	
	public virtual void OnTouchCanceled()
	{
	}

	public virtual SpriteRenderer GetRenderer() {
		return mainRenderer;
	}

	public virtual void OnEnterTrigger(Collider2D other) {}
	public virtual void OnEnterCollision(Collision2D collision) {}

	protected virtual void OnDestroy() {
		PhotonNetwork.OnEventCall -= this.OnEvent;
	}
}
