/*
 * Geometric helpers for following a path made of straight waypoint segments. The two segment
 * functions project the car position onto the line from one waypoint to the next, using the
 * parameter t = dot(car - from, to - from) / |to - from|². In that measure t = 0 is the start
 * point and t = 1 is the end point. SteerDirection only reports on which side of the car a target
 * lies.
 */
using UnityEngine;

public static class AIVehicleMath
{
    /// <summary>
    /// Returns true once t exceeds 1, that is, once the car's projection lies beyond goingToPos.
    /// For example, with from (0,0,0), to (10,0,0) and car (12,3,0), t = 120/100 = 1.2, so the
    /// waypoint counts as passed.
    /// </summary>
    public static bool HasPassedWaypoint(Vector3 carPos, Vector3 goingFromPos, Vector3 goingToPos)
    {
        bool hasPassed = false;

        float carToWaypointX = carPos.x - goingFromPos.x;
        float carToWaypointY = carPos.y - goingFromPos.y;
        float carToWaypointZ = carPos.z - goingFromPos.z;
        float waypointtoWaypointX = goingToPos.x - goingFromPos.x;
        float waypointtoWaypointY = goingToPos.y - goingFromPos.y;
        float waypointtoWaypointZ = goingToPos.z - goingFromPos.z;

        if (((carToWaypointX * waypointtoWaypointX) + (carToWaypointY * waypointtoWaypointY) + (carToWaypointZ * waypointtoWaypointZ)) /
            ((waypointtoWaypointX * waypointtoWaypointX) + (waypointtoWaypointY * waypointtoWaypointY) + (waypointtoWaypointZ * waypointtoWaypointZ)) > 1)
        {
            hasPassed = true;
        }
        return hasPassed;
    }

    /// <summary>
    /// Uses the sign of the dot product of the car's right vector with the vector from
    /// steerPosition to the target. The result is +1 when the target lies to the right and -1
    /// otherwise, including a target exactly ahead or behind.
    /// </summary>
    public static float SteerDirection(Transform carTrans, Vector3 steerPosition, Vector3 waypointPos)
    {

        Vector3 carTransDir = carTrans.right;
        Vector3 waypointDir = waypointPos - steerPosition;

        float crossProd = Vector3.Dot(carTransDir, waypointDir);
        float steerDir = 0;
        if (crossProd > 0)
        {
            steerDir = 1;
        } else
        {
            steerDir = -1;
        }
        return steerDir;
    }

    /// <summary>
    /// Returns the distance from the car to its projection on the line through both waypoints.
    /// Since t is not clamped, this is the distance to the infinite line and is never negative. For
    /// example, a car at (5,3,0) on the segment (0,0,0)→(10,0,0) gives t = 0.5, a projected point
    /// of (5,0,0) and an error of 3.
    /// </summary>
    public static float GetCrossTrackError(Vector3 carPos, Vector3 goingFromPos, Vector3 goingToPos)
    {

        float carToWaypointX = carPos.x - goingFromPos.x;
        float carToWaypointY = carPos.y - goingFromPos.y;
        float carToWaypointZ = carPos.z - goingFromPos.z;

        float waypointtoWaypointX = goingToPos.x - goingFromPos.x;
        float waypointtoWaypointY = goingToPos.y - goingFromPos.y;
        float waypointtoWaypointZ = goingToPos.z - goingFromPos.z;

        float wayPointNorm = ((carToWaypointX * waypointtoWaypointX) + (carToWaypointY * waypointtoWaypointY) + (carToWaypointZ * waypointtoWaypointZ)) /
                              ((waypointtoWaypointX * waypointtoWaypointX) + (waypointtoWaypointY * waypointtoWaypointY) + (waypointtoWaypointZ * waypointtoWaypointZ));

        return (goingFromPos + wayPointNorm * (goingToPos - goingFromPos) - carPos).magnitude;

    }


}
