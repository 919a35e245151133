/*
 * Reads keyboard input each frame when ControlType is Keyboard. It forwards throttle, steering,
 * handbrake, gear shifts and boost to the VehicleControl on the same object through HandleMotor.
 * Flip and repair are handled directly.
 */
using UnityEngine;

[AddComponentMenu("SPB Vehicle Physics 2.0/Vehicle Movement/VehicleControlInput")]
[RequireComponent(typeof(VehicleControl))]
public class VehicleControlInput : MonoBehaviour
{
    private VehicleControl car;
    private VehicleDamageController damageController;

    [Header("Input Keys")]
    public KeyCode upKey = KeyCode.RightShift;
    public KeyCode downKey = KeyCode.LeftShift;
    public KeyCode FlipKey = KeyCode.Tab;
    public KeyCode RepairKey = KeyCode.Backspace;
    public KeyCode BoostKey = KeyCode.LeftControl;

    public Controls ControlType;
    [HideInInspector]
    public float steeringAngle;


    void Start()
    {
        // The damage controller is optional; without one, repair is skipped.
        if (GetComponent<VehicleDamageController>()) { damageController = GetComponent<VehicleDamageController>(); }
        car = GetComponent<VehicleControl>();
    }

    // Keys are read every frame, so a key-down press is seen exactly once.
    private void Update()
    {
        if (ControlType == Controls.Keyboard)
        {
            KeyBoardControls();
        }
    }

    private void KeyBoardControls()
    {
        // Public copy of the horizontal axis for other components to read.
        steeringAngle = Input.GetAxis("Horizontal");
        float accel = Input.GetAxis("Vertical");
        float steer = Input.GetAxis("Horizontal");
        bool handBrake = Input.GetButton("Jump");

        // Flip fires once per key press, while repair follows the held state.
        bool flip = Input.GetKeyDown(FlipKey);
        bool repair = Input.GetKey(RepairKey);
        if (flip) { car.FlipCar(); }
        // Repair runs every frame with the key state, so holding the key keeps pulling the dents
        // back.
        if (damageController != null) { damageController.Repair(repair); }

        bool upShift = Input.GetKeyDown(upKey);

        bool downShift = Input.GetKeyDown(downKey);

        bool boost = Input.GetKey(BoostKey);
        // While shifting, throttle is divided by the gear index plus one: in gear 2, an input of
        // 0.9 becomes 0.3.
        float _accel = car.Shifting ? accel / (car.m_currentGear + 1) : accel;

        car.HandleMotor(_accel, steer, handBrake, upShift, downShift, boost);
    }
}
