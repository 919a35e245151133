using UnityEngine;

/// <summary>
/// The armor points on a car's "Armor" child, kept between 0 and maxPoints.
/// </summary>
public class PointReservoir : MonoBehaviour
{
    public float points;
    public float maxPoints = 100f;

    void Start()
    {
        points = maxPoints;
    }

    public void takeDeduction(float amount)
    {
        points = Mathf.Max(points - amount, 0f);
    }

    public void takeAddition(float amount)
    {
        points = Mathf.Min(points + amount, maxPoints);
    }
}
