/*
 * Tracks one car's race progress along a Bezier spline and runs its finish sequence. Start builds
 * waypoint nodes from the path's child transforms. Each FixedUpdate then advances the current
 * node, computes overallProgress as lap count plus spline fraction, refreshes the player HUD, and
 * starts the final-lap announcement at maxLap and FinishRace beyond it. Trigger callbacks count
 * passes through the Finish gate, LateUpdate flags falling progress as wrong way, and terrain
 * contact with airborne wheels leads to RecoverRacer, which respawns the car at its current node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using E7.Introloop;

/// <summary>
/// Tracks the progress of a car over a bezier spline.
/// </summary>
public class WayPointManager : MonoBehaviour
{
    /// <summary>
    /// Suffix for the lap text. It stays empty until initializeLapAddendum sets it for finite
    /// races, for example " / 3" when maxLap is 3.
    /// </summary>
    private string lapAddendum = "";
    /// <summary>
    /// Distance from the nearest spline point beyond which CalculateProgress ignores the spline
    /// fraction and pins overallProgress to the whole lap count.
    /// </summary>
    public float pathThreshold = 30;
    public GameObject contextCar;
    public GameObject recoverEffect;
    /// <summary>
    /// Keeps this placeholder until FinishRace overwrites it with GetTime's value at the moment of
    /// finishing.
    /// </summary>
    public string finishTime = "Running...";

    // spline walkers
    public SplineWalker splineWayPoint;

    // audio stuff
    public IntroloopAudio raceResults;

    // path
    public Transform path;
    /// <summary>
    /// Start fills this in hierarchy order. CheckWaypointDistance, OnTriggerEnter and RecoverRacer
    /// all index it with currentNode, so it must hold that index once FixedUpdate runs.
    /// </summary>
    public List<WayPointNode> nodes;
    /// <summary>
    /// Index of the waypoint being driven toward. It wraps from the last index back to 0, and
    /// RecoverRacer respawns the car at this node.
    /// </summary>
    public int currentNode;
    private BezierSpline spline;

    // tracking progress
    [Range(0f, float.PositiveInfinity)]
    public float overallProgress;
    /// <summary>
    /// Count of forward crossings of spline progress 0, never taken below 0. The final-lap and
    /// finish checks compare it with maxLap.
    /// </summary>
    private int lap;
    private int prevLap;
    public int maxLap;
    public bool finiteLaps;
    /// <summary>
    /// The changed flags latch the last lap change so that staying at progress 0 changes the lap
    /// only once. They clear when progress leaves 0.
    /// </summary>
    private bool changedPositive;
    private bool changedNegative;
    /// <summary>
    /// overallProgress as of the previous LateUpdate. WrongWay measures change against it, and
    /// CalculateProgress adds the spline fraction only once it is above 0.
    /// </summary>
    private float previousProgress;

    // test GUI
    public Text GUIPlace;
    public Text GUILap;
    public Text GUITime;
    private Text GUIWrong;
    private Text GUISpeed;
    private bool wrongWayLock;
    /// <summary>
    /// Consecutive progress drops. It is reset only when progress rises, so frames with unchanged
    /// progress keep the count.
    /// </summary>
    private int wrongWayCount;

    // gate tracking
    [Range(0, float.PositiveInfinity)]
    public int gateCross;
    private bool gateChngPositive;
    private bool gateChngNegative;
    /// <summary>
    /// Race position that UpdatePlacement, SetPlacement and the unlock step read. This class never
    /// assigns it.
    /// </summary>
    public int placement;
    /// <summary>
    /// Set on the first OnTriggerStay inside the Finish gate and cleared on exit, so each pass
    /// through the gate is counted at most once.
    /// </summary>
    private bool gateCrossLock;

    // cheats
    public bool resetCheat;

    // racing control
    private bool finishLock;
    private bool wrongLock;
    public bool inRace;
    private bool finalLock;
    /// <summary>
    /// Raised when the final-lap announcement plays and lowered while the lap is not maxLap, so the
    /// announcement plays once per arrival at the last lap.
    /// </summary>
    private int finalPlayedTimes;
    public GameObject placementAudio;
    /// <summary>
    /// Held for the whole of RecoverRacer so OnCollisionStay cannot start a second recovery
    /// meanwhile.
    /// </summary>
    private bool resetLock;

    // stuck check
    [SerializeField]
    private float stuckDifferenceLimit = 2f;
    /// <summary>
    /// Seconds of terrain contact. It grows in OnCollisionStay and is cleared only at the end of
    /// RecoverRacer, so it adds up across separate contacts.
    /// </summary>
    private float stuckDifferenceTimer;

    private CarController carControl;

    // Start is called before the first frame update
    void Start()
    {
        // Cached for FinishRace, which hands it to the CarEngine it adds.
        carControl = GetComponent<CarController>();

        // get GUIs
        if (transform.tag == "Player")
        {
            // GameObject.Find returns only active objects, so SpeedText and TimeText must be
            // active at Start. The wrong-way text, which FlashWrongWay keeps switching off, is
            // searched for in GameObjectComponents' list instead.
            List<GameObject> objectList = GameObjectComponents.FindAllObjectsInScene();
            GUIWrong = objectList.Find(a => a.name == "WrongWayGUI").GetComponent<Text>();
            GUISpeed = GameObject.Find("SpeedText").GetComponent<Text>();
            GUISpeed.text = "Speed: " + transform.GetComponent<CarController>().currSpeed;
            GUITime = GameObject.Find("TimeText").GetComponent<Text>();
            GUITime.text = GetTime();
        }

        // get waypoint stuff
        nodes = new List<WayPointNode>();

        // Without a path, nodes stays empty and spline stays null, so CalculateProgress is
        // skipped.
        if (path)
        {
            // GetComponentsInChildren returns path itself and every nested descendant, which is
            // why path is skipped below.
            Transform[] pathTransforms = path.GetComponentsInChildren<Transform>();
            spline = path.GetComponent<BezierSpline>();

            for (int i = 0; i < pathTransforms.Length; i++)
            {
                if (pathTransforms[i] != path.transform)
                {
                    float _progress = 0f;
                    // Each node keeps the spline parameter of its nearest point as progressPoint.
                    // The point itself is discarded.
                    Vector3 nearestPoint = spline.FindNearestPointTo(pathTransforms[i].position, out _progress);
                    WayPointNode wp = new WayPointNode
                    {
                        node = pathTransforms[i],
                        progressPoint = _progress
                    };
                    nodes.Add(wp);
                }
            }
            StartCoroutine(initializeLapAddendum());
        }
    }

    IEnumerator initializeLapAddendum()
    {
        // finiteLaps and maxLap are read only after inRace turns true, so the values in place when
        // the race starts are the ones shown.
        yield return new WaitUntil(() => inRace);
        if (finiteLaps)
            lapAddendum = " / " + maxLap.ToString();
    }

    // FixedUpdate is called once per physics step
    void FixedUpdate()
    {
        if (transform.tag == "Player")
        {
            // Speed display
            float divSpeed = transform.GetComponent<CarController>().currSpeed;
            // For speeds of 1 or more the remainder is the fractional part, which rounds half up:
            // 42.7 % 42 = 0.7 shows 43, while 42.3 and 42.5 show 42. Below 1 the divisor is 0, the
            // remainder is NaN, the test fails and Floor is shown.
            if ((divSpeed % Mathf.Floor(divSpeed)) > 0.5f)
            {
                GUISpeed.text = "Speed: " + Mathf.Ceil(divSpeed);
            }
            else
            {
                GUISpeed.text = "Speed: " + Mathf.Floor(divSpeed);
            }
            // Time display
            GUITime.text = GetTime();
        }

        // The node advances first, then progress is recomputed. The lap check below reads this
        // step's CalculateProgress, and the gate count it reads comes from the trigger callbacks.
        CheckWaypointDistance();
        if (spline)
        {
            CalculateProgress();
        }

        // Placement and lap text update only where those HUD texts are assigned.
        if (GUIPlace)
        {
            UpdatePlacement();
        }

        if (GUILap)
        {
            // lap is 0 before the first start crossing, and that is shown as Lap 1.
            if (lap < 1)
            {
                GUILap.text = "Lap 1" + lapAddendum;
            }
            else
            {
                GUILap.text = "Lap " + (lap) + lapAddendum;
            }
        }
        // Once the lap moves away from maxLap this counts back down to 0. The announcement can
        // then play again if the car returns to maxLap.
        if (finalPlayedTimes > 0 && lap != maxLap)
        {
            finalPlayedTimes--;
        }

        if (finiteLaps && transform.tag == "Player" && finalPlayedTimes == 0 && !finalLock && lap == maxLap)
        {
            StartCoroutine(FinalLapAnnouncement());
        }

        // Both counts must exceed maxLap. With maxLap 3 the race ends on the first step where lap
        // and gateCross are both at least 4.
        if (!finishLock && finiteLaps && lap > maxLap && gateCross > maxLap)
        {
            StartCoroutine(FinishRace());
        }
    }

    void LateUpdate()
    {
        // Runs after the physics step's progress update and before previousProgress is
        // overwritten. Frames that had no physics step since the last one see no change.
        if (!finishLock)
            WrongWay();
        previousProgress = overallProgress;
    }

    /// <summary>
    /// Shows the final-lap text and plays the final-lap voice for 2 seconds. finalPlayedTimes is
    /// raised at once, so FixedUpdate does not restart this after finalLock clears.
    /// </summary>
    IEnumerator FinalLapAnnouncement()
    {
        finalLock = true;
        finalPlayedTimes++;
        List<GameObject> objectList = GameObjectComponents.FindAllObjectsInScene();
        GameObject finalLapText = objectList.Find(a => a.name == "FinalLapText");
        finalLapText.SetActive(true);
        transform.GetComponentInChildren<RandomFinal>().PlayFinalLap();
        yield return new WaitForSeconds(2f);
        finalLapText.SetActive(false);
        finalLock = false;
    }

    IEnumerator FinishRace()
    {
        // Set before any wait so the finish check, which runs every physics step, does not start a
        // second FinishRace.
        finishLock = true;
        inRace = false;
        finishTime = GetTime();
        // Only the player's car, with both HUD texts assigned, runs the finish sequence. Other
        // cars only wait one second.
        if (transform.tag == "Player" && GUIPlace && GUILap)
        {
            IntroloopPlayer.Instance.Pause();

            /// Turn off remaining GUI Elements
            OffActiveGUIRacingElements();

            /// Change Announcements into "race finished" one
            transform.Find("CarFollow").transform.Find("Main Camera").transform.Find("Announcer").transform.Find("Finished").gameObject.SetActive(true);

            /// Change Soundtrack settings to switch to complete win background music
            transform.Find("CarFollow").transform.Find("Main Camera").transform.Find("Soundtrack").transform.Find("FinishRace").gameObject.SetActive(true);
            // PlayResults starts the results music 5 seconds later, while the rest of this
            // sequence goes on.
            StartCoroutine(PlayResults(5));

            // Change CarFollow code to activate FinishedCamera.cs
            transform.Find("CarFollow").GetComponent<FinishedCamera>().enabled = true;
            transform.Find("CarFollow").GetComponent<CameraStable>().enabled = false;

            // Change tag to AI
            transform.tag = "AI";
            // Retagging to AI stops FixedUpdate's HUD updates and WrongWay's player check, and
            // makes RecoverRacer handle this car as an AI.
            List<GameObject> objectList = GameObjectComponents.FindAllObjectsInScene();
            GameObject finishedTextUI = objectList.Find(a => a.name == "FinishedText");
            GameObject finishedUITime = objectList.Find(a => a.name == "FinishTimeInfo");

            // Set the "FINISHED!" image and deactivate the vehicle
            finishedTextUI.SetActive(true);

            // Networked code would need to change player3 and player4 for each separate game object
            splineWayPoint.transform.position = transform.position;
            currentNode = 2;

            // Make vehicle drive forever while finished
            // All as AI right now
            gameObject.AddComponent<CarEngine>();
            // The added CarEngine shares this manager's controller, path and spline walker. It
            // stays disabled, with the rigidbody asleep, for one second before it starts driving.
            CarEngine aiEngine = transform.GetComponent<CarEngine>();
            aiEngine.controlContext = carControl;
            aiEngine.path = path;
            aiEngine.splineWayPoint = splineWayPoint;

            // Deactivate inputmanager but make it AI
            transform.GetComponent<InputManager>().AI = true;
            // The InputManager is switched to AI and its boost, drift and ability flags are
            // cleared, so the autopilot starts without them.
            aiEngine.im = transform.GetComponent<InputManager>();
            aiEngine.im.boost = false;
            aiEngine.im.drift = false;
            aiEngine.im.ability = false;
            aiEngine.enabled = false;
            GetComponent<Rigidbody>().Sleep();

            // Slow lap timer to sync with engine wait
            yield return new WaitForSeconds(1f);            

            aiEngine.enabled = true;
            GetComponent<Rigidbody>().WakeUp();
            finishedTextUI.SetActive(false);

            // Show placement
            GameObject finalRank = objectList.Find(a => a.name == "FinalRank");
            SetPlacement(finalRank.GetComponent<Text>());
            placementAudio.GetComponent<PlaceAnnouncement>().PlayPlacement(placement);
            finalRank.SetActive(true);
            yield return new WaitForSeconds(1f);
            finishedUITime.GetComponent<Text>().text = "Time: " + finishTime;
            finishedUITime.SetActive(true);

            // Turn the finished menu in each separate racer model after waiting
            GameObject finishedMenu = objectList.Find(a => a.name == "FinishedMenu");
            // A failure here is logged rather than ending the coroutine.
            try
            {
                finishedMenu.SetActive(true);                
            }
            catch (System.Exception e)
            {
                Debug.LogError("We have the following error " + e.Message);
            }

            if (placement == 1)
            {
                GlobalVehicle gV = GlobalVehicle.Instance;
                LapManagement lapM = GameObject.Find("LapManager").GetComponent<LapManagement>();
                
                // The first loop starts at 1 and skips the winner.
                if (lapM.finishedRacers.Count > 1)
                {
                    // Stops at the first finisher whose vehicle is not yet unlocked, so this list
                    // adds at most one vehicle.
                    for (int i = 1; i < lapM.finishedRacers.Count; ++i)
                    {
                        GameObject checkUnlock = lapM.finishedRacers[i].transform.gameObject;
                        // This renames the racer object itself, so its name matches a vehicle name
                        // in globalVehicles.
                        checkUnlock.name = checkUnlock.name.Replace("(Clone)", "");
                        GameObject checkCarUnlock = gV.globalVehicles.Find(a => a.Vehicle.name == checkUnlock.name).Vehicle;
                        
                        if (!gV.unlockedVehicles.Contains(checkCarUnlock))
                        {
                            gV.unlockedVehicles.Add(checkCarUnlock);
                            gV.unlockedVehicle = checkCarUnlock;
                            // The unlock is stored in PlayerPrefs under "unlocked_" plus the
                            // vehicle name.
                            PlayerPrefs.SetString("unlocked_" + checkCarUnlock.name, checkCarUnlock.name);
                            break;                        
                        }
                    }                
                }

                if (lapM.racers.Count > 0)
                {
                    // racers is searched the same way from index 0, so a win can unlock up to two
                    // vehicles, and unlockedVehicle ends as the last one added.
                    for (int i = 0; i < lapM.racers.Count; ++i)
                    {
                        GameObject checkUnlock = lapM.racers[i].transform.gameObject;
                        checkUnlock.name = checkUnlock.name.Replace("(Clone)", "");
                        GameObject checkCarUnlock = gV.globalVehicles.Find(a => a.Vehicle.name == checkUnlock.name).Vehicle;
                        if (!gV.unlockedVehicles.Contains(checkCarUnlock))
                        {
                            gV.unlockedVehicles.Add(checkCarUnlock);
                            gV.unlockedVehicle = checkCarUnlock;
                            PlayerPrefs.SetString("unlocked_" + checkCarUnlock.name, checkCarUnlock.name);
                            break;                        
                        }
                    }                    
                }

                // Give player the new car and salvage the overall campaign progress
                if (gV.unlockedVehicle)
                {
                    // Clearing the listeners first makes the VehicleMenu button call only
                    // UnlockedScene.
                    finishedMenu.transform.Find("VehicleMenu").GetComponent<Button>().onClick.RemoveAllListeners();
                    finishedMenu.transform.Find("VehicleMenu").GetComponent<Button>().onClick.AddListener(GameObject.Find("MenuManager").GetComponent<MenuManagement>().UnlockedScene);
                }
            }
        }
        // We have the same AI react in different manners, keep it cool
        yield return new WaitForSeconds(1);
    }

    private void OffActiveGUIRacingElements()
    {
        // PauseManager and the booster and ability objects are found with GameObject.Find, so they
        // must be active when this runs. The lap, place and speed panels are hidden through their
        // texts' parents.
        List<GameObject> objectList = GameObjectComponents.FindAllObjectsInScene();
        GameObject controlsMenu = objectList.Find(a => a.name == "ControlsMenu");
        GameObject controlsManager = objectList.Find(a => a.name == "ControlsManager");
        // Deactivate Native Menu that require Input Manager for B and C button navigation
        controlsMenu.GetComponent<ControlVehicleManagement>().activatible = false;
        controlsMenu.SetActive(false);
        controlsManager.SetActive(false);
        GameObject.Find("PauseManager").SetActive(false);
        // Lap and Placement info
        GUIPlace.transform.parent.gameObject.SetActive(false);
        GUILap.transform.parent.gameObject.SetActive(false);
        GUISpeed.transform.parent.gameObject.SetActive(false);
        // Turn off booster/ability info
        GameObject.Find("BoosterContainer").SetActive(false);
        GameObject.Find("BoosterLabel").SetActive(false);
        GameObject.Find("AbilityContainer").SetActive(false);
        GameObject.Find("AbilityLabel").SetActive(false);
    }

    /// <summary>
    /// Updates current waypoint in relation to distance thresholds
    /// </summary>
    private void CheckWaypointDistance()
    {
        // Within 1.1 units the target moves to the next node, wrapping after the last: with 8
        // nodes, index 7 becomes 0.
        if (Vector3.Distance(transform.position, nodes[currentNode].node.position) < 1.1f)
        {
            if (currentNode == nodes.Count - 1)
            {
                currentNode = 0;
            }
            else
            {
                currentNode++;
            }
        }
    }

    /// <summary>
    /// Updates current waypoint when collides with the next waypoint
    /// </summary>
    /// <param name="other"></param>
    void OnTriggerEnter(Collider other)
    {
        // Advances the same way as CheckWaypointDistance. Only the current node's trigger counts,
        // so other nodes' triggers are ignored.
        if (other.GetComponent<Transform>() == nodes[currentNode].node)
        {
            if (currentNode == nodes.Count - 1)
            {
                currentNode = 0;
            }
            else
            {
                currentNode++;
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.transform.root.tag == "Finish")
        {
            Debug.Log("Collided with gate!");
            // Dot product of the gate's forward axis and the travel direction. It is 1 driving
            // straight through along that axis, -1 straight back, and 0 sideways or at rest,
            // because a zero velocity normalizes to zero.
            float direction = Vector3.Dot(other.transform.root.transform.TransformDirection(Vector3.forward).normalized, GetComponent<Rigidbody>().velocity.normalized);
            if (!gateCrossLock)
            {
                gateCrossLock = true;
                Debug.Log("moving direction is " + direction + " and gatecrosslock is " + gateCrossLock);
                // Forward crossings add one and backward crossings subtract one, once per pass;
                // gateCross never goes below 0.
                if (direction > 0 && !gateChngPositive)
                {
                    gateCross++;
                    gateChngPositive = true;
                    gateChngNegative = false;
                }
                else if (!gateChngNegative && direction < 0 && gateCross > 0)
                {
                    gateCross--;
                    gateChngNegative = true;
                    gateChngPositive = false;
                }
                else
                {
                    // Reached on a sideways pass, a repeat of the last direction, or a backward
                    // pass with gateCross at 0. Nothing is counted.
                    gateChngPositive = false;
                    gateChngNegative = false;
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.transform.root.tag == "Finish")
        {
            // Leaving the gate re-arms counting for the next pass.
            gateCrossLock = false;
            gateChngPositive = false;
            gateChngNegative = false;
        }
    }

    /// <summary>
    /// Calculate overall progress from lap and spline percentage
    /// </summary>
    private void CalculateProgress()
    {
        // prevLap lets the end of this method tell whether this step changed the lap.
        prevLap = lap;
        float _progress = 0f;
        // _progress is the nearest point's spline parameter, and 0 is the start of the spline,
        // used as the lap line.
        Vector3 nearestPoint = spline.FindNearestPointTo(transform.position, out _progress);
        // Far off the path, for example 40 units away with pathThreshold 30, the fraction is
        // dropped and progress is the bare lap count.
        if (Vector3.Distance(transform.position, nearestPoint) > pathThreshold)
        {
            overallProgress = lap;
        }
        else
        {
            // project direction and position:
            Vector3 gateDirection = nodes[0].node.transform.TransformDirection(Vector3.forward).normalized;
            Vector3 gateCenterVector = (transform.forward - nodes[0].node.position).normalized;
            // Travel relative to the first node's forward axis decides whether a crossing at
            // progress 0 adds or removes a lap.
            float moveDirection = Vector3.Dot(gateDirection, GetComponent<Rigidbody>().velocity.normalized);

            // lap is progress + 1 to account for the percentage movement
            if (_progress == 0 && moveDirection > 0 && !changedPositive)
            {
                // Only an exact progress of 0 counts as crossing the start.
                lap += 1;
                changedPositive = true;
                changedNegative = false;
            }
            else if (_progress == 0 && moveDirection < 0 && !changedNegative && lap > 0)
            {
                lap -= 1;
                changedNegative = true;
                changedPositive = false;
            }
            else if (resetCheat)
            {
                // resetCheat takes back one lap, never below 0, and clears itself after one use.
                if (lap > 0)
                {
                    lap--;
                }
                resetCheat = false;
            }
            else if (_progress != 0)
            {
                changedPositive = false;
                changedNegative = false;
            }

            // Mathf.Sign returns 1 for 0 and lap is never negative, so this is lap plus the
            // fraction: lap 2 at 0.4 gives 2.4. On a step that changed the lap, or while
            // previousProgress is 0, only the lap is used, so progress stays 0 until the first
            // start crossing.
            if (prevLap == lap && previousProgress > 0)
            {
                overallProgress = lap + (_progress * Mathf.Sign(lap));
            }
            else
            {
                overallProgress = lap;
            }
        }
    }

    /// <summary>
    /// Updates player placement onscreen
    /// </summary>
    private void UpdatePlacement()
    {
        // Only 1 to 3 get their own suffixes. Any other value gets "th", so 4 shows "4th Place".
        switch (placement)
        {
            case 1:
                GUIPlace.text = "1st Place";
                break;
            case 2:
                GUIPlace.text = "2nd Place";
                break;
            case 3:
                GUIPlace.text = "3rd Place";
                break;
            default:
                GUIPlace.text = placement + "th Place";
                break;
        }
    }

    /// <summary>
    /// Updates player placement on finish text
    /// </summary>
    private void SetPlacement(Text placementText)
    {
        // Same text as UpdatePlacement. The top three also get a colour, and other places keep the
        // text's current colour.
        switch (placement)
        {
            case 1:
                placementText.text = "1st Place";
                placementText.color = new Color(0.85f, 0.75f, 0.1f);
                break;
            case 2:
                placementText.text = "2nd Place";
                placementText.color = new Color(0.85f, 0.85f, 0.8f);
                break;
            case 3:
                placementText.text = "3rd Place";
                placementText.color = new Color(0.75f, 0.65f, 0.3f);
                break;
            default:
                placementText.text = placement + "th Place";
                break;
        }
    }

    /// <summary>
    /// Alert player if wrong way can be used for other cars too as a debugging tool
    /// </summary>
    void WrongWay()
    {
        // Counts drops in progress on the player car. From the third consecutive drop on, each
        // drop flashes the warning unless a flash is showing, and plays the voice unless it is
        // still playing.
        if (overallProgress - previousProgress < 0 && tag == "Player")
        {
            wrongWayCount++;
            if (wrongWayCount > 2 && !wrongWayLock)
            {
                StartCoroutine(FlashWrongWay());
                if (!wrongLock)
                    StartCoroutine(PlayWrongWay(3));
            }
        }
        else if (overallProgress - previousProgress > 0 && wrongWayCount > 0)
        {
            wrongWayCount = 0;
        }
    }

    /// <summary>
    /// Shows the wrong-way text for half a second. wrongWayLock blocks overlapping flashes.
    /// </summary>
    IEnumerator FlashWrongWay()
    {
        wrongWayLock = true;
        GUIWrong.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        GUIWrong.gameObject.SetActive(false);
        wrongWayLock = false;
    }

    public string GetTime()
    {
        // Formats LapManagement.timer as mm:ss.t with zero padding. For 125.37: tenths 1253 % 10 =
        // 3, seconds 125 % 60 = 5 shown as 05, minutes 125 / 60 = 2 shown as 02, giving 02:05.3.
        float tenths = Mathf.FloorToInt(LapManagement.timer * 10) % 10;

        string seconds = (Mathf.FloorToInt(LapManagement.timer) % 60) < 10 ? "0" + (Mathf.FloorToInt(LapManagement.timer) % 60) : "" + (Mathf.FloorToInt(LapManagement.timer) % 60);
        string minutes = (Mathf.FloorToInt(LapManagement.timer) / 60) < 10 ? "0" + (Mathf.FloorToInt(LapManagement.timer) / 60) : "" + (Mathf.FloorToInt(LapManagement.timer) / 60);
        return minutes + ":" + seconds + "." + tenths;
    }

    IEnumerator PlayResults(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        if (IntroloopPlayer.Instance)
        {
            IntroloopPlayer.Instance.Preload(raceResults);
        }
        IntroloopPlayer.Instance.Play(raceResults);
    }

    IEnumerator PlayWrongWay(float seconds)
    {
        // wrongLock stays set until RandomWrong reports it has stopped playing, so WrongWay does
        // not start the voice again mid-line.
        wrongLock = true;
        var wrongComponent = transform.Find("CarFollow").transform.Find("Main Camera").transform.Find("Announcer").transform.Find("WrongWay").transform.GetComponent<RandomWrong>();
        wrongComponent.PlayWrongWay();
        yield return new WaitUntil(() => wrongComponent.isPlaying == false);
        wrongLock = false;
    }

    void OnCollisionStay(Collision collision)
    {
        // Any object whose name contains "Terrain" counts. Inside physics callbacks Time.deltaTime
        // is the fixed step, so the timer measures contact time.
        if (collision.gameObject.name.Contains("Terrain"))
        {
            stuckDifferenceTimer += Time.deltaTime;
            Debug.Log("Timer is currently " + stuckDifferenceTimer);
            List<WheelCollider> wheels = new List<WheelCollider>();
            foreach (CarController.WheelBank w in GetComponent<CarController>().throttleWheels)
            {
                wheels.Add(w.throttleWheel);
            }

            // A zero ground-hit normal means the wheel touches nothing. One such wheel after more
            // than stuckDifferenceLimit seconds starts a recovery. RecoverRacer sets resetLock
            // before its first yield, so later wheels in this loop do not start another.
            foreach (WheelCollider wheel in wheels)
            {
                WheelHit hit = new WheelHit();
                wheel.GetGroundHit(out hit);
                Debug.Log("Wheelhit normal is " + hit.normal);
                if (hit.normal == Vector3.zero && !resetLock && stuckDifferenceTimer > stuckDifferenceLimit)
                {
                    StartCoroutine(RecoverRacer(false));
                }
            }
        }
    }
    /// <summary>
    /// Checks whether the car is truly off the ground. If so, it freezes the car, waits 3.5 seconds
    /// in total, and places it at the current waypoint facing the spline walker.
    /// </summary>
    public IEnumerator RecoverRacer(bool zoneTrigger)
    {
        resetLock = true;
        List<WheelCollider> wheels = new List<WheelCollider>();
        foreach (CarController.WheelBank w in GetComponent<CarController>().throttleWheels)
        {
            wheels.Add(w.throttleWheel);
        }

        // Counts throttle wheels off the ground and stops at 3. A respawn needs more than two such
        // wheels, or a zone trigger regardless of wheels.
        int wheelsOffGround = 0;
        foreach (WheelCollider wheel in wheels)
        {
            WheelHit hit = new WheelHit();
            wheel.GetGroundHit(out hit);
            Debug.Log("Wheelhit normal is " + hit.normal);
            if (hit.normal == Vector3.zero || !wheel.isGrounded)
            {
                wheelsOffGround++;
                if (wheelsOffGround > 2)
                    break;
            }
        }
        // Check if the car has driven off at all, or whether a zone triggered an endless fall
        if (wheelsOffGround > 2 | zoneTrigger)
        {
            transform.Find("DamageSmoke").GetComponent<DamageFX>().StartCoroutine(transform.Find("DamageSmoke").GetComponent<DamageFX>().StopAllParticleSystems(3.5f));


            // Announce to the player that it's respawning
            if (transform.tag == "Player")
            {
                transform.Find("CarFollow").transform.Find("Main Camera").transform.Find("Announcer").transform.Find("Respawn").transform.GetComponent<RandomRespawn>().PlayRespawn();
            }

            // Captured before the waits, so the respawn uses the node that was current when
            // recovery began.
            Vector3 lastPoint = nodes[currentNode].node.position;
            // Cars with an InputManager are frozen with input zeroed, brake held, body deactivated
            // and wheels locked. Cars without one have every descendant except the root and
            // objects named Armor switched off.
            if (GetComponent<InputManager>())
            {
                Instantiate(recoverEffect, transform.position, transform.rotation);
                GetComponent<InputManager>().throttle = 0f;
                GetComponent<InputManager>().brake = true;
                DeactivateBody(transform);

                foreach (WheelCollider wheel in wheels)
                {
                    wheel.motorTorque = 0;
                    wheel.brakeTorque = Mathf.Infinity;
                }
            }
            else
            {
                foreach (Transform t in GetComponentsInChildren<Transform>())
                {
                    if (t.transform != transform && t.gameObject.name != "Armor")
                    {
                        t.gameObject.SetActive(false);
                    }
                }
            }
            // we then lerp the position the next spline point to the closest one 
            yield return new WaitForSeconds(1);
            // deactivate the AI for engine but not its ability to control
            if (transform.tag == "AI")
            {
                // For the remaining 2.5 seconds AI cars lose their engine and all cars lose input,
                // so nothing drives the car before it is placed.
                GetComponent<CarEngine>().enabled = false;
            }
            // GUI trigger recovery
            if (GetComponent<InputManager>())
            {
                GetComponent<InputManager>().enabled = false;
            }
            yield return new WaitForSeconds(2.5f);
            // The walker goes 0.01 ahead of the spline point nearest the respawn node, and the car
            // is turned to face it so it resumes along the track.
            float recoverProgress = 0;
            splineWayPoint.spline.FindNearestPointTo(lastPoint, out recoverProgress);
            splineWayPoint.progress = recoverProgress + .01f;
            splineWayPoint.transform.position = splineWayPoint.spline.GetPoint(splineWayPoint.progress);
            transform.position = lastPoint;
            Vector3 targetDirection = splineWayPoint.transform.position - transform.position;
            transform.rotation = Quaternion.LookRotation(targetDirection);
            Instantiate(recoverEffect, transform.position, transform.rotation);
            // Brakes, input, body and engine are released only after placement.
            foreach (WheelCollider wheel in wheels)
            {
                wheel.brakeTorque = 0;
            }
            if (GetComponent<InputManager>())
            {
                GetComponent<InputManager>().brake = false;
            }
            ActivateBody(transform);

            if (GetComponent<InputManager>())
            {
                GetComponent<InputManager>().enabled = true;
            }
            if (transform.tag == "AI")
            {
                transform.GetComponent<CarEngine>().enabled = true;
                GetComponent<CarEngine>().respawned = true;
            }
        }
        // Reached whether or not a respawn happened, so a check with two or fewer wheels off the
        // ground still restarts the stuck timer.
        stuckDifferenceTimer = 0;
        resetLock = false;
        yield break;
    }

    /// <summary>
    /// Needs a Rigidbody, AudioSource and CarController on parent, and hides only direct children
    /// tagged CarPiece.
    /// </summary>
    private void DeactivateBody(Transform parent)
    {
        // Null out the velocities, and drop gravity to facilitate
        // Repositioning the player.
        parent.GetComponent<Rigidbody>().velocity = Vector3.zero;
        parent.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        parent.GetComponent<Rigidbody>().useGravity = false;
        parent.GetComponent<AudioSource>().enabled = false;
        parent.GetComponent<CarController>().enabled = false;
        for (int i = 0; i < parent.childCount; i++)
        {
            if (parent.GetChild(i).gameObject.tag == "CarPiece")
            {
                parent.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Undoes DeactivateBody's gravity, audio, controller and direct CarPiece children. Velocities
    /// stay zeroed from the freeze.
    /// </summary>
    private void ActivateBody(Transform parent)
    {
        // hold on while repositioning then release
        parent.GetComponent<Rigidbody>().useGravity = true;
        for (int i = 0; i < parent.childCount; i++)
        {
            if (parent.GetChild(i).gameObject.tag == "CarPiece")
            {
                parent.GetChild(i).gameObject.SetActive(true);
            }
        }
        parent.GetComponent<AudioSource>().enabled = true;
        parent.GetComponent<CarController>().enabled = true;
    }
}
