using System;
using UnityEngine;

/// <summary>
/// The driving key bindings, kept across scene loads. Each is loaded from PlayerPrefs under its
/// action name, where ControlVehicleManagement saves it, with a default when none is saved.
/// </summary>
public class GlobalVehicleInputManagement : MonoBehaviour
{
    public static GlobalVehicleInputManagement GVIM;

    public KeyCode forward;
    public KeyCode backward;
    public KeyCode steerLeft;
    public KeyCode steerRight;
    public KeyCode brake;
    public KeyCode boost;
    public KeyCode drift;
    public KeyCode ability;

    void Awake()
    {
        if (GVIM == null)
        {
            GVIM = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        forward = LoadKey("forward", KeyCode.W);
        backward = LoadKey("backward", KeyCode.S);
        steerLeft = LoadKey("steerLeft", KeyCode.A);
        steerRight = LoadKey("steerRight", KeyCode.D);
        brake = LoadKey("brake", KeyCode.Space);
        boost = LoadKey("boost", KeyCode.LeftShift);
        drift = LoadKey("drift", KeyCode.LeftControl);
        ability = LoadKey("ability", KeyCode.E);
    }

    KeyCode LoadKey(string keyName, KeyCode defaultKey)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString(keyName, defaultKey.ToString()));
    }
}
