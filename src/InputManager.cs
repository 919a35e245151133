using UnityEngine;

/// <summary>
/// The car's driving input. While AI is off it reads the keys bound in
/// GlobalVehicleInputManagement.GVIM every frame; while AI is on the AI scripts set the values.
/// </summary>
public class InputManager : MonoBehaviour
{
    public float throttle;
    public float steer;
    public bool brake;
    public bool boost;
    public bool drift;
    public bool ability;
    public bool AI;

    void Update()
    {
        if (AI)
        {
            return;
        }
        GlobalVehicleInputManagement keys = GlobalVehicleInputManagement.GVIM;
        throttle = (Input.GetKey(keys.forward) ? 1f : 0f) - (Input.GetKey(keys.backward) ? 1f : 0f);
        steer = (Input.GetKey(keys.steerRight) ? 1f : 0f) - (Input.GetKey(keys.steerLeft) ? 1f : 0f);
        brake = Input.GetKey(keys.brake);
        boost = Input.GetKey(keys.boost);
        drift = Input.GetKey(keys.drift);
        ability = Input.GetKey(keys.ability);
    }
}
