/*
 * Runs a player-driven vehicle in a match. It rebuilds itself from a body loaded from an asset
 * bundle, drives its wheel joints from arrow keys or network RPCs, and applies timed damage while
 * it reverses. Construct strips the old wheels and children, ConstructBody instantiates the body,
 * and OnConstructed sets direction, physics and UI. MoveInDirection gives every joint in the
 * wheels list one shared motor, whose speed comes from the attributes copied in CollectAttributes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using LitJson;

public class PlayerVehicle : VehicleBase
{
    public Text playerNameText;	
	public AudioClip destroysound;
    public int carLayer, weaponLayer;
    [HideInInspector]
    public List<WheelJoint2D> wheels = new List<WheelJoint2D>();
    public float motorSpeed;
    public float maxMotorTorque;
	public float reverseSpeedMultiplier;
    public List<MechSuspension> mechSuspensions = new List<MechSuspension>();

    public PhotonPlayer player = null;
    public Driver driver;

    public System.Action<float> OnMove;
    public System.Action OnStop;
    /// <summary>
    /// currentMovingDirection is the requested direction after the backward check in
    /// MoveInDirection: 1, -1 or 0. actualMovingDirection holds the direction to resume once
    /// stoppedCouseOfLimitation is cleared.
    /// </summary>
    public float currentMovingDirection;
    public float actualMovingDirection;
    public bool stoppedCouseOfLimitation;

    public bool IsMoving
    {
        get
        {
            return currentMovingDirection != 0f;
        }
    }
    
    /// <summary>
    /// Forward is -1 for a right-facing vehicle and 1 otherwise, so the XOR is true when a
    /// right-facing vehicle has a negative direction or a left-facing one has a positive direction.
    /// With direction 0, both this and IsMovingBackward depend only on whether the vehicle faces
    /// right, so callers also test IsMoving or a nonzero direction.
    /// </summary>
    public bool IsMovingForward
    {
        get
        {
            return (direction == VehicleOrientation.Right) ^ currentMovingDirection > 0f;
        }
    }
    public bool IsMovingBackward
    {
        get
        {
            return (direction == VehicleOrientation.Right) ^ currentMovingDirection < 0f;
        }
    }

    public bool IsForced
    {
        get
        {
            return rigidbody2D.velocity.x != 0f;
        }
    }
    public bool IsForcedForward
    {
        get
        {
            return (direction == VehicleOrientation.Right) ^ rigidbody2D.velocity.x < 0f;
        }
    }
    public bool IsForcedBackward
    {
        get
        {
            return (direction == VehicleOrientation.Right) ^ rigidbody2D.velocity.x > 0f;
        }
    }

    public float Forward
    {
        get
        {
            return direction == VehicleOrientation.Right ? -1 : 1;
        }
    }
    public float Backward
    {
        get
        {
            return direction == VehicleOrientation.Right ? 1 : -1;
        }
    }

    public Vector3 ForwardPoint
    {
        get
        {
            return body ? body.forwardPoint.position : Vector3.zero;
        }
    }

    /// <summary>
    /// The label is the name followed by the level and the localized level suffix. Local players
    /// use the account name from Core.user, remote players their Photon nickname, and vehicles with
    /// no player a bot or dummy name.
    /// </summary>
    public string GetPlayerName()
    {
        if (player != null)
        {
            return (player.IsLocal ? Core.user["name"].ToString() : player.NickName) + " " + level + " " + Localization.Get("lvl", Localization.CaseVariant.Normal);
        }
		else if (MatchController.matchWithBot)
        {
            if (MatchController.simulateEnemy)
            {
                return "Случайное имя" + " " + level + " " + Localization.Get("lvl", Localization.CaseVariant.Normal);
            }
            return "Bot" + " " + level + " " + Localization.Get("lvl", Localization.CaseVariant.Normal);
        }
		else
        {
            return Localization.Get("dummy", Localization.CaseVariant.Normal) + " " + level + " " + Localization.Get("lvl", Localization.CaseVariant.Normal);
        }
    }

    /// <summary>
    /// Tears down the previous build before loading. Wheel sync views are dropped from the
    /// PhotonView first, while the wheel objects still exist. Then the joints, the wheels list and
    /// all children are removed, and the body loads asynchronously into ConstructBody.
    /// </summary>
    protected override void Construct()
    {
        // Reset photon observed components
        foreach (WheelJoint2D wheel in wheels)
        {
            if (wheel)
            {
                photonView.ObservedComponents.Remove(wheel.GetComponent<PhotonRigidbody2DView>());
                photonView.ObservedComponents.Remove(wheel.GetComponent<PhotonTransformView>());
            }
        }

        // NEED TO USE FOR CUSTOM INSTANTIATE!
        transform.RemoveComponents<WheelJoint2D>();
        wheels.Clear();

        transform.RemoveChildren();

        // Load from asset bundle
        BundlesManager.Load<BodyBase>(data["b"].ToString(), ConstructBody);
    }

    protected override void ConstructBody(BodyBase bodyObject)
    {
		// The load callback can fire after this object is destroyed; Unity's overloaded bool is
		// then false, so nothing is built.
		if (!this)
		{
			return;
		}
        if (bodyObject)
        {
            body = CWUtils.Instantiate(bodyObject, transform, true, true, false);
            body.Construct(this);
        } else
        {
            // With no body loaded, construction still finishes so that match setup and callbacks
            // run.
            OnConstructed();        
        }
    }

    protected override void OnConstructed()
    {
        constructed = true;

        if (playerNameText)
        {
            CalcLevel();
            playerNameText.text = GetPlayerName();
        }

        SetDirection(direction, true);
        SetKinematic();
        // Gives every wheel a zero-speed motor and, for a local online player, sends the stop to
        // others.
        MoveInDirection(0f);

        if (player != null && player.IsLocal && mechSuspensions.Count > 0)
        {
            MatchController.MakeSliderForVehicle(this, ControllerIcon.Suspension);
        }

        MatchController.OnVehicleConstructed(this);

        base.OnConstructed();

        foreach (Additional part in GetComponentsInChildren<Additional>())
            if (part.constructed) MatchController.MakeHealthBar(part);
    }

    /// <summary>
    /// Nothing changes when the body is missing or destroyed, so the last motorSpeed and reverse
    /// multiplier stay in use.
    /// </summary>
    public override void CollectAttributes()
    {
        if (body && body.isAlive)
        {
            body.CollectAttributes();

            // calculate actual move speed for moveInDirecton RPC 
            motorSpeed = body.currentAttributes[VehicleAttribute.MoveSpeed];
            reverseSpeedMultiplier = body.currentAttributes[VehicleAttribute.ReverseSpeedMultiplier];
        }
    }

    [ContextMenu("SetKinematic")]
    protected override void SetKinematic()
    {
        if (body)
            body.SetKinematic(false);
        GetComponent<Rigidbody2D>().isKinematic = false;
    }

    public override void SetSliderValue(float value)
    {
        if (mechSuspensions.Count > 0)
        {
            foreach (MechSuspension mech in mechSuspensions)
            {
                if (mech && mech.isAlive)
                {
                    mech.SetSliderValue(value);
                }
            }
        }
    }

    #region Driving
    /// <summary>
    /// Ownership of child PhotonViews moves only in online matches without bots. TagObject lets
    /// code holding the Photon player find this vehicle, so owner must not be null.
    /// </summary>
    public void SetOwner(PhotonPlayer owner)
    {
        player = owner;

        // transfer PhotonViews
        if (!MatchController.offlineMode && !MatchController.matchWithBot)
        {
            foreach (PhotonView pView in GetComponentsInChildren<PhotonView>())
            {
                pView.TransferOwnership(owner);
            }
        }

        owner.TagObject = this;
    }

    /// <summary>
    /// Example: motorSpeed 100 with exhaust acceleration 0.2 gives 120. Direction -1 on a
    /// right-facing vehicle is forward, giving -120, and a maxSpeedLimit of 100 clamps that to
    /// -100. Moving backward with direction 1 and a reverse multiplier of 0.5 gives 60 before the
    /// clamp. A negative maxSpeedLimit turns the clamp off.
    /// </summary>
    private float GetMotorSpeed()
    {
        float mSpeed = motorSpeed;
        if (exhaust)
        {
            mSpeed = motorSpeed + (motorSpeed * exhaust.acceleration);
        }
        mSpeed *= currentMovingDirection * (IsMovingForward ? 1f : reverseSpeedMultiplier);

        if (maxSpeedLimit >= 0f)
        {
            mSpeed = Mathf.Clamp(mSpeed, -maxSpeedLimit, maxSpeedLimit);
        }
        return mSpeed;
    }

    [PunRPC]
    public void MoveInDirection(float dir) // dir always = 1 or -1
    {
        // Assigned first so that IsMovingBackward tests the requested direction; the value,
        // possibly zeroed, is stored again below.
        currentMovingDirection = dir;

        if (IsMovingBackward && !MatchController.CanMoveBackward)
        {
            dir = 0f;
        }

        currentMovingDirection = dir;

        JointMotor2D jointMotor = new JointMotor2D();
        jointMotor.motorSpeed = GetMotorSpeed();
        jointMotor.maxMotorTorque = maxMotorTorque;

        // move
        foreach (WheelJoint2D wheel in wheels)
        {
            wheel.motor = jointMotor;
            wheel.useMotor = true;
        }

        if (dir != 0f && OnMove != null)
        {
            OnMove(dir);
        }
        else if (dir == 0f && OnStop != null)
        {
            OnStop();
        }

        // Timed damage runs only while moving and starts only if the match is in progress;
        // ApplyPeriodicDamage deals damage only when the vehicle is moving backward.
        if (currentMovingDirection == 0f)
        {
            CancelInvoke("ApplyPeriodicDamage");
        }
        else if (!IsInvoking("ApplyPeriodicDamage") && MatchController.self.state == MatchState.InProgress)
        {
            InvokeRepeating("ApplyPeriodicDamage", GameSettings.TimeDamageInterval, GameSettings.TimeDamageInterval);
        }

        // Only the local owner broadcasts; receivers run this RPC with a non-local player and do
        // not send it again.
        if (player != null && player.IsLocal && !MatchController.offlineMode)
        {
            photonView.RPC("MoveInDirection", PhotonTargets.Others, currentMovingDirection);
        }
    }

    /// <summary>
    /// A key release stops the vehicle only if the first wheel motor still turns that key's way.
    /// With a positive motorSpeed: press left (1), then right (-1), and releasing left sees a
    /// negative speed, so the vehicle keeps moving right. Needs at least one wheel.
    /// </summary>
    public void StopMoving(float dir)
    {
        if ((dir < 0f && wheels[0].motor.motorSpeed < 0f) || (dir > 0f && wheels[0].motor.motorSpeed > 0f))
        {
            MoveInDirection(0f);
        }
    }

    void ApplyPeriodicDamage()
    {
        if (isAlive && currentMovingDirection != 0f && !IsMovingForward && MatchController.ApplyDamageOverTime && GameSettings.PeriodicDamage != 0f)
        {
            ApplyDamage(GameSettings.PeriodicDamage, null, true);
        }
    }

    [PunRPC]
    public override void ApplyDamageRPC(float damage, string slotKey, bool isPeriodic = false, DamageType dType = DamageType.Physical)
    {
        base.ApplyDamageRPC(damage, slotKey, isPeriodic, dType);

        if (!isPeriodic)
        {
            MatchController.SetLastDamageTime();
        }
    }

    void Update()
    {
        // Input and limits are handled only on the local player's vehicle; remote copies follow
        // MoveInDirection RPCs.
        if (player != null && player.IsLocal)
        {
            // Движение
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                MoveInDirection(1f);
            } else
            if (Input.GetKeyUp(KeyCode.LeftArrow))
            {
                StopMoving(1f);
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                MoveInDirection(-1f);
            } else
            if (Input.GetKeyUp(KeyCode.RightArrow))
            {
                StopMoving(-1f);
            }
            
            // Check for match type and timer	
            if (IsMoving && IsMovingBackward && !MatchController.CanMoveBackward)
            {
                actualMovingDirection = currentMovingDirection;
                stoppedCouseOfLimitation = true;
                MoveInDirection(0f);
            }

            if (stoppedCouseOfLimitation && MatchController.CanMoveBackward)
            {
                stoppedCouseOfLimitation = false;
                MoveInDirection(actualMovingDirection);
            }

            // Backward pushes from outside forces are cancelled by zeroing horizontal velocity
            // while keeping vertical velocity.
            if (IsForced && IsForcedBackward && !MatchController.CanMoveBackward)
            {
                rigidbody2D.velocity = new Vector2(0f, rigidbody2D.velocity.y);
            }

            // Keeps tilt within 55 degrees either way: a z of 70 snaps to 55, and 290 snaps to
            // 305.
            if (transform.rotation.eulerAngles.z > 55f)
            {
                if (transform.rotation.eulerAngles.z < 305f)
                {
                    Vector3 rot = transform.rotation.eulerAngles;
                    if (transform.rotation.eulerAngles.z > 180f)
                    {
                        rot.z = 305f;
                    } else
                    {
                        rot.z = 55f;
                    }
                    transform.rotation = Quaternion.Euler(rot);
                }
            }
        }
    }

    void ResetPosition()
    {
        transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, 0f);
        transform.position = new Vector3(transform.position.x, transform.position.y + 3f);
    }
    #endregion

	public override void Death()
	{
		base.Death();

		if (destroysound)
			SoundManager.Play(destroysound, 0.7f, false);

	}
}
