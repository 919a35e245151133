using UnityEngine;

/// <summary>
/// The track's path: its children are the waypoints and the BezierSpline beside it is the racing
/// line.
/// </summary>
public class Path : MonoBehaviour
{
    public BezierSpline spline;

    void Awake()
    {
        spline = GetComponent<BezierSpline>();
    }
}
