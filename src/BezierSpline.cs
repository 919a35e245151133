using UnityEngine;

/// <summary>
/// Cubic Bezier curves through control points given in local space: points 0-3 make the first
/// curve, 3-6 the second and so on.
/// </summary>
public class BezierSpline : MonoBehaviour
{
    public Vector3[] points;

    /// <summary>
    /// World point at t from 0 (start) to 1 (end).
    /// </summary>
    public Vector3 GetPoint(float t)
    {
        int curves = (points.Length - 1) / 3;
        int i;
        if (t >= 1f)
        {
            t = 1f;
            i = curves - 1;
        }
        else
        {
            t = Mathf.Clamp01(t) * curves;
            i = (int)t;
            t -= i;
        }
        Vector3 p0 = points[i * 3], p1 = points[i * 3 + 1], p2 = points[i * 3 + 2], p3 = points[i * 3 + 3];
        float u = 1f - t;
        return transform.TransformPoint(u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
    }

    /// <summary>
    /// The nearest of accuracy + 1 evenly spaced samples (t = i / accuracy); on a tie the first, so
    /// t is exactly 0 near the start of a closed track.
    /// </summary>
    public Vector3 FindNearestPointTo(Vector3 worldPos, out float t, float accuracy = 100f)
    {
        t = 0f;
        Vector3 nearest = GetPoint(0f);
        float nearestDistance = Mathf.Infinity;
        for (int i = 0; i <= accuracy; i++)
        {
            Vector3 point = GetPoint(i / accuracy);
            float distance = (point - worldPos).sqrMagnitude;
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = point;
                t = i / accuracy;
            }
        }
        return nearest;
    }
}
