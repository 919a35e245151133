using System.Collections; // IE NUMMERATORS ARE WHACK (waitforseconds)
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turret that tracks the nearest tagged car within range, turns toward it and fires alternating
/// left/right shots while the car is off the path.
/// </summary>
public class Turret : MonoBehaviour
{
    public float range = 15f;
    private Transform target;
    public Transform partToRotate;
    public Transform partToRotateX;
    public float turnSpeed = 10f;
    public Path path;
    public float pathThreshold;

    private bool returnPlayed = true;

    public float maxXTurn = 5f;
    public float minXTurn = -5f;

    public Transform Barrels;
    public Transform barrelL;
    public Transform barrelR;

    private bool posReset = true;
    public GameObject projectile;

    private Quaternion resetRotation = Quaternion.identity;
    private Quaternion resetRotationX = Quaternion.identity;

    public Transform returnCourse;
    private int playedTimes = 0;

    void Start()
    {
        resetRotation = partToRotate.localRotation;
        resetRotationX = partToRotateX.localRotation;
        // Targeting runs twice a second rather than every frame, so a new car can take up to 0.5 s
        // to be picked up.
        InvokeRepeating("UpdateTarget", 0f, 0.5f); // find target every 0.5 seconds
    }

    void UpdateTarget() // determines which opponent is the closest
    {

        // Only objects tagged "Player" or "AI" are candidates; with none present the target stays
        // null and the turret returns to rest.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("AI");
        List<GameObject> allOpponents = new List<GameObject>();
        allOpponents.AddRange(players);
        allOpponents.AddRange(enemies);


        float shortestDistance = Mathf.Infinity; // default shortest distance open to alterations
        GameObject nearestOpponent = null;

        foreach (GameObject opp in allOpponents) // for every opponent, calculate the distance
        {
            float distanceToOpponent = Vector3.Distance(transform.position, opp.transform.position);


            // Strict less-than keeps the first opponent found on an exact tie.
            if (distanceToOpponent < shortestDistance) // if it is shorter than the last determined winner, update
            {
                shortestDistance = distanceToOpponent;
                nearestOpponent = opp;
            }
        }

        if (nearestOpponent != null && shortestDistance <= range) // if said opponent is within range, set it as the target
        {
            target = nearestOpponent.transform; // set target location to nearest opponent
        }
        else
        {
            target = null; // it has no target and shouldn't follow objects at a distance
        }
    }

    void Update()
    {
        if (!target) // reset turret position if no target.
        {

            returnPlayed = true;
            playedTimes = 0;

            if (!posReset) { ResetPosition(); }
            return;
        }

        // A car whose armor points are at or below zero is ignored and the turret swings back to
        // rest.
        if (target.root.GetComponentInChildren<ArmorManager>() && target.root.GetComponentInChildren<ArmorManager>().GetComponent<PointReservoir>().points <= 0)
        {
            // Cleared first so the reset below always runs for this frame.
            posReset = false;

            returnPlayed = true;
            playedTimes = 0;

            if (!posReset) { ResetPosition(); }
            return;
        }

        Quaternion lookRotation = Quaternion.LookRotation(target.position - transform.position);
        // Lerp factor scales with frame time; at turnSpeed 10 and 60 fps each frame closes about a
        // sixth of the remaining angle.
        Vector3 rot = Quaternion.Lerp(partToRotate.rotation, lookRotation, Time.deltaTime * turnSpeed).eulerAngles;
        Vector3 rotx = Quaternion.Lerp(partToRotateX.rotation, lookRotation, Time.deltaTime * turnSpeed).eulerAngles;

        // Yaw part keeps only y so the base never tilts.
        partToRotate.rotation = Quaternion.Euler(0, rot.y, 0);
        // Pitch is only applied while the blended x angle, taken as -180..180, lies between
        // minXTurn and maxXTurn.
        float pitch = rot.x > 180f ? rot.x - 360f : rot.x;
        if (pitch < maxXTurn && pitch > minXTurn) // when out of bounds, do not rotate x
        {
            partToRotateX.localRotation = Quaternion.Euler(rotx.x, 0, 0);
        }

        if (path)
        {
            float pathProgress; // spline parameter of the nearest point on the path
            // Nearest spline point is searched using 100 as its last argument; the parameter found
            // is reused on the next line.
            path.spline.FindNearestPointTo(target.position, out pathProgress, 100f);
            // Within pathThreshold of the path the car counts as on the track, so no shot is taken
            // and the announcer counters reset.
            if (path && Vector3.Distance(target.position, path.spline.GetPoint(pathProgress)) <= pathThreshold) // target is on the path, hold fire.
            {

                returnPlayed = true;
                playedTimes = 0;
                return;
            }
        }

        // Announcer lock is added only on the frame after the first shot at a player, when
        // playedTimes is exactly 1.
        if (target.root.tag == "Player" && returnPlayed == false && playedTimes == 1)
        {
            // Depends on the exact child chain CarFollow/Main Camera/Announcer/ReturnToCourse
            // under the player root.
            returnCourse = target.transform.root.Find("CarFollow").transform.Find("Main Camera").transform.Find("Announcer").transform.Find("ReturnToCourse");
            returnCourse.GetComponent<ReturnCourse>().addLock();
        }

        if (Physics.Raycast(Barrels.position, target.position - Barrels.position, out RaycastHit raycastHit, range))
        {
            returnPlayed = false;
            playedTimes++;


            MeshCollider[] partsOfTargetCollider = target.GetComponentsInChildren<MeshCollider>();
            // Target is swapped to a random MeshCollider child so projectiles seek different
            // parts; needs at least one MeshCollider or indexing fails.
            target = partsOfTargetCollider[Random.Range(0, partsOfTargetCollider.Length)].transform; // random hit on child thingy

            // fireLock keeps volleys from overlapping; a new one starts only after the previous
            // 0.2 s volley ends.
            if (!fireLock) { StartCoroutine(Fire()); }
        }
    }

    void OnDrawGizmosSelected() // range indicator
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, range);
    }

    private bool fireLock = false;

    /// <summary>
    /// One volley: left barrel, 0.1 s, right barrel, 0.1 s, each flash switched off after its wait.
    /// </summary>
    IEnumerator Fire() // coroutine
    {
        fireLock = true;

        Shoot(barrelL);

        yield return new WaitForSeconds(0.1f);

        barrelL.parent.Find("BarrelFlash").gameObject.SetActive(false);

        Shoot(barrelR);

        yield return new WaitForSeconds(0.1f);

        barrelR.parent.Find("BarrelFlash").gameObject.SetActive(false);

        fireLock = false;
    }

    void Shoot(Transform barrelPoint)
    {
        // Each barrel's parent must hold "Muzzle" and "BarrelFlash" children plus an Animation
        // component.
        Transform muzzle = barrelPoint.parent.Find("Muzzle").transform;
        GameObject gObject = Instantiate(projectile, muzzle.position, muzzle.rotation);
        Projectile projectileData = gObject.GetComponent<Projectile>();

        if (gObject != null)
        {
            projectileData.Seek(target);
        }

        barrelPoint.parent.Find("BarrelFlash").gameObject.SetActive(true);
        barrelPoint.parent.GetComponent<Animation>().Play();
        muzzle.GetComponent<AudioSource>().Play();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.GetComponentInChildren<ArmorManager>()) // if its a vehicle, and armor is equiped
        {
            PointReservoir vehicleArmor = collision.transform.Find("Armor").GetComponent<PointReservoir>();
            float vehicleEnergy = KineticEnergy(collision.transform.GetComponent<Rigidbody>());

            // The ramming car's energy is divided by 1000 before being taken from its armor; e.g.
            // mass 2000 at speed 5 gives 25000, so 25 points.
            vehicleArmor.takeDeduction(vehicleEnergy / 1000); // lose out on energy
        }
    }

    float KineticEnergy(Rigidbody rb)
    {
        return 0.5f * rb.mass * rb.velocity.sqrMagnitude;
    }

    void ResetPosition()
    {
        // posReset becomes true only once both components read exactly 0.
        if (partToRotate.localRotation.y == 0 && partToRotateX.localRotation.x == 0) { posReset = true; }

        Vector3 rot = Quaternion.Lerp(partToRotate.localRotation, resetRotation, Time.deltaTime * turnSpeed).eulerAngles;
        Vector3 rotx = Quaternion.Lerp(partToRotateX.localRotation, resetRotationX, Time.deltaTime * turnSpeed).eulerAngles;

        partToRotate.localRotation = Quaternion.Euler(0, rot.y, 0); // y is applied here
        partToRotateX.localRotation = Quaternion.Euler(rotx.x, 0, 0); // x is applied here
    }
}
