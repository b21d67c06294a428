/*
 * Acts as a scene-wide UI hub: Awake stores the instance in the static self, and vehicle parts
 * call the static Register methods to spawn weapon or mechanism controls in their grids, or to
 * bind and show the jump and accelerate buttons. Every static method dereferences self, so Awake
 * must have run first. Each one returns at once outside Play mode. Movement input from the UI goes
 * to the vehicle, which Awake looks up in the scene if none was assigned.
 */
using UnityEngine;

public class AdminController : MonoBehaviour
{
    public WeaponControl controlPrefab;
    public MechControl mechControlPrefab;
    public Transform weaponsGrid;
    public Transform mechsGrid;
    public JumpButton jumpButton;
    public AccelerateButton accelerateButton;
    public AdminVehicle vehicle;


    public static AdminController self;

    void Awake()
    {
        self = this;
        if (!vehicle)
            vehicle = FindObjectOfType<AdminVehicle>();
    }

    /// <summary>
    /// Uses the same prefab and grid as RegisterWeapon, but initializes the control with a whole
    /// vehicle and an icon; AdminVehicle calls it with the suspension icon.
    /// </summary>
    public static void MakeSliderForVehicle(VehicleBase vehicle, ControllerIcon icon)
    {
        if (!Application.isPlaying)
            return;

        var control = CWUtils.Instantiate(self.controlPrefab, self.weaponsGrid, false, true, false);
        control.Init(vehicle, icon);
    }

    public static void RegisterWeapon(Additional additional)
    {
        if (!Application.isPlaying)
            return;

        var control = CWUtils.Instantiate(self.controlPrefab, self.weaponsGrid, false, true, false);
        control.Init(additional);
    }

    public static void RegisterMech(MechanismBase mech)
    {
        if (!Application.isPlaying)
            return;

        var control = CWUtils.Instantiate(self.mechControlPrefab, self.mechsGrid, false, true, false);
        control.Init(mech);
    }

    public static void RegisterJumper(Jumper jumper)
    {
        if (!Application.isPlaying)
            return;

        // The button stays hidden until a jumper registers, and a later registration replaces the
        // earlier jumper.
        self.jumpButton.jumper = jumper;
        self.jumpButton.gameObject.SetActive(true);
    }

    public static void RegisterAccelerator(ExhaustBase exhaust)
    {
        if (!Application.isPlaying)
            return;

        self.accelerateButton.exhaust = exhaust;
        self.accelerateButton.gameObject.SetActive(true);
    }

    public static void OnConstructed()
    {
    }

    public void ProccesMoveInput(float direction)
    {
        vehicle.MoveInDirection(direction);
    }

    public void StopMoveInput(float direction)
    {
        vehicle.StopMoving(direction);
    }
}
