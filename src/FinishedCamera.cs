/*
 * Cycles a camera attached to a car through randomly chosen views, each held for shiftTime
 * seconds. Update starts CameraViewPointer whenever cameraLock is down; the coroutine raises the
 * lock, picks one of three modes, waits, and lowers the lock at the end of a frame. Modes 0 and 1
 * put the camera back on the car with its saved local pose and set turnDirection, which Update
 * eases toward each frame. Mode 2 moves the camera onto the spectator spot nearest the car, and
 * Update then keeps it looking at the car.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinishedCamera : MonoBehaviour
{
    /// <summary>
    /// Seconds each view is held before a new one is picked.
    /// </summary>
    public int shiftTime = 3;

    public GameObject carParent;

    /// <summary>
    /// Bounds in degrees for random Euler angles: the X pair bounds pitch, the Y pair bounds yaw,
    /// and the break pair bounds the yaw size for the reversed view.
    /// </summary>
    public float absoluteFloorY = -161f;
    public float absoluteCeilingY = 161;
    public float absoluteFloorX = -40f;
    public float absoluteCeilingX = 21;
    public float breakFloorY = 40;
    public float breakCeilingY = 340;

    private Quaternion originalDirection;
    private Vector3 originalPosition;
    private Quaternion turnDirection = Quaternion.identity;

    private bool cameraLock = false;

    private Transform spectatorSpotsHolder;
    private List<Transform> spectatorSpots = new List<Transform>();
    private bool spectating = false;

    void Start()
    {
        // The parent at Start replaces any Inspector value, and the saved local pose is relative
        // to that parent; modes 0 and 1 restore it.
        carParent = transform.parent.gameObject;
        originalDirection = transform.localRotation;
        originalPosition = transform.localPosition;

        List<GameObject> allObjs = GameObjectComponents.FindAllObjectsInScene();

        // When no object has this name, ?. yields null, the spot list stays empty and spectating
        // falls back to the current parent.
        spectatorSpotsHolder = allObjs.Find(delegate (GameObject a) { return a.name == "SpectateSpotHolder"; })?.transform;
        if (spectatorSpotsHolder)
        {
            foreach (Transform child in spectatorSpotsHolder)
            {
                spectatorSpots.Add(child);
            }
        }
    }

    void Update()
    {
        if (!cameraLock)
        {
            // The int overload excludes the upper bound, so choice is 0, 1 or 2, one for each of
            // the coroutine's modes.
            int choice = Random.Range(0, 3);
            StartCoroutine(CameraViewPointer(choice));
        }
        if(spectating == true)
        {
            transform.LookAt(carParent.transform);
        } else
        {
            // With deltaTime as the Slerp fraction, each frame covers part of the remaining angle,
            // about 1.7% at 60 frames per second, so the turn slows as it nears turnDirection.
            transform.localRotation = Quaternion.Slerp(transform.localRotation, turnDirection, Time.deltaTime);
        }
    }

    IEnumerator CameraViewPointer(int mode)
    {
        cameraLock = true;
        switch(mode)
        {
            case 0:
                spectating = false; 
                transform.SetParent(carParent.transform);
                int side = Random.Range(0, 3);
                transform.GetComponent<CameraFollow>().enabled = true;
                transform.localRotation = originalDirection;
                transform.localPosition = originalPosition;
                FollowCarLerp(side);
                yield return new WaitForSeconds(shiftTime);
                break;
            case 1:
                spectating = false;  
                transform.SetParent(carParent.transform);
                transform.GetComponent<CameraFollow>().enabled = false;
                transform.localRotation = originalDirection;
                transform.localPosition = originalPosition;
                int relativeForward = Random.Range(0, 3);
                FollowCarNoLerp(relativeForward);
                yield return new WaitForSeconds(shiftTime);
                break;
            case 2:
                spectating = true; 
                Spectate(DetermineSpectateSpot());
                yield return new WaitForSeconds(shiftTime);
                break;
        }
        // The lock is lowered only at frame end, so the next view is chosen in a later Update.
        yield return new WaitForEndOfFrame();
        cameraLock = false;
    }

    void FollowCarLerp(int side)
    {
        switch(side)
        {
            case 0:
                turnDirection = Quaternion.Euler(0, 50, 0);
                break;
            case 1:
                turnDirection = Quaternion.Euler(0, -50, 0);
                break;
            case 2:
                turnDirection = Quaternion.identity;
                break;
        }
    }
    void FollowCarNoLerp(int relativeForward)
    {
        switch(relativeForward)
        {
            case 0:
                turnDirection = Quaternion.Euler(Random.Range(absoluteFloorX, absoluteCeilingX), Random.Range(absoluteFloorY, absoluteCeilingY), 0);
                break;
            case 1:
                // Zeroing local z puts the camera level with the car's origin along its forward
                // axis before the random turn.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
                turnDirection = Quaternion.Euler(Random.Range(absoluteFloorX, absoluteCeilingX), Random.Range(absoluteFloorY, absoluteCeilingY), 0);
                break;
            case 2:
                // Mirroring z moves the camera to the opposite end of the car, so -6 becomes 6,
                // and the yaw is drawn from 40 to 340 or from -340 to -40 degrees.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -transform.localPosition.z);
                float rotationPoint = 0;
                if(Random.Range(0, 2) == 0)
                {
                    rotationPoint = Random.Range(breakFloorY, breakCeilingY);
                } else
                {
                    rotationPoint = Random.Range(-breakFloorY, -breakCeilingY);
                }
                turnDirection = Quaternion.Euler(Random.Range(absoluteFloorX, absoluteCeilingX), rotationPoint, 0);
                break;
        }
    }
    void Spectate(Transform spot)
    {
        // Rotation is not set here; while spectating, Update's LookAt turns the camera toward the
        // car.
        transform.SetParent(spot);
        transform.localPosition = Vector3.zero;
    }
    Transform DetermineSpectateSpot()
    {
        // This is to determine which spot goes to spot where both vehicles (if in spectate mode) end up here
        float distance = Mathf.Infinity;
        // With no spot the camera stays under its current parent.
        Transform bestTarget = transform.parent;

        // The strict comparison keeps the first spot when two are equally near.
        foreach (Transform spot in spectatorSpots)
        {
            float currentDistance = Vector3.Distance(spot.position, carParent.transform.position);

            if (currentDistance < distance)
            {
                distance = currentDistance;
                bestTarget = spot;
            }
        }
        return bestTarget;
    }
}
