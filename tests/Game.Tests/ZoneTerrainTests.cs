/*
 * Tests how zone triggers act on an AI car and how the terrain texture under each wheel changes
 * that wheel. Each test builds a scene through Host or Scenes.Race, steps frames, and moves
 * objects in and out of trigger volumes or on and off the ground. It then checks InputManager
 * flags, CarController acceleration fields, rigidbody drag, wheel friction and dust particles. The
 * static fields are reassigned inside each build callback and read only after that build has run.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Jobs 22-23: booster and power zones on the AI car, and terrain under the wheels.
public class ZoneTerrainTests
{
    /// <summary>
    /// Set by each test's build callback and read once the build has returned.
    /// </summary>
    static GameObject ai;

    /// <summary>
    /// Builds an 8-unit trigger cube parked at z = 400, so it touches nothing until a test moves it
    /// onto a car.
    /// </summary>
    static GameObject Zone<T>(string name) where T : Component
    {
        GameObject zone = RaceScene.Make(name);
        zone.transform.position = new Vector3(0f, 0f, 400f);
        BoxCollider box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * 8f;
        zone.AddComponent<T>();
        return zone;
    }

    [Fact]
    public void BoosterZoneBoostsTheAiCarForItsDuration()
    {
        GameObject zone = null;
        Host.Reset();
        Host.Build(() =>
        {
            Scenes.Track = RaceScene.BuildTrack();
            ai = Scenes.Car("Raider", "AI", 0.6f);
            // Gives the AI car a child named Sensor with a box collider raised one unit.
            RaceScene.Make("Sensor", ai, "AI").AddComponent<BoxCollider>().center = Vector3.up;
            zone = Zone<BoosterZone>("BoosterZone");
            zone.GetComponent<BoosterZone>().duration = 1f;
        });
        Host.Step(2);
        // The zone sits on the AI car for only one frame before it is moved away again.
        zone.transform.position = ai.transform.position;
        Host.Step(1);
        zone.transform.position = new Vector3(0f, 0f, 400f);
        // Boost stays on after the zone has gone, so it runs on a timer rather than on presence:
        // still on after 0.9 s, off once the full 1 s duration has passed.
        Assert.True(ai.GetComponent<InputManager>().boost);
        Host.Run(0.9f);
        Assert.True(ai.GetComponent<InputManager>().boost);
        Host.Run(0.1f);
        Assert.False(ai.GetComponent<InputManager>().boost);
    }

    [Fact]
    public void PowerZoneBrakesAndWeakensTheAiCarWhileAnythingIsInside()
    {
        GameObject zone = null;
        Scenes.Race(() =>
        {
            ai = Scenes.Car("Raider", "AI", 0.6f);
            zone = Zone<PowerZone>("PowerZone");
            zone.GetComponent<PowerZone>().brakingPercent = 0.5f;
            zone.GetComponent<PowerZone>().accelPercent = 0.25f;
        });
        Host.Step(2);
        // The zone is placed on the player, not the AI car, yet the AI car is the one expected to
        // brake.
        zone.transform.position = Scenes.Player.transform.position;
        Host.Step(1);
        CarController car = ai.GetComponent<CarController>();
        Assert.True(ai.GetComponent<InputManager>().brake);
        // The percents are copied straight into bAcceleration and acceleration, and both return to
        // 1 as soon as the zone is empty.
        Assert.Equal(0.5f, car.bAcceleration);
        Assert.Equal(0.25f, car.acceleration);
        zone.transform.position = new Vector3(0f, 0f, 400f);
        Host.Step(1);
        Assert.False(ai.GetComponent<InputManager>().brake);
        Assert.Equal(1f, car.bAcceleration);
        Assert.Equal(1f, car.acceleration);
    }

    static Texture2D grass, mud;
    static TerrainInteractionManager terrainManager;

    // A terrain whose splat map has grass for x < 0 and mud for x >= 0, and a mud bank on the car.
    static GameObject TerrainCar(bool driftBank)
    {
        // Each call rebuilds the race and overwrites grass, mud and terrainManager.
        return Scenes.Race(() =>
        {
            grass = new Texture2D(1, 1) { name = "Grass" };
            mud = new Texture2D(1, 1) { name = "Mud" };
            GameObject ground = RaceScene.Make("Terrain");
            ground.transform.position = new Vector3(-200f, 0f, -200f);
            TerrainData data = new TerrainData { size = new Vector3(400f, 10f, 400f) };
            data.terrainLayers = new[] { new TerrainLayer { diffuseTexture = grass }, new TerrainLayer { diffuseTexture = mud } };
            // In each row of the 2x2 alphamap, column 0 is all grass and column 1 is 0.8 mud.
            // Because the 400-wide terrain is offset by -200, the dominant layer changes at world
            // x = 0.
            data.SetAlphamaps(0, 0, new float[,,] { { { 1f, 0f }, { 0.2f, 0.8f } }, { { 1f, 0f }, { 0.2f, 0.8f } } });
            ground.AddComponent<Terrain>().terrainData = data;

            GameObject car = Scenes.Player;
            car.AddComponent<TerrainTextureDetector>();
            terrainManager = car.AddComponent<TerrainInteractionManager>();
            terrainManager.detector = car.GetComponent<TerrainTextureDetector>();
            // The wheel order here has to match throttleWheels, because the tests refer to wheels
            // by index.
            terrainManager.throttleWheels = car.GetComponent<CarController>().throttleWheels.Select(w => w.throttleWheel).ToArray();
            ParticleSystem dust = RaceScene.Make("MudDust").AddComponent<ParticleSystem>();
            var main = dust.main;
            main.startColor = new Color(0.4f, 0.3f, 0.1f);
            // Only mud has a bank, so wheels on grass are expected to keep their default drag,
            // friction and dust.
            terrainManager.TerrainTextures.Add(new TerrainInteractionManager.TerrainBank
            {
                texture = mud, particlePlay = true, particleEffect = dust, dragAmount = 2f,
                changeFriction = true, changeFrictionDrift = driftBank,
                frontSideStiffness = 0.3f, rearSideStiffness = 0.4f, rearDriftSideStiffness = 0.2f
            });
        });
    }

    [Fact]
    public void EachWheelTakesTheDragFrictionAndDustOfTheTextureUnderIt()
    {
        GameObject car = TerrainCar(false);
        CarController controller = car.GetComponent<CarController>();
        Rigidbody rb = car.GetComponent<Rigidbody>();
        float baseDrag = rb.drag;
        car.transform.position = new Vector3(0f, 0f, 100f);
        rb.velocity = car.transform.forward * 8f;
        // Expected drag is the base plus dragAmount times the share of wheels on mud: 2 of 4
        // wheels times 2 gives an extra 1.
        Host.Step(2);
        // Front wheels are on grass (x < 0), rear wheels on mud; the last rear wheel is the second on mud.
        Assert.Equal(baseDrag + 2f / 4f * 2f, rb.drag, 3);
        Assert.Equal(new[] { false, false, true, true }, controller.throttleWheels.Select(w => w.nonNormalCurve));
        // The rear wheel on mud takes rearSideStiffness 0.4, and the front wheel on grass must not
        // take frontSideStiffness 0.3.
        Assert.Equal(0.4f, controller.throttleWheels[3].throttleWheel.sidewaysFriction.stiffness);
        Assert.NotEqual(0.3f, controller.throttleWheels[0].throttleWheel.sidewaysFriction.stiffness);
        ParticleSystem rearDust = controller.throttleWheels[3].throttleWheel.GetComponentInChildren<ParticleSystem>();
        Assert.True(rearDust.isPlaying);
        Assert.Equal(new Color(0.4f, 0.3f, 0.1f), rearDust.main.startColor.color);
        Assert.False(controller.throttleWheels[0].throttleWheel.GetComponentInChildren<ParticleSystem>().isPlaying);

        // Lifting the car 3 units takes every wheel off the ground, and the test expects drag,
        // dust and the curve flags to return to their defaults.
        car.transform.position += Vector3.up * 3f;
        Host.Step(1);
        Assert.Equal(baseDrag, rb.drag);
        Assert.False(rearDust.isPlaying);
        Assert.All(controller.throttleWheels, w => Assert.False(w.nonNormalCurve));
    }

    [Fact]
    public void DriftBankGivesDriftCurvesAndCustomWheelsKeepTheirs()
    {
        GameObject car = TerrainCar(true);
        CarController controller = car.GetComponent<CarController>();
        car.transform.position = new Vector3(0f, 0f, 100f);
        // While LeftControl is held, the drift bank expects the rear wheel on mud to use
        // rearDriftSideStiffness 0.2 and to show no dust.
        Host.Press(KeyCode.LeftControl);
        Host.Step(2);
        Assert.True(controller.throttleWheels[3].driftCustom);
        Assert.Equal(0.2f, controller.throttleWheels[3].throttleWheel.sidewaysFriction.stiffness);
        Assert.False(controller.throttleWheels[3].throttleWheel.GetComponentInChildren<ParticleSystem>().isPlaying);

        Host.Release(KeyCode.LeftControl);
        // The flags are changed on the local wheel and stored back into the array before the next
        // steps read it.
        CarController.WheelBank wheel = controller.throttleWheels[2];
        wheel.customCurve = true;
        wheel.driftCustom = false;
        controller.throttleWheels[2] = wheel;
        WheelFrictionCurve custom = new WheelFrictionCurve { stiffness = 0.05f };
        // Stiffness 0.05 is set on the collider itself and must survive two steps, because the
        // manager leaves custom wheels alone.
        wheel.throttleWheel.sidewaysFriction = custom;
        Host.Step(2);
        // Off the drift, a drift bank gives its normal curves back; a custom wheel keeps its own.
        Assert.Equal(0.05f, controller.throttleWheels[2].throttleWheel.sidewaysFriction.stiffness);
        Assert.Equal(0.4f, controller.throttleWheels[3].throttleWheel.sidewaysFriction.stiffness);
        Assert.False(controller.throttleWheels[3].driftCustom);
    }
}
