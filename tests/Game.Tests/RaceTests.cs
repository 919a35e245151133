/*
 * Runs the game's race with one AI racer and checks the race start, lap and gate counting,
 * placing, the finish with its unlock, the finish camera and the recovery of a racer that leaves
 * the track. Build rebuilds the scene and refills the shared static fields for each test. Drive
 * places the player on the track's spline at a chosen progress and speed, then runs time, which
 * lets a test cross the start/finish gate on demand. On-screen labels are then found by name and
 * read as UI Text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 9-11: the race start and laps, the finish, and recovering a racer off the track.
public class RaceTests
{
    /// <summary>
    /// Overwritten by every Build, so each test starts by calling it.
    /// </summary>
    static GameObject player;
    static WayPointManager manager;
    static LapManagement laps;

    // The example's race with one AI racer.
    static void Build()
    {
        Host.Reset();
        Host.Build(() => RaceScene.BuildRace(1), "Race");
        player = GameObject.FindGameObjectWithTag("Player");
        manager = player.GetComponent<WayPointManager>();
        laps = GameObject.Find("LapManager").GetComponent<LapManagement>();
    }

    // Puts the player at a point of the track, moving along it at speed, and runs.
    static void Drive(float progress, float speed, float seconds)
    {
        BezierSpline spline = manager.path.GetComponent<BezierSpline>();
        // Facing gives the rotation along the spline at that progress; a negative speed moves the
        // car backward along the track.
        player.transform.SetPositionAndRotation(spline.GetPoint(progress), RaceScene.Facing(spline, progress));
        player.GetComponent<Rigidbody>().velocity = player.transform.forward * speed;
        Host.Run(seconds);
    }

    static Text Label(string name) => GameObjectComponents.FindAllObjectsInScene().Find(a => a.name == name).GetComponent<Text>();

    [Fact]
    public void RaceStartsAndCountsTimeLapsGatesAndPlaces()
    {
        Build();
        // A single step starts the race: input and every AI engine are on.
        Host.Step(1);
        Assert.True(laps.raceStarted);
        Assert.True(player.GetComponent<InputManager>().enabled);
        Assert.All(GameObject.FindGameObjectsWithTag("AI"), ai => Assert.True(ai.GetComponent<CarEngine>().enabled));
        Host.Run(2f);
        // After two seconds the time reads 00:01.9 or 00:02.0, which allows for frame timing.
        Assert.Matches(new Regex(@"^00:0(1\.9|2\.0)$"), GameObject.Find("TimeText").GetComponent<Text>().text);

        // Starting at 0.985 at 15 m/s, 1.5 seconds is enough to cover the last 0.015 of the lap
        // and cross the gate.
        Drive(0.985f, 15f, 1.5f);
        Assert.Equal(1, manager.gateCross);
        Assert.Equal("Lap 1 / 2", Label("LapText").text);
        // Overall progress is the number of gate crossings plus spline progress, so just past the
        // gate it lies from 1 to 1.1, and at 0.2 it is 1.2.
        Assert.InRange(manager.overallProgress, 1f, 1.1f);
        Drive(0.2f, 15f, 0.1f);
        Assert.InRange(manager.overallProgress, 1.2f, 1.21f);
        Assert.Equal(1, manager.placement);
        Assert.Equal("1st Place", Label("PlaceText").text);

        Drive(0.985f, 15f, 1.5f);
        Assert.Equal(2, manager.gateCross);
        Assert.Equal("Lap 2 / 2", Label("LapText").text);
        Assert.True(Label("FinalLapText").gameObject.activeSelf);
        Assert.True(player.GetComponentInChildren<RandomFinal>().isPlaying);

        // Zero seconds only places the car reversing at 30 m/s; RunUntil then waits up to three
        // seconds for the wrong-way warning.
        Drive(0.1f, -30f, 0f);
        Assert.True(Host.RunUntil(() => Label("WrongWayGUI").gameObject.activeSelf, 3f));
        Assert.True(player.GetComponentInChildren<RandomWrong>().isPlaying);
        // Reversing over the gate takes one crossing off, 2 down to 1.
        Drive(0.015f, -15f, 0.8f);
        Assert.Equal(1, manager.gateCross);
    }

    [Fact]
    public void GateCrossingsNeverCountBelowZero()
    {
        Build();
        Host.Step(1);
        // Reversing over the gate before any crossing leaves the count at 0, and the next forward
        // crossing still makes it 1.
        Drive(0.015f, -15f, 1.5f);
        Assert.Equal(0, manager.gateCross);
        Drive(0.985f, 15f, 1.5f);
        Assert.Equal(1, manager.gateCross);
    }

    [Fact]
    public void WinnerFinishesIsHandedToTheAiAndUnlocksTheNextVehicle()
    {
        Build();
        bool unlockScene = false;
        Host.RegisterScene("Unlocked", () => unlockScene = true);
        Host.Step(1);
        Transform rig = player.transform.Find("CarFollow");
        // Three crossings cover both laps plus the finish.
        for (int i = 0; i < 3; i++) Drive(0.985f, 15f, 1.5f);
        Assert.False(manager.inRace);
        Assert.Matches(new Regex(@"^00:\d\d\.\d$"), manager.finishTime);
        // On finishing, the player is retagged AI and, a moment later, CarEngine drives it, while
        // the finish camera replaces the stable one.
        Assert.Equal("AI", player.tag);
        Assert.True(rig.GetComponent<FinishedCamera>().enabled);
        Assert.False(rig.GetComponent<CameraStable>().enabled);

        // After 1.1 seconds the results show the rank; one more second shows the finish time and
        // the menu.
        Host.Run(1.1f);
        Assert.Equal(new[] { manager }, laps.finishedRacers);
        Assert.True(player.GetComponent<CarEngine>().enabled);
        Assert.Equal("1st Place", Label("FinalRank").text);
        Assert.True(rig.GetComponentInChildren<PlaceAnnouncement>().isPlaying);
        Host.Run(1f);
        Assert.Equal("Time: " + manager.finishTime, Label("FinishTimeInfo").text);
        GameObject menu = GameObject.Find("FinishedMenu");
        Assert.NotNull(menu);

        GlobalVehicle roster = GlobalVehicle.Instance;
        // The win unlocks Raider1, and PlayerPrefs stores its name under "unlocked_Raider1".
        Assert.Equal("Raider1", roster.unlockedVehicle.name);
        Assert.Contains(roster.unlockedVehicle, roster.unlockedVehicles);
        Assert.Equal("Raider1", PlayerPrefs.GetString("unlocked_Raider1", "locked"));
        // The menu button loads the scene registered as "Unlocked", which only happens after a
        // step.
        menu.transform.Find("VehicleMenu").GetComponent<Button>().onClick.Invoke();
        Host.Step(1);
        Assert.True(unlockScene);
    }

    [Fact]
    public void WinnerUnlocksTheRacerThatFinishedRightBehindIt()
    {
        Build();
        Host.Step(1);
        GameObject rival = GameObject.FindGameObjectWithTag("AI");
        BezierSpline spline = manager.path.GetComponent<BezierSpline>();
        for (int i = 0; i < 3; i++)
        {
            // Each lap the rival is placed at 0.975, just behind the player at 0.985, so it
            // crosses each gate right after the player.
            rival.transform.SetPositionAndRotation(spline.GetPoint(0.975f), RaceScene.Facing(spline, 0.975f));
            rival.GetComponent<Rigidbody>().velocity = rival.transform.forward * 15f;
            Drive(0.985f, 15f, 1.5f);
        }
        Host.Run(2f);
        Assert.Equal(new[] { manager, rival.GetComponent<WayPointManager>() }, laps.finishedRacers);
        Assert.Equal("Raider1", GlobalVehicle.Instance.unlockedVehicle.name);
    }

    [Fact]
    public void FinishedCameraShiftsBetweenFollowAndSpectateViews()
    {
        Build();
        Host.Step(1);
        Transform rig = player.transform.Find("CarFollow");
        for (int i = 0; i < 3; i++) Drive(0.985f, 15f, 1.5f);
        Transform spot = GameObject.Find("SpectateSpotHolder").transform.GetChild(0);
        // The finish camera first moves the rig to the first spectate spot and then back to the
        // car, each within 30 seconds.
        Assert.True(Host.RunUntil(() => rig.parent == spot, 30f));
        Assert.True(Host.RunUntil(() => rig.parent == player.transform, 30f));
    }

    [Fact]
    public void FinishedCameraWithoutSpectateSpotsStaysWithItsCar()
    {
        Build();
        // The spectate spots are destroyed before the race starts.
        Object.Destroy(GameObject.Find("SpectateSpotHolder"));
        Host.Step(1);
        Transform rig = player.transform.Find("CarFollow");
        for (int i = 0; i < 3; i++) Drive(0.985f, 15f, 1.5f);
        Host.Run(30f);
        // Unity's == also treats a destroyed object as null, so this checks the rig still exists
        // and stays on the car.
        Assert.False(rig == null);
        Assert.Equal(player.transform, rig.parent);
    }

    [Fact]
    public void RacerEnteringARespawnZoneIsSetBackAtItsNode()
    {
        Build();
        Host.Step(1);
        GameObject zone = RaceScene.Make("RespawnZone");
        BoxCollider box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * 10f;
        zone.AddComponent<RespawnZone>();
        zone.transform.position = player.transform.position;
        // The node is read before the car enters the zone; it is where the car must reappear.
        Transform node = manager.nodes[manager.currentNode].node;
        Host.Step(2);
        // On entering, the car is stopped, its controller off, its body hidden, and a respawn
        // sound plays.
        Assert.Equal(Vector3.zero, player.GetComponent<Rigidbody>().velocity);
        Assert.False(player.GetComponent<CarController>().enabled);
        Assert.False(player.transform.Find("Body").gameObject.activeSelf);
        Assert.True(player.GetComponentInChildren<RandomRespawn>().isPlaying);

        // The zone is moved away so the respawned car does not trigger it again.
        zone.transform.position = Vector3.one * 500f;
        Host.Run(3.5f);
        Assert.Equal(node.position, player.transform.position);
        Vector3 walker = player.transform.InverseTransformPoint(manager.splineWayPoint.transform.position);
        // The spline walker must be ahead of the car, with z above 0, and centered within 0.1, so
        // the car faces along the track.
        Assert.True(walker.z > 0f && Mathf.Abs(walker.x) < 0.1f);
        Assert.True(player.GetComponent<CarController>().enabled);
        Assert.True(player.GetComponent<InputManager>().enabled);
        Assert.True(player.transform.Find("Body").gameObject.activeSelf);
        Assert.False(player.GetComponent<InputManager>().brake);
        // After the respawn the brake is off and no wheel keeps infinite brake torque.
        Assert.All(player.GetComponent<CarController>().throttleWheels, w => Assert.NotEqual(Mathf.Infinity, w.throttleWheel.brakeTorque));
    }

    [Fact]
    public void RacerOffTheGroundAgainstTerrainIsRecoveredAfterTheLimit()
    {
        Build();
        Host.Step(1);
        // The car is lifted 3 units with a rock one unit above it; the controller must still be on
        // after 1.9 seconds and off by 2.1.
        player.transform.position += Vector3.up * 3f;
        GameObject rock = RaceScene.Make("TerrainRock");
        rock.AddComponent<BoxCollider>().size = Vector3.one * 2f;
        rock.transform.position = player.transform.position + Vector3.up;
        Host.Run(1.9f);
        Assert.True(player.GetComponent<CarController>().enabled);
        Host.Run(0.2f);
        Assert.False(player.GetComponent<CarController>().enabled);
    }
}
