/*
 * Steers an AI car around a closed loop of waypoints, which are the child transforms of path. The
 * current segment runs from previousWaypoint to currentWaypoint. It advances when the car enters
 * the current waypoint's trigger, or when Update finds that the steering point has projected past
 * the segment's end; both paths wrap to index 0. FixedUpdate signs the cross-track error by side,
 * passes it through the PID controller, clamps and smooths the output, and writes steering to
 * InputManager. It then picks full throttle, coasting or braking from the error, the speed and the
 * distance to the spline.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CarAIEngine : MonoBehaviour
{
    public InputManager im;
    CarController carControl;

    //CTE Sensor

    public float centerSteerDifference;
    private Vector3 steerPosition;
    public List<WheelCollider> steering = new List<WheelCollider>();

    //List of waypoints
    public List<Transform> allWaypoints = new List<Transform>();
    public Transform path;
    Path pathObject;
    public SplineWalker splineWalker;

    private int currentWaypointIndex;
    private Vector3 currentWaypoint;
    private Vector3 previousWaypoint;

    private float averageSteeringAngle;
    private bool driftLock;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        pathObject = path.GetComponent<Path>();

        // GetComponentsInChildren also returns path itself, which is why it is skipped below.
        Transform[] allChildWaypoints = path.GetComponentsInChildren<Transform>();

        //all waypoints
        for (int i = 0; i < allChildWaypoints.Length; i++)
        {
            if (allChildWaypoints[i] != path.transform)
            {
                allWaypoints.Add(allChildWaypoints[i]);
            }
        }

        // Index 0 wraps the previous waypoint to the last one, so the first segment runs from the
        // last waypoint to the first. With no waypoints this indexing throws.
        currentWaypoint = allWaypoints[currentWaypointIndex].position;
        previousWaypoint = GetPreviousWaypoint();

        PIDControllerScript = GetComponent<PIDController>();
        im = GetComponent<InputManager>();
        carControl = GetComponent<CarController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Waypoint")
        {
            // Only the waypoint the car is heading for advances the index. Any other waypoint
            // gives a different index, or -1 if it is not in the list, and is ignored.
            if (allWaypoints.FindIndex(a => a == other.transform) == currentWaypointIndex)
            {
                if (currentWaypointIndex == allWaypoints.Count - 1)
                {
                    currentWaypointIndex = 0;
                }
                else
                {
                    currentWaypointIndex = currentWaypointIndex + 1;
                }
                currentWaypoint = allWaypoints[currentWaypointIndex].position;
                previousWaypoint = GetPreviousWaypoint();
            }
        }
    }

    private void Update()
    {
        // The point centerSteerDifference units along the car's forward axis. FixedUpdate reads
        // it, so steering uses the value from the most recent Update.
        steerPosition = transform.position + transform.forward * centerSteerDifference;
        Debug.Log("steerPosition is "+ steerPosition + " and centerSteerDiff is " + centerSteerDifference);

        if (AIVehicleMath.HasPassedWaypoint(steerPosition, previousWaypoint, currentWaypoint))
        {
            currentWaypointIndex++;

            if (currentWaypointIndex == allWaypoints.Count)
            {
                currentWaypointIndex = 0;
            }
            currentWaypoint = allWaypoints[currentWaypointIndex].position;
            previousWaypoint = GetPreviousWaypoint();
        }

        Debug.Log("Current WP is " + currentWaypointIndex + " out of " + allWaypoints.Count);
    }

    private Vector3 GetPreviousWaypoint()
    {
        // Also writes the field, so the field is already current before the caller assigns the
        // returned value.
        previousWaypoint = Vector3.zero;

        if ((currentWaypointIndex - 1) < 0)
        {
            previousWaypoint = allWaypoints[allWaypoints.Count - 1].position;
        }
        else
        {
            previousWaypoint = allWaypoints[currentWaypointIndex - 1].position;
        }
        return previousWaypoint;
    }

    PIDController PIDControllerScript;


    float CTE;
    Rigidbody rb;

    private void FixedUpdate()
    {
        //Update With PID
        float maxSteerAngle = carControl.maxForwardTorque;

        CTE = AIVehicleMath.GetCrossTrackError(steerPosition, previousWaypoint, currentWaypoint);
        if (splineWalker)
        {
            // The distance alone carries no side, so it is multiplied by ±1 toward the spline
            // walker if one is set, otherwise toward the current waypoint.
            CTE *= AIVehicleMath.SteerDirection(transform, steerPosition, splineWalker.transform.position);
        } else
        {
            CTE *= AIVehicleMath.SteerDirection(transform, steerPosition, currentWaypoint);
        }


        float steering = PIDControllerScript.GetSteerFactorFromPIDController(CTE);
        steering = Mathf.Clamp(steering, -carControl.maxTurn, carControl.maxTurn);

        float smooth = 20f;
        // Each step moves the average 1/20 of the way to the new value. For example, an average of
        // 0 with a clamped steering of 10 becomes 0.5. Because every input is clamped to ±maxTurn,
        // the average stays in that range, and the division below yields a value between -1 and 1.
        averageSteeringAngle = averageSteeringAngle + ((steering - averageSteeringAngle) / smooth);
        Debug.Log("Average steering angle is " + averageSteeringAngle);


        float finalSteering = averageSteeringAngle / carControl.maxTurn;
        im.steer = finalSteering;

        Debug.Log("CTE is " + CTE);

        float nearestProgress;
        pathObject.spline.FindNearestPointTo(transform.position, out nearestProgress, 100f);

        Vector3 nearestPoint = pathObject.spline.GetPoint(nearestProgress);
        float distance = Vector3.Distance(transform.position, nearestPoint);

        // Brakes only when all three hold: |CTE| above 30, speed above 15 and more than 40 units
        // from the spline. If any one fails, the coasting check runs next.
        if (Mathf.Abs(CTE) > 30)
        {
            if (rb.velocity.magnitude > 15)
            {
                if (distance > 40)
                {
                    im.throttle = 0;
                    im.brake = true;
                    return;
                }
            }
        } 
        // For example, a CTE of 20 at speed 20 coasts with no throttle and no brake. A CTE of 20
        // at speed 10 falls through to full throttle.
        if (Mathf.Abs(CTE) > 15)
        {
            if (rb.velocity.magnitude > 15)
            {
                Debug.Log("Coasting...");
                im.throttle = 0;
                im.brake = false;
                return;
            }
          
        }

        im.throttle = 1;
        im.brake = false;
    }


    IEnumerator AttemptDrift()
    {
        driftLock = true;
        Debug.Log("Attempting drift");
        if (CTE > 15)
        {
            im.drift = true;
        }

        yield return new WaitUntil(() => CTE < 5);
        im.drift = false;

        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForEndOfFrame();
        }

        if (CTE > 15)
        {
            im.brake = true;
        }

        driftLock = false;
    }
}
