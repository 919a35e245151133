// The host's part of a race: the objects a race scene holds, made in code as a scene file would
// hold them. It holds no game logic; the game's scripts do the racing.
using System.Collections.Generic;
using E7.Introloop;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a complete race scene in code. BuildRace makes the track and the HUD, then builds a
/// player car and AI cars and passes each to Host.Prefab. It hands the resulting prefabs to the
/// race managers, then instantiates each prefab and places the copy on the track through JoinCar.
/// Make, Clip, Sound, Label and Effect are the small factories every builder shares, and every
/// object starts active unless a builder deactivates it. JoinCar reads track.spline, track.path and
/// the HUD widgets, so the track and HUD must exist before any car joins. The managers receive the
/// prefabs, not the placed copies.
/// </summary>
public static class RaceScene
{
    /// <summary>
    /// What BuildTrack makes and JoinCar reads. The waypoints are children of path, kept here in
    /// the order they were made along the spline.
    /// </summary>
    public class Track
    {
        public GameObject ground;
        public GameObject path;
        public BezierSpline spline;
        public List<Transform> waypoints = new List<Transform>();
        public GameObject gate;
    }

    /// <summary>
    /// The HUD widgets that JoinCar wires into the player's car. Other HUD objects are only made
    /// and named, so they are not kept here.
    /// </summary>
    public class Hud
    {
        public GameObject canvas;
        public Text place, lap, speed, time;
        public Slider armor, energy;
    }

    /// <summary>
    /// Without a parent the object sits at the scene root. SetParent with false keeps the local
    /// pose, so a new child starts at its parent's origin. A null tag leaves the default tag.
    /// </summary>
    public static GameObject Make(string name, GameObject parent = null, string tag = null)
    {
        GameObject go = new GameObject(name);
        if (parent) go.transform.SetParent(parent.transform, false);
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>
    /// Makes a mono clip at 44100 Hz. The sample count is the truncated product of seconds and
    /// rate: 1 s gives 44100 samples, and 0.5 s gives 22050, each with a length of exactly that
    /// many seconds.
    /// </summary>
    public static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    /// <summary>
    /// Each source gets its own new clip named after the argument. playOnAwake is off by default,
    /// so callers that want a sound on activation pass true.
    /// </summary>
    public static AudioSource Sound(GameObject go, string clip, bool playOnAwake = false)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = Clip(clip);
        source.playOnAwake = playOnAwake;
        return source;
    }

    public static Text Label(string name, GameObject parent, bool active = true)
    {
        GameObject go = Make(name, parent);
        // The object is deactivated before the Text is added, so a label made inactive holds its
        // component while hidden.
        go.SetActive(active);
        return go.AddComponent<Text>();
    }

    // A prefab of a short effect: particles and a sound.
    public static GameObject Effect(string name)
    {
        GameObject effect = Make(name);
        effect.AddComponent<ParticleSystem>();
        // playOnAwake is true here, so each copy of this prefab sounds as it becomes active.
        Sound(effect, name, true);
        return Host.Prefab(effect);
    }

    /// <summary>
    /// Corner i takes its x, y and z signs from bits 0, 1 and 2 of i. For size (2,1,4), i = 5
    /// (binary 101) gives (1, -0.5, 2). Only vertices are set; the mesh has no triangles.
    /// </summary>
    public static Mesh BoxMesh(Vector3 size)
    {
        List<Vector3> corners = new List<Vector3>();
        for (int i = 0; i < 8; i++)
            corners.Add(Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
        Mesh mesh = new Mesh { name = "Box", vertices = corners.ToArray() };
        mesh.RecalculateBounds();
        return mesh;
    }

    // A closed circular track: four Bezier curves, waypoint triggers along it facing down the track,
    // the finish gate at the first waypoint, and flat ground under it all.
    public static Track BuildTrack(float radius = 100f, int nodeCount = 12)
    {
        Track track = new Track();
        // The ground is a box 4·radius wide (400 for radius 100) and 1 high. Its centre sits at
        // -0.5, so its top face lies at y = 0, the height of the spline.
        track.ground = Make("Race001Terrain", null, "Terrain");
        BoxCollider ground = track.ground.AddComponent<BoxCollider>();
        ground.size = new Vector3(radius * 4f, 1f, radius * 4f);
        ground.center = new Vector3(0f, -0.5f, 0f);

        // Here k = 0.5523·r is the handle length that makes each cubic Bezier quarter follow a
        // circular arc closely; for r = 100, k = 55.23.
        float r = radius, k = radius * 0.5523f;
        track.path = Make("Path");
        track.spline = track.path.AddComponent<BezierSpline>();
        // Thirteen points form four cubic curves that share their end points. The loop runs from
        // (0,0,-r) through (r,0,0), (0,0,r) and (-r,0,0) and back to (0,0,-r), so the loop closes.
        track.spline.points = new[]
        {
            new Vector3(0, 0, -r), new Vector3(k, 0, -r), new Vector3(r, 0, -k), new Vector3(r, 0, 0),
            new Vector3(r, 0, k), new Vector3(k, 0, r), new Vector3(0, 0, r),
            new Vector3(-k, 0, r), new Vector3(-r, 0, k), new Vector3(-r, 0, 0),
            new Vector3(-r, 0, -k), new Vector3(-k, 0, -r), new Vector3(0, 0, -r)
        };
        track.path.AddComponent<Path>();
        // Waypoints sit at equal steps of the spline parameter, i/nodeCount. For 12 nodes that is
        // 0, 1/12, … 11/12, never 1, so no waypoint repeats waypoint 0.
        for (int i = 0; i < nodeCount; i++)
        {
            // Parented to the path object, so the path's children list the waypoints in track
            // order, Waypoint0 first.
            GameObject node = Make("Waypoint" + i, track.path, "Waypoint");
            node.transform.SetPositionAndRotation(track.spline.GetPoint((float)i / nodeCount), Facing(track.spline, (float)i / nodeCount));
            BoxCollider trigger = node.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            // The trigger is 30 wide, 4 high and 1 deep, centred 1 up, so it spans y from -1 to 3.
            // Its thin z axis faces along the track, so cars cross it head on.
            trigger.size = new Vector3(30f, 4f, 1f);
            trigger.center = new Vector3(0f, 1f, 0f);
            track.waypoints.Add(node.transform);
        }

        // The gate copies waypoint 0's pose, so the finish line coincides with the first waypoint.
        // The gate object is tagged Finish, while its trigger child is tagged Zone.
        track.gate = Make("FinishGate", null, "Finish");
        track.gate.transform.SetPositionAndRotation(track.waypoints[0].position, track.waypoints[0].rotation);
        BoxCollider gate = Make("GateTrigger", track.gate, "Zone").AddComponent<BoxCollider>();
        gate.isTrigger = true;
        gate.size = new Vector3(30f, 4f, 1f);
        gate.center = new Vector3(0f, 1f, 0f);
        return track;
    }

    /// <summary>
    /// Takes the direction from a finite difference of 0.001 in t. At t = 0 the second point lies
    /// toward the first handle (k,0,-r), so a car at (0,0,-r) faces +x.
    /// </summary>
    public static Quaternion Facing(BezierSpline spline, float t) =>
        Quaternion.LookRotation(spline.GetPoint(t + 0.001f) - spline.GetPoint(t));

    // The player's HUD, menus and canvases that the racing scripts look up by name.
    public static Hud BuildHud()
    {
        Hud hud = new Hud();
        hud.canvas = Make("PlayerCanvas");
        // rekt and cheatUI exist under the canvas but start hidden.
        Make("rekt", hud.canvas).SetActive(false);
        Make("cheatUI", hud.canvas).SetActive(false);
        hud.place = Label("PlaceText", Make("PlacePanel", hud.canvas));
        hud.lap = Label("LapText", Make("LapPanel", hud.canvas));
        hud.speed = Label("SpeedText", Make("SpeedPanel", hud.canvas));
        // TimeText hangs directly on the canvas, while place, lap and speed each sit inside their
        // own panel.
        hud.time = Label("TimeText", hud.canvas);
        Label("WrongWayGUI", hud.canvas, false);
        Label("FinalLapText", hud.canvas, false);
        Label("FinishedText", hud.canvas, false);
        Label("FinishTimeInfo", hud.canvas, false);
        Label("FinalRank", hud.canvas, false);
        // The menu's components are added before the menu is deactivated, so they exist while it
        // is hidden.
        GameObject finishedMenu = Make("FinishedMenu", hud.canvas);
        Make("VehicleMenu", finishedMenu).AddComponent<Button>();
        finishedMenu.AddComponent<FinishedMenuManagement>();
        finishedMenu.SetActive(false);
        GameObject controls = Make("ControlsMenu", hud.canvas);
        controls.AddComponent<ControlVehicleManagement>();
        // Every button gets a child named Text, so the eight labels are told apart only by their
        // parent button.
        foreach (string button in new[] { "Forward", "Backward", "Left", "Right", "Brake", "Boost", "Drift", "Ability" })
            Label("Text", Make(button + "Button", controls));
        controls.SetActive(false);
        Make("ControlsManager", hud.canvas);
        Make("PauseManager", hud.canvas);
        foreach (string part in new[] { "BoosterContainer", "BoosterLabel", "AbilityContainer", "AbilityLabel" })
            Make(part, hud.canvas);
        hud.armor = Make("ArmorSlider", hud.canvas).AddComponent<Slider>();
        hud.energy = Make("EnergySlider", hud.canvas).AddComponent<Slider>();
        // MenuManager and SpectateSpotHolder sit at the scene root, not under the canvas.
        Make("MenuManager").AddComponent<MenuManagement>();
        GameObject spots = Make("SpectateSpotHolder");
        // The single spectate spot hangs 20 units above the track's centre.
        Make("Spot1", spots).transform.position = new Vector3(0f, 20f, 0f);
        return hud;
    }

    // A car as its prefab holds it: body, wheels, armor, effects, ability, cameras and announcer.
    public static GameObject BuildCar(string name, string tag)
    {
        GameObject car = Make(name, null, tag);
        Rigidbody rb = car.AddComponent<Rigidbody>();
        rb.mass = 1000f;
        rb.drag = 0.4f;
        AudioSource engine = Sound(car, "Engine");
        engine.loop = true;
        InputManager im = car.AddComponent<InputManager>();
        // Only the tag "AI" marks an AI driver; any other tag, Player included, gives a car with
        // AI off.
        im.AI = tag == "AI";
        CarController controller = car.AddComponent<CarController>();
        WayPointManager manager = car.AddComponent<WayPointManager>();
        car.AddComponent<VehicleAIAttributes>();

        GameObject body = Make("Body", car, "CarPiece");
        body.transform.localPosition = new Vector3(0f, 1f, 0f);
        body.AddComponent<MeshFilter>().sharedMesh = BoxMesh(new Vector3(2f, 1f, 4f));
        // The collider and the filter share one Mesh object, the box made by BoxMesh.
        body.AddComponent<MeshCollider>().sharedMesh = body.GetComponent<MeshFilter>().sharedMesh;

        controller.throttleWheels = new List<CarController.WheelBank>();
        controller.steeringWheels = new List<WheelCollider>();
        controller.meshes = new List<GameObject>();
        // The first letter picks front or back (z = ±1.4) and the last letter picks the side (x =
        // ±0.9). FL sits at (-0.9, 0.45, 1.4) and BR at (0.9, 0.45, -1.4).
        foreach (string wheelName in new[] { "FL", "FR", "BL", "BR" })
        {
            GameObject wheel = Make(wheelName, car);
            wheel.transform.localPosition = new Vector3(wheelName.EndsWith("L") ? -0.9f : 0.9f, 0.45f, wheelName.StartsWith("F") ? 1.4f : -1.4f);
            WheelCollider collider = wheel.AddComponent<WheelCollider>();
            collider.radius = 0.4f;
            Make("Dust", wheel).AddComponent<ParticleSystem>();
            // All four wheels are throttle wheels, and only the two front ones steer. meshes
            // receives one empty object per wheel, in the same FL, FR, BL, BR order.
            controller.throttleWheels.Add(new CarController.WheelBank { throttleWheel = collider });
            if (wheelName.StartsWith("F")) controller.steeringWheels.Add(collider);
            controller.meshes.Add(Make(wheelName + "Mesh", car));
        }
        controller.maxForwardTorque = 800f;
        controller.brakeStrength = 800f;
        controller.topSpeed = 60f;
        controller.gearRatio = new[] { 10, 20, 30, 40 };
        controller.boosterThrust = 4000f;
        controller.Engine = engine;
        controller.crashImpact = Effect("CrashImpact");
        // These field names are passed as strings, so the compiler does not check them against
        // CarController.
        Host.SetField(controller, "m_SlipLimit", 0.5f);
        Host.SetField(controller, "m_DownForce", 10f);

        controller.tailLight = Make("TailLight", car);
        controller.tailLight.AddComponent<MeshRenderer>();
        controller.tailLightActive = new Material("TailLightOn");
        controller.tailLightInactive = new Material("TailLightOff");
        GameObject drift = Make("DriftParticles", car);
        controller.driftParticles = drift.transform;
        foreach (string smoke in new[] { "Smoke_L", "Smoke_R" })
        {
            GameObject s = Make(smoke, drift);
            s.AddComponent<ParticleSystem>();
            // Both smoke objects start inactive under DriftParticles, whose transform the
            // controller holds.
            s.SetActive(false);
        }
        GameObject charge = Make("ChargeSound", car);
        // The charge sound plays on awake and loops, but its object starts inactive, so it only
        // sounds once something activates it.
        Sound(charge, "Charge", true).loop = true;
        charge.SetActive(false);

        BoosterParticleFX booster = car.AddComponent<BoosterParticleFX>();
        booster.booster = Make("Booster", car);
        booster.booster.AddComponent<MeshRenderer>();
        booster.activeBooster = new Material("BoosterOn");
        booster.inactiveBooster = new Material("BoosterOff");
        booster.boostParticles = Make("BoostParticles", car);
        booster.boostParticles.AddComponent<ParticleSystem>();
        Sound(Make("BoosterSound", booster.boostParticles), "Booster").loop = true;

        GameObject armor = Make("Armor", car);
        PointReservoir points = armor.AddComponent<PointReservoir>();
        ArmorManager armorManager = armor.AddComponent<ArmorManager>();
        // Points the armor manager at this car's own PointReservoir and WayPointManager.
        Host.SetField(armorManager, "points", points);
        Host.SetField(armorManager, "manager", manager);
        armorManager.recoverEffect = Effect("RecoverEffect");
        // The armor manager and the waypoint manager share one recover-effect prefab.
        manager.recoverEffect = armorManager.recoverEffect;

        GameObject smokeHolder = Make("DamageSmoke", car);
        DamageFX damageFX = smokeHolder.AddComponent<DamageFX>();
        damageFX.minDamage.Add(Make("LightSmoke", smokeHolder).AddComponent<ParticleSystem>());
        damageFX.medDamage.Add(Make("MediumSmoke", smokeHolder).AddComponent<ParticleSystem>());
        damageFX.majorDamage.Add(Make("HeavySmoke", smokeHolder).AddComponent<ParticleSystem>());
        GameObject explosion = Make("Explosion", car);
        explosion.AddComponent<ParticleSystem>();
        explosion.SetActive(false);

        GameObject ability = Make("Ability", car);
        controller.ability = ability;
        AbilityManager abilityManager = ability.AddComponent<AbilityManager>();
        abilityManager.maximum = 100f;
        abilityManager.consumption = 25f;
        abilityManager.recovery = 12.5f;
        // The armor manager also gets this car's ability manager, set by name like the fields
        // above.
        Host.SetField(armorManager, "ability", abilityManager);
        GameObject generatorObject = Make("Generator", ability);
        generatorObject.AddComponent<ParticleSystem>();
        OffensiveAbilityGenerator generator = generatorObject.AddComponent<OffensiveAbilityGenerator>();
        generator.abilityContainer = ability.transform;
        generator.damage = 1f;
        generator.damageInflicted = Sound(generatorObject, "Hit");
        // Like the other effects here, the impact effect is its own prefab, made once per car
        // build.
        generator.impactEffect = Effect("AbilityImpact");

        GameObject follow = Make("CarFollow", car);
        // The follow point sits 2 up on the car, and the camera sits 2 above and 6 behind that
        // point. The camera therefore rides 4 above the car's origin, looking from behind.
        follow.transform.localPosition = new Vector3(0f, 2f, 0f);
        CameraStable stable = follow.AddComponent<CameraStable>();
        stable.IsCar = true;
        stable.TheCar = car;
        GameObject mainCamera = Make("Main Camera", follow);
        mainCamera.transform.localPosition = new Vector3(0f, 2f, -6f);
        CameraFollow cameraFollow = follow.AddComponent<CameraFollow>();
        cameraFollow.im = im;
        cameraFollow.FollowCam = mainCamera.AddComponent<Camera>();
        // The finish camera is added disabled, so at the start the only active camera script is
        // CameraFollow.
        follow.AddComponent<FinishedCamera>().enabled = false;
        GameObject announcer = Make("Announcer", mainCamera);
        Sound(Make("Finished", announcer), "Finished", true);
        // The finished call plays on awake, but its object is hidden right away, so it waits until
        // something shows it.
        announcer.transform.Find("Finished").gameObject.SetActive(false);
        Voice<RandomWrong>(announcer, "WrongWay");
        Voice<RandomRespawn>(announcer, "Respawn");
        Voice<ReturnCourse>(announcer, "ReturnToCourse");
        Voice<RandomFinal>(announcer, "FinalLap");
        armorManager.rektAudio = Voice<RandomRekt>(announcer, "Rekt").gameObject;
        armorManager.cheatAudio = Voice<RandomCheat>(announcer, "Cheat").gameObject;
        // Placement gets four clips, where every other voice gets the default two.
        PlaceAnnouncement placement = Voice<PlaceAnnouncement>(announcer, "Placement", 4);
        manager.placementAudio = placement.gameObject;
        GameObject soundtrack = Make("Soundtrack", mainCamera);
        Make("FinishRace", soundtrack).SetActive(false);
        // The results music is created in code with only a name set.
        manager.raceResults = new IntroloopAudio { name = "RaceResults" };

        if (tag == "AI")
        {
            car.AddComponent<AIAbilityBehavior>();
            CarEngine ai = car.AddComponent<CarEngine>();
            // The AI engine drives through this car's own controller and starts disabled. JoinCar
            // later gives it the path and the walker.
            ai.controlContext = controller;
            ai.enabled = false;
        }
        return car;
    }

    /// <summary>
    /// Clips are named after the voice plus an index: Placement gets Placement0 to Placement3. The
    /// AudioSource is added first, with playOnAwake off.
    /// </summary>
    public static T Voice<T>(GameObject announcer, string name, int clips = 2) where T : AnnouncerVoice
    {
        GameObject go = Make(name, announcer);
        go.AddComponent<AudioSource>().playOnAwake = false;
        T voice = go.AddComponent<T>();
        voice.clips = new AudioClip[clips];
        for (int i = 0; i < clips; i++) voice.clips[i] = Clip(name + i);
        return voice;
    }

    // Joins a car in the scene to the track, its own spline walker and, for the player, the HUD.
    public static SplineWalker JoinCar(GameObject car, Track track, float progress, float walkerLead, float walkerDuration, Hud hud = null)
    {
        // The car goes on the spline at progress, facing along it. The walker starts walkerLead
        // further on, and that value is not wrapped: progress 0.99 with lead 0.03 gives 1.02.
        car.transform.SetPositionAndRotation(track.spline.GetPoint(progress), Facing(track.spline, progress));
        SplineWalker walker = Make(car.name + " Walker").AddComponent<SplineWalker>();
        walker.spline = track.spline;
        walker.duration = walkerDuration;
        walker.progress = progress + walkerLead;
        walker.transform.position = track.spline.GetPoint(walker.progress);

        WayPointManager manager = car.GetComponent<WayPointManager>();
        manager.path = track.path.transform;
        manager.splineWayPoint = walker;
        // Every joined car races a finite two laps.
        manager.maxLap = 2;
        manager.finiteLaps = true;
        CarEngine ai = car.GetComponent<CarEngine>();
        // Only AI cars built by BuildCar carry a CarEngine, so the player's car skips this step.
        if (ai)
        {
            ai.path = track.path.transform;
            ai.splineWayPoint = walker;
        }
        // Only the player passes a HUD. Its place and lap texts, armor and energy sliders and
        // canvas are wired in, and its InputManager starts disabled.
        if (hud != null)
        {
            manager.GUIPlace = hud.place;
            manager.GUILap = hud.lap;
            car.GetComponent<CarController>().armorSlider = hud.armor;
            // This reaches the ability manager through controller.ability, which BuildCar set to
            // the Ability child.
            car.GetComponent<CarController>().ability.GetComponent<AbilityManager>().energySlider = hud.energy;
            car.GetComponentInChildren<ArmorManager>().canvas = hud.canvas;
            car.GetComponent<InputManager>().enabled = false;
        }
        return walker;
    }

    // The managers a race needs: laps and the start, the key bindings and the vehicle roster.
    public static void BuildRaceManagers(params GameObject[] vehiclePrefabs)
    {
        GameObject lapManager = Make("LapManager");
        lapManager.AddComponent<LapManagement>();
        lapManager.AddComponent<EnableDrive>();
        Make("InputBindings").AddComponent<GlobalVehicleInputManagement>();
        GlobalVehicle roster = Make("GlobalVehicle").AddComponent<GlobalVehicle>();
        foreach (GameObject prefab in vehiclePrefabs)
        {
            // Each prefab is added to both lists, so AI cars are selectable as well as the
            // player's car.
            roster.globalVehicles.Add(new GlobalVehicle.VehicleBank { Vehicle = prefab });
            roster.globalSelectableVehicles.Add(new GlobalVehicle.VehicleBank { Vehicle = prefab });
        }
    }

    // One race: a player and AI racers made from their prefabs on a circular track.
    public static void BuildRace(int aiCars = 2)
    {
        Track track = BuildTrack();
        Hud hud = BuildHud();
        // The player's prefab is index 0, which is the only index that receives the HUD in the
        // loop below.
        List<GameObject> prefabs = new List<GameObject> { Host.Prefab(BuildCar("Interceptor", "Player")) };
        for (int i = 1; i <= aiCars; i++) prefabs.Add(Host.Prefab(BuildCar("Raider" + i, "AI")));
        BuildRaceManagers(prefabs.ToArray());
        for (int i = 0; i < prefabs.Count; i++)
        {
            GameObject car = Object.Instantiate(prefabs[i]);
            // Cars line up behind the finish, 0.012 apart in progress: 0.99, 0.978, 0.966 for
            // three cars. Each gets a walker 0.03 ahead with a duration of 32.
            JoinCar(car, track, 0.99f - 0.012f * i, 0.03f, 32f, i == 0 ? hud : null);
            // Even slots move 4 units left and odd slots 4 right, along the car's right vector
            // that JoinCar set from the spline's direction.
            car.transform.position += car.transform.right * (i % 2 == 0 ? -4f : 4f);
        }
    }
}
