/*
 * Drives AI racers through scenes built by the Scenes and RaceScene helpers and checks their
 * inputs, progress and recovery, then checks the PID path follower on a car of its own. Build is
 * the shared entry point: it runs Scenes.Race with one AI car and optional extra setup, then
 * caches the car's InputManager and CarEngine in static fields. Tests read those fields after
 * moving the host clock on with Host.Step, Host.Run or Host.RunUntil. Every test builds its scene
 * again, so the statics only ever hold the latest car.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Jobs 7-8: AI racers driving the track with CarEngine, and the PID path follower.
public class AiTests
{
    /// <summary>
    /// Shared by all tests through Build, and each Build overwrites them, so a test that builds
    /// twice (the barrier test) reads only its second car.
    /// </summary>
    static GameObject ai;
    static InputManager im;
    static CarEngine engine;

    /// <summary>
    /// progress places the AI car along the track as passed to Scenes.Car. more runs inside the
    /// same scene build, after ai is set, so extra cars or settings exist before the first frame.
    /// </summary>
    static void Build(float progress = 0.5f, System.Action more = null)
    {
        Scenes.Race(() =>
        {
            ai = Scenes.Car("Raider", "AI", progress);
            more?.Invoke();
        });
        // Read after Scenes.Race returns, when the built car carries its components.
        im = ai.GetComponent<InputManager>();
        engine = ai.GetComponent<CarEngine>();
    }

    // A box turned as the AI car is.
    static GameObject Block(string name, string tag, Vector3 position, Vector3 size)
    {
        GameObject block = RaceScene.Make(name, null, tag);
        // Taking the car's rotation makes size x run across the car and z along it, so callers can
        // place the box with the car's forward, right and up vectors.
        block.transform.SetPositionAndRotation(position, ai.transform.rotation);
        block.AddComponent<BoxCollider>().size = size;
        return block;
    }

    [Fact]
    public void AiCarDrivesRoundTheTrackFollowingItsWalker()
    {
        Build(0.98f);
        WayPointManager manager = ai.GetComponent<WayPointManager>();
        Host.Run(3f);
        Vector3 walker = ai.transform.InverseTransformPoint(manager.splineWayPoint.transform.position);
        // The walker's x in the car's own space tells its side, with positive meaning right, and
        // the steer sign must match it.
        Assert.Equal(Mathf.Sign(walker.x), Mathf.Sign(im.steer));
        Assert.True(engine.enabled);
        float progress = manager.overallProgress;
        int node = manager.currentNode;
        Host.Run(6f);
        // Over six more seconds progress must grow by more than 0.1 and the node must change. The
        // car must also go faster than 15 and stay within pathThreshold of the nearest spline
        // point.
        Assert.True(manager.overallProgress > progress + 0.1f);
        Assert.NotEqual(node, manager.currentNode);
        Assert.True(ai.GetComponent<CarController>().currSpeed > 15f);
        Assert.True(Vector3.Distance(ai.transform.position, Scenes.Track.spline.FindNearestPointTo(ai.transform.position, out _)) < manager.pathThreshold);
    }

    [Fact]
    public void FarLookAheadTwoNodesBeforeTheLapEndLiesJustPastTheStart()
    {
        Build(0.7f);
        Host.Step(1);
        // currentNode is forced to 9 after the first frame, so the next two frames work out the
        // look-ahead from that node.
        ai.GetComponent<WayPointManager>().currentNode = 9;
        Host.Step(2);
        // Its segment runs from node 0 to node 1 of twelve.
        Vector3 ahead = engine.secondaryFutureHeading.transform.position;
        // If each of the twelve segments spans 1/12 of the spline, the middle of the segment from
        // node 0 to 1 is at 1/24. The far heading must lie within 3 of that point, so it has
        // wrapped past the last node.
        Assert.True(Vector3.Distance(ahead, Scenes.Track.spline.GetPoint(1f / 24f)) < 3f);
    }

    [Fact]
    public void AttributesReplaceTheEngineValuesInAwake()
    {
        Scenes.Race(() =>
        {
            // The car is built without joining the track so its attributes can be changed before
            // JoinCar. The engine read afterwards must carry the changed values.
            ai = RaceScene.BuildCar("Raider", "AI");
            ai.GetComponent<VehicleAIAttributes>().sensorLength = 12f;
            ai.GetComponent<VehicleAIAttributes>().frontSideSensorPosition = 0.5f;
            RaceScene.JoinCar(ai, Scenes.Track, 0.5f, 0.03f, 32f);
        });
        Assert.Equal(12f, ai.GetComponent<CarEngine>().sensorLength);
        Assert.Equal(0.5f, ai.GetComponent<CarEngine>().frontSideSensorPosition);
    }

    [Fact]
    public void ObstacleAheadOfOneSensorTurnsTheSteeringAway()
    {
        Build();
        Host.Step(2);
        Transform t = ai.transform;
        // The 0.5 crate sits 5 ahead, 1.28 to the right and 1.04 up, in front of one sensor only.
        // The car must then steer fully left (-1), away from it.
        Block("Crate", "Untagged", t.position + t.forward * 5f + t.right * 1.28f + t.up * 1.04f, Vector3.one * 0.5f);
        Host.Step(1);
        Assert.Equal(-1f, im.steer);
    }

    [Fact]
    public void EnergyWithinReachDrawsACarLowOnArmor()
    {
        Build();
        Host.Step(2);
        Transform t = ai.transform;
        GameObject energy = RaceScene.Make("Energy", null, "Energy");
        // The energy sits 30 to the right and 10 ahead. At 70 armor the car must steer fully right
        // toward it, and at 90 its steer must fall back below 0.5.
        energy.transform.position = t.position + t.right * 30f + t.forward * 10f;
        ai.transform.Find("Armor").GetComponent<PointReservoir>().points = 70f;
        Host.Step(2);
        Assert.Equal(1f, im.steer);
        ai.transform.Find("Armor").GetComponent<PointReservoir>().points = 90f;
        Host.Step(2);
        Assert.True(im.steer < 0.5f);

        // Within 5 of the energy it coasts to a stop, then drives on.
        ai.transform.Find("Armor").GetComponent<PointReservoir>().points = 70f;
        // With the energy 3 ahead and the car moving at 5, throttle must be 0 two frames later and
        // must return to 1 within five seconds.
        energy.transform.position = t.position + t.forward * 3f;
        ai.GetComponent<Rigidbody>().velocity = t.forward * 5f;
        Host.Step(2);
        Assert.Equal(0f, im.throttle);
        Assert.True(Host.RunUntil(() => im.throttle == 1f, 5f));
    }

    [Fact]
    public void StandardAiBoostsPastAnOpponentJustAhead()
    {
        GameObject rival = null;
        Build(0.985f, () =>
        {
            // Takes the first GlobalVehicle in the scene and sets the difficulty during the build,
            // before any car runs.
            Object.FindObjectsOfType<GlobalVehicle>()[0].currentDifficulty = DifficultyMode.Standard;
            // The rival starts at 0.995, just ahead of the AI at 0.985. The AI must boost within
            // five seconds while the leading rival is not boosting.
            rival = Scenes.Car("Rival", "AI", 0.995f);
        });
        Assert.True(Host.RunUntil(() => im.boost, 5f));
        Assert.False(rival.GetComponent<InputManager>().boost);
    }

    [Fact]
    public void AggressiveAiHandsItsPedalsToTheAbilityBehaviour()
    {
        GameObject rival = null;
        Build(0.985f, () =>
        {
            Object.FindObjectsOfType<GlobalVehicle>()[0].currentDifficulty = DifficultyMode.Aggressive;
            rival = Scenes.Car("Rival", "AI", 0.995f);
        });
        AIAbilityBehavior behavior = ai.GetComponent<AIAbilityBehavior>();
        // The test sets brake on the ability behaviour itself. Once the behaviour targets the
        // rival, the car's brake and ability inputs must both be on.
        behavior.brake = true;
        Assert.True(Host.RunUntil(() => behavior.target == rival.transform, 5f));
        Assert.True(im.brake);
        Assert.True(im.ability);
    }

    [Fact]
    public void CarHeldAgainstABarrierReversesAndAStuckCarIsRecovered()
    {
        Build();
        Host.Step(2);
        Transform t = ai.transform;
        // Making the body kinematic keeps the car from moving or pushing the blocks. With the
        // Terrain mound 6 ahead and the TrackBarrier rail 1.2 to its right, the car must choose
        // full reverse within a second.
        ai.GetComponent<Rigidbody>().isKinematic = true;
        Block("Mound", "Terrain", t.position + t.forward * 6f + t.up, new Vector3(6f, 1f, 1f));
        Block("Rail", "TrackBarrier", t.position + t.right * 1.2f + t.up, new Vector3(0.5f, 1f, 2f));
        Assert.True(Host.RunUntil(() => im.throttle == -1f, 1f));

        Build();
        Host.Step(2);
        t = ai.transform;
        // The node is read before the car is blocked, because the recovered car must land exactly
        // on this position.
        Vector3 node = ai.GetComponent<WayPointManager>().nodes[ai.GetComponent<WayPointManager>().currentNode].node.position;
        ai.GetComponent<Rigidbody>().isKinematic = true;
        Block("Mound", "Terrain", t.position + t.forward * 6f + t.up, new Vector3(6f, 1f, 1f));
        Host.Run(1.2f);
        // After 1.2 s blocked, the controller is off and the first throttle wheel is held with
        // infinite brake torque. By 3.6 s later the car must be back at the node.
        Assert.False(ai.GetComponent<CarController>().enabled);
        Assert.Equal(Mathf.Infinity, ai.GetComponent<CarController>().throttleWheels[0].throttleWheel.brakeTorque);
        Host.Run(3.6f);
        Assert.Equal(node, ai.transform.position);
    }

    [Fact]
    public void PidFollowerSteersToTheLineAndPassesItsWaypointsInOrder()
    {
        GameObject car = null;
        Scenes.Race(() =>
        {
            car = Scenes.Car("Follower", "Untagged", 0.02f);
            // The InputManager is switched to AI before the PID controller and the CarAIEngine
            // follower are added to the car.
            car.GetComponent<InputManager>().AI = true;
            PIDController pid = car.AddComponent<PIDController>();
            pid.tau_P = 0.5f;
            pid.tau_D = 0.2f;
            CarAIEngine follower = car.AddComponent<CarAIEngine>();
            follower.path = Scenes.Track.path.transform;
            follower.centerSteerDifference = 2f;
        });
        InputManager input = car.GetComponent<InputManager>();
        CarAIEngine pidEngine = car.GetComponent<CarAIEngine>();
        Host.Run(1f);
        Assert.Equal(1f, input.throttle);
        // One second in, the follower drives at full throttle and its steer is negative.
        Assert.True(input.steer < 0f);
        // Each waypoint, by its trigger or by passing it, moves the aim on to the next one once.
        var aimed = new List<Vector3> { Host.GetField<Vector3>(pidEngine, "currentWaypoint") };
        Assert.True(Host.RunUntil(() =>
        {
            Vector3 wp = Host.GetField<Vector3>(pidEngine, "currentWaypoint");
            if (wp != aimed[aimed.Count - 1]) aimed.Add(wp);
            return aimed.Count == 5;
        }, 40f));
        // The five distinct aims must equal waypoints 1 to 5 in order, which also means the
        // follower starts aimed at waypoint 1, not 0.
        Assert.Equal(Scenes.Track.waypoints.Skip(1).Take(5).Select(w => w.position), aimed);
    }

    [Fact]
    public void PidFollowerCoastsOrBrakesWhenFarOffTheLineAtSpeed()
    {
        GameObject car = null;
        Scenes.Race(() =>
        {
            car = Scenes.Car("Follower", "Untagged", 0.02f);
            car.GetComponent<InputManager>().AI = true;
            car.AddComponent<PIDController>();
            car.AddComponent<CarAIEngine>().path = Scenes.Track.path.transform;
        });
        InputManager input = car.GetComponent<InputManager>();
        Rigidbody rb = car.GetComponent<Rigidbody>();
        Host.Step(2);
        // With the car 20 to the side and moving at 18, the follower must coast: throttle 0 and no
        // brake.
        car.transform.position += car.transform.right * 20f;
        rb.velocity = car.transform.forward * 18f;
        Host.Step(2);
        Assert.Equal(0f, input.throttle);
        Assert.False(input.brake);

        // Another 30 to the side, 50 off in all, at the same speed: now it must also brake.
        car.transform.position += car.transform.right * 30f;
        rb.velocity = car.transform.forward * 18f;
        Host.Step(2);
        Assert.Equal(0f, input.throttle);
        Assert.True(input.brake);
    }
}
