/*
 * Runs a charge-and-release laser weapon. While the inherited active flag is set, it records the
 * energy pool once, brightens the cannon lights and grows a preview beam. When active clears, it
 * fires for five seconds and then fizzles the beams out. The drop in the AbilityManager's
 * currentAmount since charging began picks the weapon: up to 75% of maximum gives the side lasers,
 * and more gives the main laser. Update moves through stages kept in routineEntered. It starts
 * FiringLazor once on release and applies damage every frame while that coroutine holds fireLock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MegaLazor : AbilityGenerator
{
    public GameObject cannonEnd;
    /// <summary>
    /// Counts the intensity added to the cannon lights. The light ramps use this count, not the
    /// lights' own values, to decide when to stop.
    /// </summary>
    float currentLightIntensity;
    List<Light> cannonLights;

    public GameObject linePointsContainer;
    public Transform exitPoint;
    public Transform endContainerPoint;
    public List<Transform> linePoints;
    GameObject homingTarget;

    public GameObject lazerBranch;
    /// <summary>
    /// Branches spawned during one firing. They are checked so that each target root gets at most
    /// one branch, and they are shrunk and destroyed during the fizzle.
    /// </summary>
    List<GameObject> lazerBranches;

    public LineRenderer MainLazor;

    public LineRenderer[] SideLazors;

    public float speed = .1f;
    public float smallLaserGrowSpeed = .001f;
    public float largeLaserGrowSpeed = .01f;
    public float maxLightIntensity = 5;
    public float speedLightIntensity = .1f;
    public float maxWidth = 5;
    public float minWidth = 2;
    public float maxRange = 40;
    public float maxWidthSmall = .6f;
    public float smallWidthSpeed = .001f;
    public float smallMaxRange = 70;
    /// <summary>
    /// Pool amount recorded on the first charging frame. Used is always measured from this value.
    /// </summary>
    float availableEnergy;

    /// <summary>
    /// Set on the first frame after release and cleared by FiringLazor after its five-second wait.
    /// While it is true, Update deals damage instead of fizzling.
    /// </summary>
    bool fireLock;

    /// <summary>
    /// Stage counter: 0 idle, 1 charging, 2 released, 3 firing or fizzling. It returns to 0 only
    /// after the lights have dimmed and the main beam is off.
    /// </summary>
    int routineEntered;
    private enum laserType {small, large };
    AnimationCurve preFireMainCurve;
    Keyframe[] preFireKeys;

    public GameObject MegaLazerSound;
    public GameObject SmallLazerSound;

    /// <summary>
    /// Last pool amount read while charging. It is written only in the charging branch, so after
    /// release it still holds the value from the moment of release.
    /// </summary>
    float current;
    /// <summary>
    /// Set during the firing window. It picks which beam the fizzle branch winds down.
    /// </summary>
    laserType typeFired;

    public float megaLazorDamage = 5000;
    public float smallLazorDamage = 20;
    /// <summary>
    /// Roots hit by side beams in the current firing. It is cleared only during the fizzle.
    /// </summary>
    private List<GameObject> directHits = new List<GameObject>();
    void Start()
    {
        cannonLights = new List<Light>();
        // Enumerating a Transform visits its direct children, so only lights on direct children of
        // cannonEnd are collected.
        foreach (Transform child in cannonEnd.GetComponentInChildren<Transform>())
        {
            if (child.GetComponent<Light>())
            {
                cannonLights.Add(child.GetComponent<Light>());
            }
        }
        linePoints = new List<Transform>();

        // Same direct-children walk: the list holds the immediate children of linePointsContainer.
        foreach (Transform child in linePointsContainer.GetComponentInChildren<Transform>())
        {
            linePoints.Add(child);
        }

        lazerBranches = new List<GameObject>();
        // Kept so the main beam's width curve can be restored after a fizzle has lowered it.
        preFireMainCurve = MainLazor.widthCurve;
        preFireKeys = preFireMainCurve.keys;
    }

    // Update is called once per frame
    void Update()
    {
        // Release side. The stages below run in order over the following frames.
        if (!active)
        {
            // First frame after charging ends: lock firing and advance to the stage that launches
            // the coroutine.
            if(routineEntered == 1)
            {
                fireLock = true;
                routineEntered++;
            }
            float maximum = GetComponentInParent<AbilityManager>().maximum;
            // Because current is frozen at release, Used equals the amount drained during the
            // charge. It takes the same value here as in the charging branch.
            float Used = availableEnergy - current;

            if (fireLock)
            {
                // Runs on exactly one frame. It starts the coroutine and returns, so damage begins
                // on the next frame.
                if(routineEntered == 2)
                {
                    StartCoroutine(FiringLazor(maximum,current,Used));
                    routineEntered++;
                    return;
                }



                // Same 75% threshold as the charge and FiringLazor, so the beam that deals damage
                // matches the one drawn. Example: with maximum 100, Used 75 fires the side lasers
                // and Used 76 fires the main laser.
                if (Used <= .75f * maximum)
                {
                    typeFired = laserType.small;


                    foreach (LineRenderer o in SideLazors)
                    {
                        Vector3 p = o.transform.TransformDirection(Vector3.forward);

                        // Runs every frame while fireLock holds, so each enemy struck by a side
                        // beam takes smallLazorDamage per frame for the whole five-second window.
                        // With zero distance this is an overlap test along the drawn beam.
                        var hits = Physics.CapsuleCastAll(o.transform.TransformPoint(o.GetPosition(0)), o.transform.TransformPoint(o.GetPosition(2)), o.startWidth, transform.root.transform.forward, 0,-1,QueryTriggerInteraction.Ignore);



                        if (hits.Length > 0)
                        {
                            foreach (RaycastHit hit in hits)
                            {
                                // The root is recorded before the owner check. Any root touched by
                                // a side beam is therefore skipped by the child-beam branch test
                                // below.
                                directHits.Add(hit.transform.root.gameObject);
                                if (hit.transform.root != transform.root)
                                {

                                    if (hit.transform.root.GetComponentInChildren<ArmorManager>())
                                    {
                                        // Damage is dealt only while the target still has armor
                                        // points left.
                                        if (hit.transform.root.GetComponentInChildren<ArmorManager>().GetCurrentPoints() > 0)
                                        {
                                            hit.transform.root.GetComponentInChildren<ArmorManager>().TakeDamage(smallLazorDamage);
                                        }
                                    }

                                }
                            }
                        }


                        // Each side laser's first child carries a second beam. Its own endpoints
                        // are cast separately.
                        LineRenderer second = o.transform.GetChild(0).GetComponent<LineRenderer>();
                        Vector3 sLaserDir = second.transform.TransformPoint(second.GetPosition(2)) - second.transform.TransformPoint(second.GetPosition(0));
                        float sLaserDistance = sLaserDir.magnitude;


                        // The capsule radius is the child beam's start width minus 2 units.
                        var secondHits = Physics.CapsuleCastAll(second.transform.TransformPoint(second.GetPosition(0)), second.transform.TransformPoint(second.GetPosition(2)), second.startWidth - 2f, transform.root.transform.forward, 0, -1, QueryTriggerInteraction.Ignore);
                        Debug.DrawLine(second.transform.TransformPoint(second.GetPosition(0)), second.transform.TransformPoint(second.GetPosition(2)), Color.red);
                        if (secondHits.Length > 0)
                        {
                            foreach (RaycastHit hit in secondHits)
                            {
                                    // directHits persists across the whole firing window, so each
                                    // root reaches the branch code at most once per firing.
                                    if (!directHits.Contains(hit.transform.root.gameObject))
                                    {
                                        directHits.Add(hit.transform.root.gameObject);
                                        if (hit.transform.root != transform.root)
                                        {

                                            if (hit.transform.root.GetComponentInChildren<ArmorManager>())
                                            {
                                                    Vector3 u = second.transform.TransformPoint(second.GetPosition(2)) - second.transform.TransformPoint(second.GetPosition(0));
                                                    Vector3 u2 = o.transform.TransformPoint(o.GetPosition(2)) - second.transform.TransformPoint(second.GetPosition(0));
                                                    Debug.DrawLine(second.transform.TransformPoint(second.GetPosition(2)), second.transform.TransformPoint(second.GetPosition(0)), Color.blue);
                                                    Vector3 w = hit.point - second.transform.TransformPoint(second.GetPosition(0));
                                                    Debug.DrawLine(hit.point, second.transform.TransformPoint(second.GetPosition(0)), Color.cyan);

                                                    // Projects the hit point onto the child beam's line.
                                                    // Example: with u = (0,0,10) and w = (3,0,4), the
                                                    // dot product is 40, and 40/10 = 4, so the point is
                                                    // the child beam's start plus (0,0,4).
                                                    Vector3 point = second.transform.TransformPoint(second.GetPosition(0)) + (Vector3.Dot(w, u) / u.magnitude) * (u / u.magnitude);


                                                    // If the projected point lies past the side beam's
                                                    // end along its local z, the branch starts from the
                                                    // side beam's end instead.
                                                    if (o.transform.InverseTransformPoint(point).z > o.GetPosition(2).z)
                                                    {
                                                        point = o.transform.TransformPoint(o.GetPosition(2));
                                                    }

                                                    Quaternion lookRotation = Quaternion.LookRotation(hit.transform.root.position - point);

                                                    // The branch is created first and then destroyed if
                                                    // another branch already targets the same root.
                                                    var lazerBranchTarget = Instantiate(lazerBranch, point, lookRotation);

                                                    lazerBranchTarget.GetComponent<ZaldezoLazerBranch>().target = hit.transform.root.gameObject;
                                                    if (lazerBranches.Count > 0)
                                                    {
                                                        bool alreadyBranched = false;
                                                        foreach (GameObject l in lazerBranches)
                                                        {
                                                            if (l.GetComponent<ZaldezoLazerBranch>().target == hit.transform.root.gameObject)
                                                            {
                                                                Destroy(lazerBranchTarget);
                                                                alreadyBranched = true;
                                                                break;
                                                            }
                                                        }
                                                        if (!alreadyBranched)
                                                        {
                                                            lazerBranches.Add(lazerBranchTarget);
                                                            // Parenting to the side laser makes the branch
                                                            // follow it. The branch's end point is set in its
                                                            // own local space so that it reaches the target
                                                            // root's position.
                                                            lazerBranchTarget.transform.SetParent(o.transform);
                                                            lazerBranchTarget.GetComponent<LineRenderer>().SetPosition(2, lazerBranchTarget.transform.InverseTransformPoint(hit.transform.root.position));
                                                            lazerBranchTarget.GetComponent<LineRenderer>().startWidth = o.startWidth;
                                                            lazerBranchTarget.GetComponent<LineRenderer>().endWidth = o.endWidth;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        lazerBranches.Add(lazerBranchTarget);
                                                        lazerBranchTarget.transform.SetParent(o.transform);
                                                        lazerBranchTarget.GetComponent<LineRenderer>().SetPosition(2, lazerBranchTarget.transform.InverseTransformPoint(hit.transform.root.position));
                                                        lazerBranchTarget.GetComponent<LineRenderer>().startWidth = o.startWidth;
                                                        lazerBranchTarget.GetComponent<LineRenderer>().endWidth = o.endWidth;
                                                    }

                                            }

                                        }

                                }
                            }
                        }



                    }
                    
                }
                else
                {
                    typeFired = laserType.large;

                    Vector3 p2 = MainLazor.transform.TransformDirection(Vector3.forward);

                    var hits = Physics.CapsuleCastAll(exitPoint.position, MainLazor.transform.TransformPoint(MainLazor.GetPosition(MainLazor.positionCount - 1)), MainLazor.endWidth, transform.root.transform.forward, 0, -1, QueryTriggerInteraction.Ignore);



                    if (hits.Length > 0)
                    {
                        foreach (RaycastHit hit in hits)
                        {
                            if (hit.transform.root != transform.root)
                            {
                                
                                if (hit.transform.root.GetComponentInChildren<ArmorManager>())
                                {
                                    if (hit.transform.root.GetComponentInChildren<ArmorManager>().GetCurrentPoints() > 0)
                                    {
                                        hit.transform.root.GetComponentInChildren<ArmorManager>().TakeDamage(megaLazorDamage);
                                    }
                                }
                            }
                        }
                    }
                    
                }




            }
            else
            {
                // Fizzle: runs every frame once fireLock has cleared, for the beam type that
                // fired.
                if (typeFired == laserType.small)
                {
                    foreach (LineRenderer o in SideLazors)
                    {

                        // A side laser resets only after its width has gone negative. Width drops
                        // by five times the grow speed each frame: with defaults, 0.6 / 0.005 =
                        // 120 frames.
                        if (o.GetPosition(2).z > 0 && o.startWidth < 0)
                        {
                            o.startWidth = 0;
                            o.endWidth = 0;
                            o.SetPosition(2, Vector3.zero);
                            o.SetPosition(1, Vector3.zero);
                            o.gameObject.SetActive(false);

                            SmallLazerSound.SetActive(false);
                            SmallLazerSound.transform.localPosition = Vector3.zero;


                        }
                        else
                        {
                            o.startWidth -= (smallLaserGrowSpeed) * 5;
                            o.endWidth -= (smallLaserGrowSpeed) * 5;
                            SmallLazerSound.GetComponent<AudioSource>().volume = SmallLazerSound.GetComponent<AudioSource>().volume - .05f;

                        }
                        // The child beams collapse at once instead of shrinking.
                        LineRenderer second = o.transform.GetChild(0).GetComponent<LineRenderer>();
                        second.SetPosition(2, Vector3.zero);
                        second.SetPosition(1, Vector3.zero);

                        // This sits inside the per-side-laser loop. With several side lasers, the
                        // list is cleared and every branch shrinks once per side laser each frame.
                        directHits.Clear();


                        Debug.Log("Checking branches... count: " + lazerBranches.Count);
                        if (lazerBranches.Count > 0)
                        {
                            // Iterates over a copy because branches are removed from the list
                            // inside the loop.
                            foreach (GameObject l in lazerBranches.ToArray())
                            {
                                Debug.Log("Checking branch for " + l.GetComponent<ZaldezoLazerBranch>().target);
                                if (l.GetComponent<ZaldezoLazerBranch>().active)
                                {
                                    l.GetComponent<ZaldezoLazerBranch>().active = false;
                                }
                                if (l.GetComponent<LineRenderer>().startWidth > 0)
                                {
                                    l.GetComponent<LineRenderer>().startWidth -= (smallLaserGrowSpeed) * 5;
                                    l.GetComponent<LineRenderer>().endWidth -= (smallLaserGrowSpeed) * 5;
                                }
                                else
                                {
                                    Destroy(l);
                                    lazerBranches.Remove(l);
                                    if (lazerBranches.Count == 0)
                                    {
                                        break;
                                    }
                                }
                            }


                        }


                    }
                    //Handle the fizzling of the lasers

                }
                else
                {
                    Debug.Log("Main lazer is " + MainLazor.gameObject.activeSelf + " " + MainLazor.gameObject.activeInHierarchy);


                    if (MainLazor.gameObject.activeInHierarchy)
                    {
                        Debug.Log("I tried to turn off your big lazer");
                        // Reset once the width has passed zero. The last point is moved onto the
                        // one before it so the beam has no extra length when it is re-enabled. The
                        // saved curve, width and sound volume are restored for the next shot.
                        if (MainLazor.startWidth < 0)
                        {
                            MainLazor.startWidth = minWidth;
                            MainLazor.endWidth = minWidth;
                            MainLazor.SetPosition(MainLazor.positionCount - 1, MainLazor.GetPosition(MainLazor.positionCount - 2));
                            MainLazor.widthCurve = preFireMainCurve;
                            MainLazor.gameObject.SetActive(false);

                            MegaLazerSound.SetActive(false);
                            MegaLazerSound.transform.localPosition = Vector3.zero;

                            MegaLazerSound.GetComponent<AudioSource>().volume = 1f; //put this back to original volume for next clip

                        }
                        else
                        {
                            MainLazor.startWidth -= speed;
                            // Key 1 is the curve's full-width key. It is lowered by the same step
                            // as the widths so the beam thins evenly.
                            Keyframe[] fizzleKeys = MainLazor.widthCurve.keys;
                            fizzleKeys[1].value -= speed;
                            MainLazor.widthCurve = new AnimationCurve(fizzleKeys);
                            MainLazor.endWidth -= speed;

                            MegaLazerSound.GetComponent<AudioSource>().volume = MegaLazerSound.GetComponent<AudioSource>().volume - .1f;

                        }
                    }
                    //Handle the fizzling out of the widening beam
                }



                // Dims the lights by the same step used to brighten them, until the counter
                // reaches zero.
                if (cannonLights.Count > 0 && currentLightIntensity > 0)
                {
                    foreach (Light x in cannonLights)
                    {
                        x.intensity -= speedLightIntensity;
                    }
                    currentLightIntensity -= speedLightIntensity;
                }
                else
                {
                    // Re-arms the weapon only when the lights are out and the main beam is off.
                    // After a side-laser shot the main beam is already off, so only the lights
                    // matter.
                    if (!MainLazor.gameObject.activeSelf)
                    {
                        routineEntered = 0;
                        abilityLock = false;
                    }
                }
            }
        }
        else
        {
            // Marks the start of charging, so the first inactive frame afterwards triggers the
            // release.
            if (routineEntered == 0)
            {
                routineEntered++;
            }


            // abilityLock is set right after this and cleared only at the re-arm step, so the pool
            // amount is recorded once per shot.
            if (!abilityLock)
            {
                availableEnergy = GetComponentInParent<AbilityManager>().currentAmount;
            }

            abilityLock = true;
            // Example: with maxLightIntensity 5 and speedLightIntensity 0.1, the lights brighten
            // over 50 frames.
            if (cannonLights.Count > 0 && currentLightIntensity < maxLightIntensity)
            {
                foreach (Light x in cannonLights)
                {
                    x.intensity += speedLightIntensity;
                }
                currentLightIntensity += speedLightIntensity;
            }

            float maximum = GetComponentInParent<AbilityManager>().maximum;
            current = GetComponentInParent<AbilityManager>().currentAmount;
            float Used = availableEnergy - current;

            // The preview beam follows the drain so far, and the weapon type can change mid-charge
            // once Used passes 75%.
            if (Used <= .75f * maximum)
            {


                foreach(LineRenderer o in SideLazors)
                {
                    if (!o.gameObject.activeSelf)
                    {
                        o.gameObject.SetActive(true);
                        // The starting width is proportional to the drain. Example: maximum 100
                        // and Used 30 give 30/75 = 0.4, times maxWidthSmall 0.6 = 0.24.
                        o.startWidth = (Used/(.75f*maximum))*maxWidthSmall;
                        o.endWidth = (Used / (.75f * maximum)) * maxWidthSmall;
                    }
                    else
                    {
                        float newZ = o.GetPosition(2).z + speed;

                        Debug.Log("We are checking " + o.transform.InverseTransformPoint(endContainerPoint.position) + " to " + o.GetPosition(2));
                        // Moves the end toward endContainerPoint's local z by speed each frame,
                        // with the midpoint kept halfway. Example: a target of 5 and a step of 0.1
                        // take the end from 4.95 to 5.05, and the next frame snaps it back to 5.
                        if (o.GetPosition(2).z - o.transform.InverseTransformPoint(endContainerPoint.position).z > 0)
                        {
                            Vector3 newPosition = new Vector3(0, 0, o.transform.InverseTransformPoint(endContainerPoint.position).z);

                            o.SetPosition(2, newPosition);
                            o.SetPosition(1, newPosition / 2);

                        }
                        else if (o.GetPosition(2).z - o.transform.InverseTransformPoint(endContainerPoint.position).z < 0)
                        {
                            Vector3 newPosition = new Vector3(0, 0, newZ);

                            o.SetPosition(2, newPosition);
                            o.SetPosition(1, newPosition / 2);
                        }

                        if (o.startWidth < maxWidthSmall)
                        {
                            o.startWidth += smallLaserGrowSpeed;
                            o.endWidth += smallLaserGrowSpeed;
                        }
                    }
                }
            }
            else
            {
                // Once the drain passes 75%, the side previews are collapsed and the main beam
                // takes over.
                foreach (LineRenderer o in SideLazors)
                {
                    if (o.gameObject.activeSelf)
                    {
                        o.startWidth = 0;
                        o.endWidth = 0;
                        o.SetPosition(2, Vector3.zero);
                        o.SetPosition(1, Vector3.zero);
                        o.gameObject.SetActive(false);

                    }

                }
                // The main beam is switched on at minWidth only once. After that it stays active.
                if (!MainLazor.gameObject.activeSelf)
                {
                    MainLazor.startWidth = minWidth;
                    MainLazor.endWidth = minWidth;
                    MainLazor.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Sets the beam's length and shape from the drain at release, places and starts the matching
    /// sound, then holds fireLock for five seconds.
    /// </summary>
    IEnumerator FiringLazor(float max, float current, float used)
    {
        Debug.Log("We are firing now");
        if (used <= .75f * max)
        {
            foreach (LineRenderer o in SideLazors)
            {
                // Length scales with the drain. Example: maximum 100 and Used 30 give 30/75 × 70 =
                // 28 units.
                Vector3 newPosition = new Vector3(0, 0, (used / (.75f * max) * smallMaxRange));
                o.SetPosition(2, newPosition);
                o.SetPosition(1, newPosition);

                SmallLazerSound.transform.localPosition = newPosition;
                SmallLazerSound.SetActive(true);
                SmallLazerSound.GetComponent<AudioSource>().volume = 1f; // the last fizzle turned it down

                LineRenderer second = o.transform.GetChild(0).GetComponent<LineRenderer>();

                // Subtracts the child's local z offset so the child beam ends where the side beam
                // ends, measured from the child's own origin.
                Vector3 newSecondPosition = new Vector3(0, 0, newPosition.z - second.transform.localPosition.z);

                Debug.Log("Got lazer component from " + second.transform.gameObject.name);
                second.SetPosition(2, newSecondPosition);
                second.SetPosition(1, newSecondPosition);
            }
        }
        else
        {
            // The main beam's length is the drained fraction of maxRange. Example: Used 90 of
            // maximum 100 gives 0.9 × 40 = 36.
            Vector3 newPosition = new Vector3(0, 0, (used / max * maxRange));
            MainLazor.SetPosition(MainLazor.positionCount - 1, newPosition);

            MegaLazerSound.transform.localPosition = newPosition;
            MegaLazerSound.SetActive(true);

            float distance = (MainLazor.GetPosition(MainLazor.positionCount - 1) - MainLazor.GetPosition(0)).magnitude;


            float exitPointDistance = (MainLazor.transform.InverseTransformPoint(exitPoint.position) - MainLazor.GetPosition(0)).magnitude;

            // Where the curve reaches full width depends on beam length. Example: a distance of 30
            // gives 0.34, and 36 or more gives 0.30.
            float widthCurveRatio = distance < 36 ? .34f : .30f;

            Debug.Log("Overall distance: " + distance + " Distance from Container: " + exitPointDistance + " widthCurveRatio: " + widthCurveRatio);

            Keyframe kf0 = new Keyframe(0f, .2f);
            kf0.outTangent = Mathf.Infinity;

            Keyframe kf1 = new Keyframe(widthCurveRatio, 1f);
            kf1.weightedMode = WeightedMode.In;
            kf1.inTangent = 0;
            kf1.outTangent = 0;
            Keyframe kf2 = new Keyframe(1f, 1f);
            kf2.weightedMode = WeightedMode.In;
            kf2.inTangent = 0;

            Debug.Log("Current keys are " + (preFireKeys));
            preFireKeys[1] = kf1;

            // The curve starts at 0.2 at the muzzle, reaches 1 at widthCurveRatio and stays at 1
            // to the end. The last key is a new plain key, not kf2.
            MainLazor.widthCurve = new AnimationCurve(new Keyframe[] { kf0, kf1, new Keyframe(1f, 1f) });

        }


        // During this wait, Update deals damage on every frame.
        yield return new WaitForSeconds(5f);

        Debug.Log("We should be turning off the lazer now");

        fireLock = false;
    }
}
