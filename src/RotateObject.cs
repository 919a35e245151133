using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns a menu vehicle about its up axis. Unless lockCheckOverride is set, a vehicle GlobalVehicle
/// has not unlocked shows GlobalVehicle's lockedOption on its border.
/// </summary>
public class RotateObject : MonoBehaviour
{
    public RawImage border;
    public bool lockCheckOverride;
    public float speed = 30f;

    void Start()
    {
        GlobalVehicle globalHolder = GlobalVehicle.Instance;
        if (!lockCheckOverride && !globalHolder.unlockedVehicles.Exists(a => a.name == name.Replace("(Clone)", "")))
        {
            border.material = globalHolder.lockedOption;
        }
    }

    void Update()
    {
        transform.Rotate(0f, speed * Time.deltaTime, 0f);
    }
}
