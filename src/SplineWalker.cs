using UnityEngine;

/// <summary>
/// Walks the spline once every duration seconds, wrapping at the end: the point the AI steers for.
/// </summary>
public class SplineWalker : MonoBehaviour
{
    public BezierSpline spline;
    public float duration;
    public float progress;

    void Update()
    {
        progress += Time.deltaTime / duration;
        if (progress > 1f)
        {
            progress -= 1f;
        }
        transform.position = spline.GetPoint(progress);
    }
}
