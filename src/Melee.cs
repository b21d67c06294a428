/*
 * Drives a close-range weapon that swings either through an Animator state machine or by rotating
 * a transform between its angle limits, and deals damage only while a damage window is open.
 * AttackRPC rolls the miss chance, opens the window by setting canDamage and clearing checkedHits,
 * then starts the swing. Contacts arrive through OnEnterTrigger (collisions are routed there too),
 * which damages each enemy part at most once per window and pushes its vehicle. Update closes the
 * window when the swing ends and reports a miss if nothing closed it earlier, while FixedUpdate
 * samples horizontal speed for velocity-based damage in GetDamage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Melee : Weapon {
	
	/// <summary>
	/// Used only without an animator: 1 while swinging out toward maxAngle, -1 while returning
	/// toward minAngle, 0 at rest.
	/// </summary>
	protected float animationDirection;

	public bool attachRotatableToHorizontalDetails;

	/// <summary>
	/// When set, or when the weapon is not controllable, the window is opened in Construct and
	/// reopened one second after each processed contact, so the weapon damages without attacking.
	/// </summary>
	public bool alwaysDamageable;
	public bool damageByVelocity;
	public float currentVelocity;
	public float minVelocityToDamage;
	public float maxVelocityToDamage;
	public Transform velocityPart;
	Vector3 lastPosition;

	[Header("Melee Weapon")]
	public float length = 1f;
	public Vector2 impulse = new Vector2(5, 0);

	protected bool canDamage;
	protected bool missed;
	/// <summary>
	/// State hash from the previous frame, so Update can spot the frame on which the animator
	/// enters Idle, which marks the end of a swing.
	/// </summary>
	int prevHash;
	int idleHash = Animator.StringToHash("Idle");

	/// <summary>
	/// Parts already handled in the current window; a missed swing still records contacts here,
	/// which later decides whether a zero-damage hit is reported.
	/// </summary>
	protected List<Additional> checkedHits = new List<Additional>();

	#region IMPORT
	public override bool ImportAttributes(LitJson.JsonData data) {
		bool changed = false;

		if (data.ContainsKey("extra")) {
			// A value is only written when it differs, so changed reports real modifications.
			float val = data["extra"]["impuls_x"].ToFloat();	if (impulse.x != val) { impulse.x = val; changed = true; }
			val = data["extra"]["impuls_y"].ToFloat();			if (impulse.y != val) { impulse.y = val; changed = true; }
		}
		
		// The base import sits first in the expression, so it runs even when the extra values
		// changed something.
		return base.ImportAttributes(data) || changed;
	}
	#endregion

	#region BUILD
	public override void Construct(VehicleBase vehicle, BodySlot slot = null) {
		prevHash = idleHash;

		// Velocity-based damage falls back to sampling this weapon's own transform.
		if (damageByVelocity && !velocityPart)
			velocityPart = transform;

		if (attachRotatableToHorizontalDetails && slot && rotatable && horizontalDetails.Length > 0) {
			// Only for slots on a body that turn horizontally: the rotatable is moved under the
			// first horizontal detail and snapped to its origin so it follows that detail.
			bool changeRotatableParent = slot.owner is BodyBase && slot.rotateHorizontal;
			if (changeRotatableParent) {
				rotatable.SetParent(horizontalDetails[0].transform);
				rotatable.localPosition = Vector3.zero;
			}
		}

		if (alwaysDamageable || !controllable) {
			canDamage = true;
			checkedHits.Clear();
		}

		base.Construct(vehicle, slot);
	}
	#endregion
	
	#region ATTACK
	protected override void AttackRPC(bool replicated = false, object[] content = null) {
		// The miss roll is made once per attack; a missed swing goes through contacts but applies
		// no damage.
		missed = CWUtils.Chance(currentAttributes[VehicleAttribute.MissChance], 1, 100);

		canDamage = true;
		checkedHits.Clear();

		if (animator) {
			float attackTime = AttackTime();
			float speed = 1;

			// A clip shorter than the attack plays at normal speed; otherwise it is sped up to
			// fit, e.g. animationTime 1 and attackTime 0.5 give speed 2.
			if (attackTime > animationTime) {
				speed = 1;
			} else {
				speed = animationTime / attackTime;
			}
			prevHash = idleHash;
			animator.SetTrigger("Shot");
			animator.SetFloat("Speed", speed);
		} else if (rotatable) {
			animationDirection = 1;
		}
	}
	#endregion

	protected virtual void FixedUpdate () {
		if (!CanUpdate())
			return;

		if (damageByVelocity && velocityPart) {
			// Horizontal speed in units per second: moving 0.1 units right during a 0.02 s fixed
			// step gives 5.
			currentVelocity = (velocityPart.position - lastPosition).x / Time.fixedDeltaTime;
			lastPosition = velocityPart.position;
		}
	}

	protected override void Update() {
		base.Update();

		if (!CanUpdate())
			return;
		
		if (controllable) {
			// Auto-aim swings once reload is over and the enemy is within 1.5 times the reach,
			// e.g. distance 1.5 or less for length 1.
			if (autoAim && MatchController.DistanceBetweenCars <= length * 1.5f && GetReloadingTime() == 0) {
				Action();
			}
			if (animator) {
				if (vehicle.vPlayer && vehicle.vPlayer.player != null && vehicle.vPlayer.player.IsLocal) {
					int hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
					// Entering Idle from another state ends the swing; if the window is still open
					// no damaging hit closed it, so a miss is reported, plus a zero-damage hit
					// when a missed roll still touched parts.
					if (hash == idleHash) {
						if (prevHash != hash) {
							if (canDamage && (isLocal || isControlledByBot)) {
								OnMiss();
								if (missed && checkedHits.Count > 0)
									OnHit(transform.position, 0, false, false, true);
							}
							canDamage = false;
						}
					}
					prevHash = hash;
				}
			} else if (animationDirection != 0) {
				// The swing target is maxAngle going out and minAngle coming back, approached at
				// rotationRate degrees per second.
				float angle = animationDirection > 0 ? maxAngle : minAngle;
				currentAngle = Mathf.MoveTowards(currentAngle, angle, Time.deltaTime * rotationRate);

				if (currentAngle == angle) {
					if (animationDirection > 0) {
						if (canDamage && (isLocal || isControlledByBot)) {
							OnMiss();
							if (missed && checkedHits.Count > 0)
								OnHit(transform.position, 0, false, false, true);
						}
					}
					canDamage = false;
					// Reaching maxAngle turns the swing back; reaching minAngle stops it.
					animationDirection = animationDirection > 0 ? -1 : 0;
				}

				// Only the z angle is replaced; x and y are taken from the current world rotation
				// and written as local rotation.
				Vector3 euler = rotatable.rotation.eulerAngles;
				euler.z = currentAngle;
				rotatable.localRotation = Quaternion.Euler(euler);
			}
	    }
	}

	public virtual float GetDamage(float incomingVelocity = 0f, Additional part = null) {
		if (damageByVelocity) {
			// Damage needs motion toward the facing side: positive velocity when facing right,
			// negative when facing left.
			if ((direction == VehicleOrientation.Right && currentVelocity <= 0) || (direction == VehicleOrientation.Left && currentVelocity >= 0)) {
				return 0f;
			}
			float current = Mathf.Abs(currentVelocity);
			// Thresholds come from the vehicle body. Speed is mapped to a Damage to MaxDamage
			// blend: with limits 2 and 6, speed 4 gives halfway. Lerp clamps, so faster speeds
			// give MaxDamage, and equal limits skip the blend to avoid dividing by zero.
			if (current >= vehicle.body.minVelocityToDamage) {
				float damage = currentAttributes[VehicleAttribute.Damage];
				if (vehicle.body.maxVelocityToDamage != vehicle.body.minVelocityToDamage)
					damage = Mathf.Lerp(currentAttributes[VehicleAttribute.Damage], currentAttributes[VehicleAttribute.MaxDamage], (current - vehicle.body.minVelocityToDamage) / (vehicle.body.maxVelocityToDamage - vehicle.body.minVelocityToDamage));

				// A crit multiplies the damage and sets lastCrit, which IsLastCrit reports to the
				// hit display.
				if (CWUtils.Chance(currentAttributes[VehicleAttribute.CritChance], 1, 100)) {
					lastCrit = true;
					damage *= currentAttributes[VehicleAttribute.CritMultiplier];
				}

				return damage;
			}
			return 0f;
		}

		return base.GetDamage();
	}

	/// <summary>
	/// Sends the swing back early after a damaging hit; an animator gets the Reverse trigger, a
	/// rotating swing on its way out starts returning.
	/// </summary>
	public virtual void ReverseAnimation() {
		if (animator) {
			animator.SetTrigger("Reverse");
		} else if (rotatable) {
			if (animationDirection > 0)
				animationDirection = -1;
		}
	}

	#region COLLISION
	public override void OnEnterTrigger(Collider2D other) {
		// Only the local or bot-controlled instance resolves hits, and only for a live,
		// constructed, mortal part of another vehicle, each once per window.
		if (canDamage && (isLocal || isControlledByBot)) {
			Additional additional = other.transform.GetComponentInParentRecursively<Additional>();
			if (additional) {
				if (additional.isAlive && additional.constructed && !additional.immortal && additional.vehicle != vehicle) {
					if (!checkedHits.Contains(additional)) {
						checkedHits.Add(additional);
						// A missed swing only records the part. A failed CheckHit reports -1; a
						// damaging hit closes the window, reverses the swing after 0.2 s and
						// pushes the target vehicle at the weapon's position.
						if (!missed) {
							if (CheckHit(additional)) {
								float damage = GetDamage(additional.vehicle.rigidbody2D.velocity.x, additional);
								if (damage > 0) {
									additional.ApplyDamage(damage, other);
									
									OnHit(additional.transform.position, damage, IsLastCrit(), additional.GetArmor() > 0, true);

									canDamage = false;
									Invoke("ReverseAnimation", 0.2f);
                                    
									additional.vehicle.rigidbody2D.AddForceAtPosition(impulse, transform.position, ForceMode2D.Impulse);
								}
							} else {
								OnHit(additional.transform.position, -1, false, false, true);
							}
							InvokeCanDamage();
						}
					}
				}
			}
		}
	}

	public override void OnEnterCollision(Collision2D collision) {
		OnEnterTrigger(collision.collider);
	}

	// Allow re-enter
	void InvokeCanDamage() {
		if (alwaysDamageable || !controllable) {
			CancelInvoke("SetCanDamage");
			Invoke("SetCanDamage", 1f);
		}
	}

	void SetCanDamage() {
		canDamage = true;
		checkedHits.Clear();
	}
	#endregion
}
