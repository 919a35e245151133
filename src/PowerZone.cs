using UnityEngine;

/// <summary>
/// Slows the car found by tag "AI" on Start while anything is inside the trigger, whatever collider
/// entered.
/// </summary>
public class PowerZone : MonoBehaviour
{
    public GameObject AICar;
    [Range(0, 1)]
    public float brakingPercent;
    [Range(0, 1)]
    public float accelPercent;
    // Start is called before the first frame update
    void Start()
    {
        AICar = GameObject.FindGameObjectWithTag("AI");
    }

    private void OnTriggerEnter(Collider other) {
        AICar.GetComponent<InputManager>().brake = true;
        // Set, not multiplied, so another enter before an exit leaves the values as they are.
        AICar.GetComponent<CarController>().bAcceleration = brakingPercent;
        AICar.GetComponent<CarController>().acceleration = accelPercent;

    }

    private void OnTriggerExit(Collider other) {
        AICar.GetComponent<InputManager>().brake = false;

        // Exit resets both to 1 rather than restoring the values from before entry.
        AICar.GetComponent<CarController>().bAcceleration = 1f;
        AICar.GetComponent<CarController>().acceleration = 1f;

    }
}
