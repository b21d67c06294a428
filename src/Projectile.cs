/*
 * Moves a launched projectile along its local left or right axis at force units per second while
 * turning its travel direction toward straight down at fallingSpeed degrees per second. Only
 * non-replicated copies deal damage, asking the owning weapon for CheckHit, GetDamage and OnHit
 * and handling each part at most once. On striking something, OnHit stops the flight, releases the
 * hit effect, and either embeds the projectile in the target, reporting the placement through
 * Ranged so other clients can copy it, or destroys it or drops it as physics debris. A timer set
 * at launch bounds its lifetime and is replaced by a shorter one on impact.
 */
using UnityEngine;
using System.Collections.Generic;

public class Projectile : MonoBehaviour {

	public float force;
	public float fallingSpeed;
	public bool destroyOnHit;
	public GameObject hitFx;

	[HideInInspector]
	public int id;
	protected Weapon weapon;
	/// <summary>
	/// True for copies launched from a remote attack; these never roll a miss or apply damage.
	/// </summary>
	protected bool replicated;
	protected bool launched;
	protected VehicleOrientation direction;
	protected bool missed;
	[HideInInspector]
	public Additional hitedPart;

	/// <summary>
	/// Distance moved along the flight direction on impact, applied to both the hit effect and an
	/// embedded projectile.
	/// </summary>
	public float insertion = 0.3f;
	public float liveSpan = 5;
	public bool attachToHit = true;

	protected List<Additional> checkedHits = new List<Additional>();

	/// <summary>
	/// Readies a projectile held at the launcher before firing, with colliders off so it cannot hit
	/// anything while waiting.
	/// </summary>
	public virtual void Init(Weapon weapon) {
		this.weapon = weapon;
		SetColliders(false);
		gameObject.SetActive(true);
	}

	public virtual void Activate(Weapon weapon, bool replicated, int id) {
		this.id = id;
		this.weapon = weapon;
		this.replicated = replicated;
		if (!replicated) {
			missed = CWUtils.Chance(weapon.currentAttributes[VehicleAttribute.MissChance], 1, 100);
		}
		direction = weapon.direction;
		if (direction == VehicleOrientation.Right) {
			// A right-facing projectile is mirrored on x.
			transform.localScale = new Vector3(-1, 1, 1);
		}
		SetColliders(true);
		gameObject.SetActive(true);
		launched = true;

		// Upper bound on flight time; OnHit cancels it and sets liveSpan instead.
		Invoke("DestroyMe", 20f + liveSpan);
	}

	public void SetColliders(bool state) {
		Collider2D[] colliders2D = transform.GetComponentsInChildrenAll<Collider2D>(true);
		foreach (Collider2D collider2D in colliders2D) {
			collider2D.enabled = state;
		}
	}

	void DestroyMe() {
		Destroy(gameObject);
	}

	public virtual void SetForce(float force) {
		this.force = force;
	}

	public virtual void SetFallingSpeed(float speed) {
		this.fallingSpeed = speed;
	}
	
	// Update is called once per frame
	protected virtual void Update () {
		if (launched) {
			Vector3 euler = transform.rotation.eulerAngles;
			if (direction == VehicleOrientation.Left) {
				transform.Translate(Vector3.left * force * Time.deltaTime, Space.Self);
				// With fallingSpeed 45 a level projectile points straight down after 2 s.
				euler.z = Mathf.MoveTowardsAngle(euler.z, 90, fallingSpeed * Time.deltaTime);
			}
			else {
				transform.Translate(Vector3.right * force * Time.deltaTime, Space.Self);
				euler.z = Mathf.MoveTowardsAngle(euler.z, -90, fallingSpeed * Time.deltaTime);
			}
			
			transform.rotation = Quaternion.Euler(euler);
		}
	}

	protected virtual void OnTriggerEnter2D(Collider2D other) {
		if (launched) {
			Additional additional = other.transform.GetComponentInParentRecursively<Additional>();
			if (additional) {
				// Damage is resolved only on the firing instance and never against the firing
				// vehicle.
				if (!replicated && additional.vehicle != weapon.vehicle) {
					if (!missed && !additional.immortal && !checkedHits.Contains(additional)) {
						checkedHits.Add(additional);
						if (weapon.CheckHit(additional)) {
							float damage = weapon.GetDamage(this);
							bool crit = weapon.IsLastCrit();

							// The reported damage is what ApplyDamage returned, not the requested
							// amount.
							damage = additional.ApplyDamage(damage, other);
							hitedPart = additional;

							// needProjectileOnHit selects the OnHit overload that receives this
							// projectile instead of a position.
							if (weapon.needProjectileOnHit) {
								weapon.OnHit(this, damage, crit, additional.GetArmor() > 0, true);
							} else {
								weapon.OnHit(transform.position, damage, crit, additional.GetArmor() > 0, true);
							}

							OnHit(other, false, additional);

						} else {
							weapon.OnHit(transform.position, -1, false, false, true);
						}
					} else if (missed && checkedHits.Count == 0) {
						checkedHits.Add(additional);
						weapon.OnHit(transform.position, 0, false, false, true);
					}
				}
			} else {
                // Anything that is neither a part nor another projectile ends the flight as a
                // miss, on replicated copies too.
                if (!other.transform.GetComponentInParentRecursively<Projectile>())
                {
                	OnHit(other, true);
                }
			}
		}
	}

	protected virtual void OnHit(Collider2D other, bool missed = false, Additional part = null) {
		// Clearing launched stops movement in Update and any further hit handling.
		launched = false;
		if (missed && weapon) 
			weapon.OnMiss();
		
		if (hitFx) {
			// The effect is unparented so it outlives the projectile.
			hitFx.transform.SetParent(null);
			hitFx.SetActive(true);
			if (insertion != 0)
				hitFx.transform.Translate((direction == VehicleOrientation.Left ? Vector3.left : Vector3.right) * insertion, Space.World);
			hitFx.transform.rotation = Quaternion.identity;
		}

		if (attachToHit) {
			// Colliders are removed so an embedded projectile cannot trigger again.
			transform.RemoveComponents<Collider2D>();
			transform.Translate((direction == VehicleOrientation.Left ? Vector3.left : Vector3.right) * insertion, Space.World);
			transform.SetParent(other.transform);
			if (!replicated && weapon) {
				// With a part, the placement is sent in the parent's local space together with the
				// slot key and transform name; otherwise in world space with null names, which the
				// receiver treats as no parent.
				if (part) {
					(weapon as Ranged).OnProjectileAttach(id, part.slot ? part.slot.key : null, other.transform.name, transform.localPosition, transform.localRotation);
				} else {
					(weapon as Ranged).OnProjectileAttach(id, null, null, transform.position, transform.rotation);
				}
			}
		} else {
			if (destroyOnHit) {
				Destroy(gameObject);
				return;
			} else {
				Collider2D[] colliders = transform.GetComponentsInChildrenAll<Collider2D>(true);
				foreach (Collider2D col in colliders) {
					// Without attaching or destruction, the projectile turns into solid physics
					// debris on the Destroyed Details layer.
					col.isTrigger = false;
				}
				gameObject.AddComponent<Rigidbody2D>();
				gameObject.SetLayer(LayerMask.NameToLayer("Destroyed Details"), true);
			}
		}

		CancelInvoke("DestroyMe");
		Destroy(gameObject, liveSpan);
	}

	/// <summary>
	/// Applies an attachment received from another client: local coordinates under a given parent,
	/// world coordinates otherwise.
	/// </summary>
	public virtual void AttachTo(Transform parent, Vector3 position, Quaternion rotation) {
		launched = false;
		if (parent) {
			transform.SetParent(parent);
			transform.localPosition = position;
			transform.localRotation = rotation;
		} else {
			transform.position = position;
			transform.rotation = rotation;
		}
	}
}
