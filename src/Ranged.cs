/*
 * Aims a ranged weapon by moving currentAngle toward a target derived from a slider value, either
 * by scrubbing an animator Rotate layer or by rotating a transform, and fires one projectile per
 * Dummy child slot. When launchDelay is 0 the attacking side packs each dummy's position and angle
 * into the attack event, and AttackRPC unpacks them so every client launches from the same pose;
 * with a delay, each client launches from its own dummy after a fraction of the attack time.
 * Projectiles can be instantiated in advance at the dummies and are then consumed in order.
 * Embedded projectiles are tracked by id so their attachment can be broadcast over Photon and
 * replayed elsewhere.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Ranged : Weapon {

	public List<Projectile> projectiles = new List<Projectile>();
	/// <summary>
	/// Instances waiting at the dummy slots; LaunchProjectile always takes the first one.
	/// </summary>
	protected List<Projectile> preparedProjectiles = new List<Projectile>();

	/// <summary>
	/// Normalized time of the Rotate layer shown at rest and in preview.
	/// </summary>
	public float rotationAnimIdleAngle;

	int rotateAnimHash = Animator.StringToHash("Rotate");
	int rotateLayerIndex;

	[Header("Projectile")]
	public bool prepareProjectile;
	[Range(0, 1)]
	public float prepareDelay;
	public bool launchDelayBySlider;
	[Range(0, 1)]
	public float minLaunchDelay;
	[Range(0, 1)]
	public float maxLaunchDelay;
	/// <summary>
	/// Fraction of the final attack time before launch; 0 launches at once from the transmitted
	/// pose.
	/// </summary>
	[Range(0, 1)]
	public float launchDelay;
	public bool forceBySlider;
	public float minForce;
	public float maxForce;
	public bool fallingSpeedBySlider;
	public float minFallingSpeed;
	public float maxFallingSpeed;

	/// <summary>
	/// Holds only projectiles that attach on hit; an id is this list's count at launch, and the
	/// receiving client uses it as an index into its own list.
	/// </summary>
	List<Projectile> launchedProjectiles = new List<Projectile>();

	/// <summary>
	/// Aim target: normalized Rotate-layer time from 0 to 0.99 with an animator, degrees otherwise.
	/// </summary>
	protected float nextAngle;

    protected BodySlot _dummy;
    /// <summary>
    /// Returns the first Dummy slot, caching it after the first search and logging an error when
    /// there is none.
    /// </summary>
    protected BodySlot dummy
    {
        get 
        { 
            if (_dummy) 
                return _dummy; 

		    foreach (BodySlot childSlot in slots) {
			    if (childSlot.type == SlotType.Dummy) {
				    _dummy = childSlot;
                    break;
			    }
		    }
            if(!_dummy)
                Debug.LogError("No dummy slot for launch projectile", gameObject);

            return _dummy;
        }
    }
	
	[Header("AI")]
	public float minDistance;
	public float maxDistance;

	#region IMPORT
	public override bool ImportAttributes(LitJson.JsonData data) {
		bool changed = false;

		if (data.ContainsKey("extra")) {
			// Bomb settings are written into every bomb projectile prefab in the list.
			foreach (Projectile p in projectiles) {
				if (p is BombProjectile) {
					BombProjectile pb = p as BombProjectile;

					float val = data["extra"]["bombDamage"].ToFloat();	if (pb.bombDamage != val) { pb.bombDamage = val; changed = true; }
					val = data["extra"]["bombDelay"].ToFloat();			if (pb.bombDelay != val) { pb.bombDelay = val; changed = true; }
					val = data["extra"]["bombRadius"].ToFloat();		if (pb.bombRadius != val) { pb.bombRadius = val; changed = true; }
				}
			}
		}
		
		return base.ImportAttributes(data) || changed;
	}
	#endregion
	
	#region BUILD
	public override void Construct(VehicleBase vehicle, BodySlot slot = null) {
		if (animator) {
			rotateLayerIndex = animator.GetLayerIndex("Rotate");
			// GetLayerIndex gives -1 when the layer is missing, and the Rotate layer is then never
			// played.
			if (rotateLayerIndex != -1) {
				animator.Play(rotateAnimHash, rotateLayerIndex, rotationAnimIdleAngle);
			}
		} else {
			nextAngle = minAngle;
		}

		// Prefabs are hidden outside preview; a previewed vehicle keeps them visible.
		if (projectiles.Count > 0 && vehicle.vPreview == null) {
			foreach (Projectile p in projectiles) {
				p.gameObject.SetActive(false);
			}
		}

		if (prepareProjectile && (vehicle.vPlayer || vehicle.vAdmin)) {
			PrepareProjectile();
		}
		
		base.Construct(vehicle, slot);
	}

	protected override void OnEvent(byte eventcode, object content, int senderid) {
		object[] data = (object[])content;
		// data[0] carries the slot key, so events meant for other weapons are ignored.
		if ((string)data[0] == slot.key) {
			switch (eventcode) {
				// Payload order follows OnProjectileAttach: slot key, id, part slot key, transform
				// name, position, rotation.
				case (byte)NetworkEvents.AttachProjectile: OnProjectileAttachRPC((int)data[1], (string)data[2], (string)data[3], (Vector3)data[4], (Quaternion)data[5]); break;
				default: base.OnEvent(eventcode, content, senderid); break;
			}
		}
	}
	#endregion
	
	#region ATTACK

	protected override List<object> GetAttackEventContent(List<object> objects = null) {
		objects = base.GetAttackEventContent(objects);

		// Three floats per dummy (x, y, z angle) follow the base content; AttackRPC reads dummy i
		// from content[i*3+1] to content[i*3+3].
		if (launchDelay == 0) {
			foreach (BodySlot childSlot in slots) {
				if (childSlot.type == SlotType.Dummy) {
					objects.Add(childSlot.transform.position.x);
					objects.Add(childSlot.transform.position.y);
					objects.Add(childSlot.transform.rotation.eulerAngles.z);
				}
			}
		}

		return objects;
	}

	protected override void AttackRPC(bool replicated = false, object[] content = null) {
		if (content == null) return;
		float attackTime = AttackTime();
		float finalAttackTime = attackTime;
		float speed = 1f;

		// finalAttackTime is the real clip length at the chosen speed: animationTime 2 with
		// attackTime 1 gives speed 2 and 1 s; attackTime 3 gives speed 1 and 2 s. Launch,
		// preparation and sound delays scale from it.
		if (animator) {
			if (attackTime > animationTime) {
				speed = 1;
			} else {
				speed = animationTime / attackTime;
			}
			finalAttackTime = animationTime / speed;
		}

		// Counts only dummy slots, giving both the projectile index and the content offset.
		int i = 0;
		foreach (BodySlot childSlot in slots) {
			if (childSlot.type == SlotType.Dummy) {
				if (launchDelay == 0f) {
					Vector3 pos = Vector3.zero;
					Vector3 rot = Vector3.zero;
					pos.x = (float)content[i * 3 + 1];
					pos.y = (float)content[i * 3 + 2];
					rot.z = (float)content[i * 3 + 3];
					LaunchProjectile(i, pos, rot, replicated);
				} else {
					// E.g. final time 1 s with launchDelay 0.4 fires 0.4 s later from wherever the
					// dummy is then.
					StartCoroutine(DelayedLaunchProjectile(finalAttackTime * launchDelay, i, childSlot, replicated));
				}
				i++;
			}
		}

		if (prepareProjectile) {
			if (prepareDelay == 0) {
				PrepareProjectile();
			} else {
				Invoke("PrepareProjectile", finalAttackTime * prepareDelay);
			}
		}

		if (animator) {
			animator.SetTrigger("Shot");
			if (animator.HasParameter("Speed")) {
				animator.SetFloat("Speed", speed);
			}
		}
		
		if (shotSound) {
			// Sound delays are fractions of the attack time with an animator, plain seconds
			// without one.
			SoundManager.PlayDelayed(shotSound, animator ? finalAttackTime * shotSoundDelay : shotSoundDelay, 1f, false);
		}
		if (reloadSound) {
			SoundManager.PlayDelayed(reloadSound, animator ? finalAttackTime * reloadSoundDelay : reloadSoundDelay, 1f, false);
		}
	}

	public virtual void OnProjectileAttach(int id, string slotKey, string name, Vector3 position, Quaternion rotation) {
		// Only player vehicles in online play broadcast the attachment.
		if (vehicle.vPlayer && !MatchController.offlineMode) {
			List<object> objects = new List<object>();
			objects.Add(slot.key);
			objects.Add(id);
			objects.Add(slotKey);
			objects.Add(name);
			objects.Add(position);
			objects.Add(rotation);
			PhotonNetwork.RaiseEvent((byte)NetworkEvents.AttachProjectile, objects.ToArray(), true, null);
		}
	}

	public virtual void OnProjectileAttachRPC(int id, string slotKey, string name, Vector3 position, Quaternion rotation) {
		// Ids not launched on this client are ignored.
		if (launchedProjectiles.Count > id) {
			Projectile p = launchedProjectiles[id];
			if (p) {
				if (string.IsNullOrEmpty(name)) {
					p.AttachTo(null, position, rotation);
				} else {
					// The target part is found on the enemy car by slot key, then by child name
					// when the hit transform is not the part itself.
					PlayerVehicle enemyCar = MatchController.GetEnemyCar(vehicle.vPlayer);
					Additional part = enemyCar.FindPart(slotKey);
					if (part) {
						Transform parent = part.transform;
						if (part.transform.name != name) {
							parent = part.transform.Find(name);
						}
						if (parent) {
							p.AttachTo(parent, position, rotation);
						}
					}
				}
			}
		}
	}

	public virtual void PrepareProjectile() {
		
		// Fills only when empty, so repeated calls do not stack; prefabs are picked round robin,
		// e.g. three dummies and two prefabs use 0, 1, 0.
		if (preparedProjectiles.Count == 0 && projectiles.Count > 0) {
			int i = 0;
			foreach (BodySlot childSlot in slots) {
				if (childSlot.type == SlotType.Dummy) {
					preparedProjectiles.Add(CWUtils.Instantiate<Projectile>(projectiles[i % projectiles.Count], childSlot.transform, true, true, true));
					preparedProjectiles[i].Init(this);
					i++;
				}
			}
		}
	}
	#endregion

	public virtual float GetCurrentAngleRatio() {
		// Normalized aim: limits 10 and 50 with angle 30 give 0.5.
		return Mathf.Clamp01((currentAngle - minAngle) / (maxAngle - minAngle));
	}

	public override void SetSliderValue(float nextLerpTime) {
		base.SetSliderValue(nextLerpTime);
		if (launchDelayBySlider) {
			launchDelay = Mathf.Lerp(minLaunchDelay, maxLaunchDelay, nextLerpTime);
		}
		if (animator) {
			// With an animator the slider value is used directly as a normalized time, capped
			// below 1.
			nextAngle = Mathf.Clamp(nextLerpTime, 0, 0.99f);
		} else {
			nextAngle = Mathf.Lerp(minAngle, maxAngle, nextLerpTime);
		}
	}

	protected override void Update () {
		base.Update();

		// In preview the Rotate layer is held at the idle pose, retrying the layer lookup until it
		// is found.
		if (vehicle && vehicle.vPreview && animator) {
			if (rotateLayerIndex != -1) {
				animator.Play(rotateAnimHash, rotateLayerIndex, rotationAnimIdleAngle);
			} else {
				rotateLayerIndex = animator.GetLayerIndex("Rotate");
			}
		}

		if (!CanUpdate()) {
			return;
		}

		if (autoAim) {
			// Distance plus 4 is clamped and mapped onto 0 to 1: limits 5 and 25 with distance 6
			// give 10, i.e. 0.25.
			float distance = Mathf.Clamp(MatchController.DistanceBetweenCars + 4f, minDistance, maxDistance);
			SetSliderValue((distance - minDistance) / (maxDistance - minDistance));

			if (GetReloadingTime() == 0f) {
				Action();
			}
		}

		// When the slider sets launch timing, the aim does not move.
		if (!launchDelayBySlider && currentAngle != nextAngle) {
			if (animator) {
				// The animator step is 1/rotationRate per frame, not per second, e.g. 0.02 for
				// rate 50.
				currentAngle = Mathf.MoveTowards(currentAngle, nextAngle, 1 / rotationRate);
				if (rotateLayerIndex != -1) {
					animator.Play(rotateAnimHash, rotateLayerIndex, currentAngle);
				}
			} else if (rotatable) {
				currentAngle = Mathf.MoveTowardsAngle(currentAngle, nextAngle, Time.deltaTime * rotationRate);

				Vector3 euler = rotatable.localRotation.eulerAngles;
				euler.z = currentAngle;
				rotatable.localRotation = Quaternion.Euler(euler);
			}
		}
	}

	#region PROJECTILE
	/// <summary>
	/// The dummy pose is read after the wait, so the projectile leaves from where the dummy is at
	/// launch time.
	/// </summary>
	public virtual IEnumerator DelayedLaunchProjectile(float time, int index, BodySlot slot, bool replicated) {
		yield return new WaitForSeconds(time);

		Vector3 position = slot.transform.position;
		Vector3 rotation = slot.transform.rotation.eulerAngles;

		LaunchProjectile(index, position, rotation, replicated);
	}

	public virtual void LaunchProjectile(int index, Vector3 position, Vector3 rotation, bool replicated) {
		// A prepared projectile is detached and placed, and gets force and falling speed before
		// Activate; otherwise a new instance of prefab index modulo the prefab count is created.
		if (preparedProjectiles.Count > 0) {
			preparedProjectiles[0].transform.parent = null;
			preparedProjectiles[0].transform.position = position;
			preparedProjectiles[0].transform.rotation = Quaternion.Euler(rotation);
			// Taken before adding, so a projectile that does not attach gets the next id without
			// an entry.
			int id = launchedProjectiles.Count;
			if (preparedProjectiles[0].attachToHit) {
				launchedProjectiles.Add(preparedProjectiles[0]);
			}
			if (forceBySlider) {
				preparedProjectiles[0].SetForce(Mathf.Lerp(minForce, maxForce, sliderValue));
			}
			if (fallingSpeedBySlider) {
				preparedProjectiles[0].SetFallingSpeed(Mathf.Lerp(minFallingSpeed, maxFallingSpeed, sliderValue));
			}
			preparedProjectiles[0].Activate(this, replicated, id);
			preparedProjectiles.RemoveAt(0);
		} else {
			Projectile p = Instantiate(projectiles[index % projectiles.Count], position, Quaternion.Euler(rotation));
			int id = launchedProjectiles.Count;
			if (p.attachToHit) {
				launchedProjectiles.Add(p);
			}
			p.Activate(this, replicated, id);
			if (forceBySlider) {
				p.SetForce(Mathf.Lerp(minForce, maxForce, sliderValue));
			}
			if (fallingSpeedBySlider) {
				p.SetFallingSpeed(Mathf.Lerp(minFallingSpeed, maxFallingSpeed, sliderValue));
			}
		}
	}
	#endregion

	public override Dictionary<string, string> GetListOfParams() {
		Dictionary<string, string> dict = base.GetListOfParams();
		// Bomb values are listed from the first prefab only.
		if (projectiles.Count > 0 && projectiles[0] is BombProjectile) {
			dict.Add("bomb_damage", (projectiles[0] as BombProjectile).bombDamage.ToString());
			dict.Add("bomb_delay", (projectiles[0] as BombProjectile).bombDelay.ToString());
			dict.Add("bomb_radius", (projectiles[0] as BombProjectile).bombRadius.ToString());
		}

		return dict;
	}
}
