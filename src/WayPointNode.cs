/*
 * Pairs a waypoint transform with its progress value along the route.
 */
using UnityEngine;

[System.Serializable]
public class WayPointNode
{
    public Transform node;
    public float progressPoint = 0.0f;
}
