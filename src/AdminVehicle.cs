/*
 * Builds and drives a wheeled vehicle. Construct tears down the previous joints and children,
 * instantiates the bodyObject prefab and constructs it with this vehicle, then adds a suspension
 * slider if any suspensions were collected. OnConstructed caches each wheel's WheelBase. Update
 * turns the arrow keys into MoveInDirection and StopMoving calls, which set or release a shared
 * motor on every WheelJoint2D and raise OnMove or OnStop. It also lifts the vehicle and clears its
 * roll when it is tipped over and nearly still. Serialize writes the body name and slot hierarchy
 * as JSON.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdminVehicle : VehicleBase
{
    public float motorSpeed;
    public float maxMotorTorque;
    public float reverseSpeedMultiplier;

    [HideInInspector]
    public BodyBase bodyObject;
    [HideInInspector]
    public List<WheelJoint2D> wheels = new List<WheelJoint2D>();
    [HideInInspector]
    public SlotsHeirarchy heirarchy = new SlotsHeirarchy();

    public System.Action<float> OnMove;
    public System.Action OnStop;

    public List<MechSuspension> mechSuspensions = new List<MechSuspension>();
    private List<WheelBase> wheelBases = new List<WheelBase>();

    void Start()
    {
        Construct(null, false);
    }

    [ContextMenu("Serialize")]
    public string Serialize()
    {
        var json = new LitJson.JsonData();
        json["b"] = bodyObject.transform.name;
        json["h"] = heirarchy.ToJson();
        Debug.Log(json.ToJson(false));
        return json.ToJson(false);
    }

    /// <summary>
    /// Deactivates the object and makes the rigidbody kinematic while the old joints and children
    /// are removed, so physics does not act on a half-built vehicle. If no bodyObject is set, it
    /// returns with the object left inactive and empty.
    /// </summary>
    protected override void Construct()
    {
        mechSuspensions.Clear();
        GetComponent<Rigidbody2D>().isKinematic = true;
        gameObject.SetActive(false);
        var pos = transform.position;

        transform.position = pos;
        transform.RemoveComponents<WheelJoint2D>();
        wheels.Clear();

        transform.RemoveChildren();
        if (!bodyObject)
            return;

        body = CWUtils.Instantiate(bodyObject, transform, true, false, false);
        body.Construct(this, null);

        SetDirection(direction, true);
        gameObject.SetActive(true);

        if (Application.isPlaying)
        {
            SetKinematic();
        }

        // The slider is created only when the built body has at least one suspension, so vehicles
        // without suspension get no slider.
        if (mechSuspensions.Count > 0)
        { 
            AdminController.MakeSliderForVehicle(this, ControllerIcon.Suspension);
        }

        OnConstructed();
    }

    /// <summary>
    /// Caches each joint's WheelBase so per-frame code avoids GetComponent; an entry is null where
    /// the joint's object has none, which RaycastWheels checks for.
    /// </summary>
    protected override void OnConstructed()
    {
        foreach (var wheel in wheels)
        {           
            wheelBases.Add(wheel.GetComponent<WheelBase>());
        }
        base.OnConstructed();
        AdminController.OnConstructed();
    }

    /// <summary>
    /// Sends one slider value to every suspension that still exists and is alive; destroyed or dead
    /// ones are skipped.
    /// </summary>
    public override void SetSliderValue(float value)
    {
        if (mechSuspensions.Count > 0)
        {
            foreach(var ms in mechSuspensions)
            {
                if (ms && ms.isAlive)
                {
                    ms.SetSliderValue(value);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the body's attributes first, then copies move speed and the reverse multiplier;
    /// maxMotorTorque keeps its inspector value. Without a body, both fields keep their current
    /// values.
    /// </summary>
    public override void CollectAttributes()
    {
        if (body)
        {
            body.CollectAttributes();
            motorSpeed = body.currentAttributes[VehicleAttribute.MoveSpeed];
            reverseSpeedMultiplier = body.currentAttributes[VehicleAttribute.ReverseSpeedMultiplier];
        }
    }

    /// <summary>
    /// The left arrow drives with direction 1 and the right arrow with -1. Releasing a key passes
    /// the same sign, so StopMoving cuts the motor only if it is still turning that way.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            MoveInDirection(1);
        }
        else if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            StopMoving(1);
        }

        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            MoveInDirection(-1);
        }
        else if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            StopMoving(-1);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
        }

        RaycastWheels();

        // A z angle between 100 and 300 degrees means the vehicle has rolled well past upright in
        // either direction; together with a speed under 1, it counts as stuck and is reset.
        if (transform.rotation.eulerAngles.z > 100)
        {
            if (transform.rotation.eulerAngles.z < 300)
            {
                if (GetComponent<Rigidbody2D>().velocity.magnitude < 1f)
                {
                    ResetPosition();
                }
            }
        }
    }


    void RaycastWheels()
    {
        if (wheelBases.Count != 2)
            return;

        if (!wheelBases[0] || !wheelBases[1])
            return;

        var hitf = Physics2D.Raycast(wheelBases[0].transform.position, Vector3.down, 3, 1 << LayerMask.NameToLayer("Environment"));
        var hitb = Physics2D.Raycast(wheelBases[1].transform.position, Vector3.down, 3, 1 << LayerMask.NameToLayer("Environment"));

        if (hitf.collider && hitb.collider)
        {
        }
    }

    /// <summary>
    /// The motor speed is motorSpeed times dir: with motorSpeed 200, dir 1 gives 200 and dir -1
    /// gives -200. A dir of 0 leaves the motor enabled at zero speed and raises OnStop instead of
    /// OnMove.
    /// </summary>
    public void MoveInDirection(float dir)
    {
        JointMotor2D motor= new JointMotor2D();
        motor.motorSpeed = motorSpeed * dir;
        motor.maxMotorTorque = maxMotorTorque;
        foreach (var w in wheels)
        {
            w.motor = motor;
            w.useMotor = true;
            w.motor = motor;
        }

        if (dir != 0)
        {
            if (OnMove != null)
                OnMove(dir);
        }
        else
        {
            if (OnStop != null)
                OnStop();
        }
    }

    /// <summary>
    /// Compares the sign of dir with the first wheel's motor speed, so releasing one arrow after
    /// the other was pressed does not stop the newer movement. Example: hold left (speed +s), press
    /// right (speed -s), release left: dir is 1 but the speed is negative, so nothing changes.
    /// Needs at least one wheel.
    /// </summary>
    public void StopMoving(float dir)
    {
        if ((dir < 0 && wheels[0].motor.motorSpeed < 0) || (dir > 0 && wheels[0].motor.motorSpeed > 0))
        {
            foreach (var w in wheels)
            {
                w.useMotor = false;
            }

            if (OnStop != null)
                OnStop();
        }
    }

    /// <summary>
    /// Moves the vehicle three units up and clears its roll; its velocity is left as it was.
    /// </summary>
    void ResetPosition()
    {
        transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, 0);
        transform.position = new Vector3(transform.position.x, transform.position.y + 3);
    }
}
