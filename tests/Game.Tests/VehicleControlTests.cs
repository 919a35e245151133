/*
 * Builds a four-wheeled buggy with VehicleControl and its input component, then checks the
 * driving, boost, handbrake, flipping and gear shifting, plus the traction control settings of
 * each wheel. Build makes a fresh scene each time and runs an optional action last, so a test can
 * change the transmission or the wheel list before anything moves. Separate tests make wheel
 * colliders from tire meshes through the private MakeColliders and dent a mesh shell in a crash,
 * calling private methods by reflection. The last test checks what a capsule overlap logs.
 */
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

// Jobs 29-31: VehicleControl driven by its keyboard input, its damage controller, and the capsule
// check.
public class VehicleControlTests
{
    /// <summary>
    /// Overwritten by every Build; shell is set only by the damage test.
    /// </summary>
    static GameObject car;
    static VehicleControl control;
    static Light brakeLight;
    static Mesh shell;

    // A buggy: front wheels steer, rear wheels drive and take the handbrake, all four brake.
    static void Build(System.Action more = null)
    {
        Host.Reset();
        Host.Build(() =>
        {
            RaceScene.BuildTrack();
            car = RaceScene.Make("Buggy");
            car.transform.position = new Vector3(0f, 0f, 150f);
            Rigidbody rb = car.AddComponent<Rigidbody>();
            rb.mass = 1000f;
            control = car.AddComponent<VehicleControl>();
            // Wheel order is FL, FR, BL, BR, so index 0 is front-left, 2 is rear-left and 3 is
            // rear-right; they sit 0.9 to each side, 1.4 forward or back and 0.45 up.
            control.wheels = new[] { "FL", "FR", "BL", "BR" }.Select(name =>
            {
                GameObject wheel = RaceScene.Make(name, car);
                wheel.transform.localPosition = new Vector3(name.EndsWith("L") ? -0.9f : 0.9f, 0.45f, name.StartsWith("F") ? 1.4f : -1.4f);
                WheelCollider collider = wheel.AddComponent<WheelCollider>();
                collider.radius = 0.4f;
                bool front = name.StartsWith("F");
                return new CarWheel { collider = collider, tireObj = RaceScene.Make(name + "Tire", car).transform, steerable = front, motor = !front, brake = true, Ebrake = !front };
            }).ToArray();
            control.EngineOptions.EngineClip = RaceScene.Clip("Engine");
            control.EngineOptions.gearShiftClip = RaceScene.Clip("Shift");
            control.EngineOptions.exhaustFlames = new[] { RaceScene.Make("Exhaust", car).AddComponent<ParticleSystem>() };
            control.EngineOptions.brakeMat = new Material("BrakeLight");
            brakeLight = RaceScene.Make("BrakeLight", car).AddComponent<Light>();
            brakeLight.intensity = 0f;
            control.EngineOptions.BrakeLights = new[] { brakeLight };
            control.BoostControl.boostClip = RaceScene.Clip("Nitro");
            control.BoostControl.boostFlames = new[] { RaceScene.Make("NitroFlame", car).AddComponent<ParticleSystem>() };
            car.AddComponent<VehicleControlInput>();
            // The extra action runs last, after every part is set, so whatever it assigns
            // overrides the defaults above.
            more?.Invoke();
        });
        Host.Step(2);
    }

    static float Motor(int wheel) => control.wheels[wheel].collider.motorTorque;

    [Fact]
    public void KeyboardDrivesSteersBrakesBoostsAndFlipsTheCar()
    {
        Build();
        Rigidbody rb = car.GetComponent<Rigidbody>();
        // Full forward and full right are set on the input axes rather than keys.
        Host.SetAxis("Vertical", 1f);
        Host.SetAxis("Horizontal", 1f);
        Host.Step(3);
        // Only the rear wheel gets maxTorque, and only the front wheel steers, to within half a
        // degree of maxSteer.
        Assert.Equal(control.maxTorque, Motor(2));
        Assert.Equal(0f, Motor(0));
        Assert.InRange(control.wheels[0].collider.steerAngle, control.maxSteer - 0.5f, control.maxSteer);
        Assert.Equal(0f, control.wheels[2].collider.steerAngle);
        Host.Run(1f);
        Assert.True(rb.velocity.magnitude > 3f);
        // The tire object must follow its collider within 0.5 units.
        Assert.True(Vector3.Distance(control.wheels[2].collider.transform.position, control.wheels[2].tireObj.position) < 0.5f);
        // At speed, the front steer angle narrows to between lowestSteer and maxSteer.
        Assert.True(control.wheels[0].collider.steerAngle < control.maxSteer);
        Assert.True(control.wheels[0].collider.steerAngle > control.lowestSteer);

        // At 80 m/s the rear wheel gets no torque at all.
        rb.velocity = car.transform.forward * 80f;
        Host.Step(1);
        Assert.Equal(0f, Motor(2));

        rb.velocity = car.transform.forward * 10f;
        Host.SetAxis("Horizontal", 0f);
        Host.Press(KeyCode.LeftControl);
        Host.Step(5);
        // Boost drains 20 per second from 100: with a deltaTime of 0.02, five steps leave 98.
        Assert.Equal(100f - 5 * 20f * Time.deltaTime, control.boostLeft, 2);
        Assert.True(control.BoostControl.boostFlames[0].isPlaying);
        Host.Release(KeyCode.LeftControl);

        Host.SetButton("Jump", true);
        Host.Step(2);
        // The handbrake gives the rear-right wheel 1.5 times maxBrakeTorque and a sideways
        // stiffness of 0.05, and it turns the brake light on.
        Assert.Equal(1.5f * control.maxBrakeTorque, control.wheels[3].collider.brakeTorque);
        Assert.Equal(0.05f, control.wheels[3].collider.sidewaysFriction.stiffness, 3);
        Assert.True(brakeLight.intensity > 0f);
        Host.SetButton("Jump", false);

        // With a roll of 170 degrees, Tab rights the car to zero roll and lifts it 3 units.
        car.transform.rotation = Quaternion.Euler(0f, 90f, 170f);
        Vector3 before = car.transform.position;
        Host.Press(KeyCode.Tab);
        Host.Step(1);
        Assert.Equal(0f, car.transform.eulerAngles.z, 2);
        Assert.Equal(before.y + 3f, car.transform.position.y, 2);

        // Nitro pushes the car while it drains: speed gained in 10 steps from 10 m/s, with and without.
        float Gain(bool nitro)
        {
            // Each call rebuilds the scene, so both runs start from the same car at 10 m/s.
            Build();
            Host.SetAxis("Vertical", 1f);
            car.GetComponent<Rigidbody>().velocity = car.transform.forward * 10f;
            if (nitro) Host.Press(KeyCode.LeftControl);
            Host.Step(10);
            return car.GetComponent<Rigidbody>().velocity.magnitude - 10f;
        }
        float plainGain = Gain(false), nitroGain = Gain(true);
        Assert.True(nitroGain > plainGain * 1.5f, nitroGain + " vs " + plainGain);
    }

    [Fact]
    public void GearsShiftByKeyInManualAndBySpeedInAutoWithTheEngineSound()
    {
        Build(() => control.Transmission = VehicleControl.GearBox.Manual);
        // RightShift shifts up one gear and LeftShift shifts down one; the 0.2 seconds after each
        // release give the shift time to finish.
        Host.Press(KeyCode.RightShift);
        Host.Step(1);
        Host.Release(KeyCode.RightShift);
        Host.Run(0.2f);
        Assert.Equal(1, control.m_currentGear);
        Host.Press(KeyCode.LeftShift);
        Host.Step(1);
        Host.Release(KeyCode.LeftShift);
        Host.Run(0.2f);
        Assert.Equal(0, control.m_currentGear);

        Build();
        Rigidbody rb = car.GetComponent<Rigidbody>();
        // Idle pitch is read right after the rebuild, before any throttle.
        float idlePitch = control.transform.Find("engineSound").GetComponent<AudioSource>().pitch;
        Host.SetAxis("Vertical", 1f);
        rb.velocity = car.transform.forward * 15f;
        Host.Run(0.5f);
        Assert.True(control.m_currentGear >= 1);
        Assert.True(control.m_engineRPM > control.EngineOptions.IdleRPM);
        Assert.True(control.transform.Find("engineSound").GetComponent<AudioSource>().pitch > idlePitch);

        // A two-wheeler shifts up by speed too.
        Build(() => control.wheels = control.wheels.Skip(2).ToArray());
        // Skip(2) keeps only the rear wheels, BL and BR.
        Host.SetAxis("Vertical", 1f);
        car.GetComponent<Rigidbody>().velocity = car.transform.forward * 15f;
        Host.Run(0.5f);
        Assert.True(control.m_currentGear >= 1);
    }

    [Fact]
    public void TractionControlAndHandbrakeReadEveryWheel()
    {
        // Each wheel has a sideways grip of its own.
        Build(() =>
        {
            // Custom handling with traction control on; each wheel gets stiffness 1 to 4 by index.
            control.CarHandlingType = VehicleControl.Handling.Custom;
            control.tractionControl = true;
            for (int i = 0; i < 4; i++)
                control.wheels[i].collider.sidewaysFriction = new WheelFrictionCurve { extremumSlip = 0.2f, stiffness = i + 1f };
        });
        // Steered front wheels slip while the rear ones grip, so the driven wheels get no torque.
        Host.SetAxis("Vertical", 1f);
        Host.SetAxis("Horizontal", -1f);
        car.GetComponent<Rigidbody>().velocity = car.transform.forward * 10f;
        Host.Step(2);
        Assert.Equal(0f, Motor(2));
        Host.SetAxis("Horizontal", 0f);

        Host.SetButton("Jump", true);
        Host.Step(2);
        Host.SetButton("Jump", false);
        Host.Step(2);
        // After the handbrake is released, each wheel must get back its own stiffness, not a
        // shared one.
        Assert.Equal(new[] { 1f, 2f, 3f, 4f }, control.wheels.Select(w => w.collider.sidewaysFriction.stiffness));
    }

    [Fact]
    public void GeneratedWheelCollidersTakeTheirRadiusFromTheTire()
    {
        Host.Reset();
        VehicleControl kit = null;
        Host.Build(() =>
        {
            // Set up in the editor, so it is not running.
            GameObject go = RaceScene.Make("Kit");
            kit = go.AddComponent<VehicleControl>();
            // The kit is disabled, so no update runs; MakeColliders is then called directly.
            kit.enabled = false;
            GameObject own = RaceScene.Make("OwnTire", go);
            own.transform.localScale = Vector3.one * 0.7f;
            own.AddComponent<MeshRenderer>();
            GameObject mesh = RaceScene.Make("Mesh", RaceScene.Make("NestedTire", go));
            mesh.transform.localScale = Vector3.one * 0.6f;
            mesh.AddComponent<MeshRenderer>();
            kit.wheels = new[] { new CarWheel { tireObj = own.transform }, new CarWheel { tireObj = mesh.transform.parent } };
        });
        typeof(VehicleControl).GetMethod("MakeColliders", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(kit, null);
        // The radius is half the renderer's scale: the own tire at 0.7 gives 0.35, and the nested
        // tire uses its child mesh at 0.6, giving 0.3.
        Assert.Equal(0.35f, kit.wheels[0].collider.radius, 3);
        Assert.Equal(0.3f, kit.wheels[1].collider.radius, 3);
    }

    [Fact]
    public void HardHitDentsTheShellSmokesAndRepairPullsItBack()
    {
        GameObject wall = null;
        Build(() =>
        {
            VehicleDamageController damage = car.AddComponent<VehicleDamageController>();
            GameObject body = RaceScene.Make("Shell", car);
            body.transform.localPosition = new Vector3(0f, 1f, 0f);
            // The shell is a triangle: a nose vertex at z 2 and two rear corners at z -2, at x 1
            // and x -1.
            shell = new Mesh { vertices = new[] { new Vector3(0f, 0f, 2f), new Vector3(1f, 0f, -2f), new Vector3(-1f, 0f, -2f) } };
            body.AddComponent<MeshFilter>().sharedMesh = shell;
            body.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4f);
            damage.DeformMeshes = new[] { body.GetComponent<MeshFilter>() };
            GameObject smoke = RaceScene.Make("EngineSmoke");
            smoke.AddComponent<ParticleSystem>();
            damage.engineSmoke = Host.Prefab(smoke);
            wall = RaceScene.Make("Wall");
            wall.AddComponent<BoxCollider>().size = new Vector3(6f, 4f, 1f);
        });
        MeshFilter filter = car.transform.Find("Shell").GetComponent<MeshFilter>();
        Vector3 nose = filter.mesh.vertices[0];
        // The wall is 3.2 ahead and raised by 1 to the shell's height; at 14 m/s the nose must
        // dent by more than 0.1 within a second.
        wall.transform.position = car.transform.position + car.transform.forward * 3.2f + Vector3.up;
        car.GetComponent<Rigidbody>().velocity = car.transform.forward * 14f;
        Assert.True(Host.RunUntil(() => filter.mesh.vertices[0].z < nose.z - 0.1f, 1f));
        Vector3 dented = filter.mesh.vertices[0];
        // The rear corner far from the wall must keep its original position.
        Assert.Equal(filter.mesh.vertices[1], shell.vertices[1]);
        // The smoke is a single child clone that plays after the hit and stops within 7 seconds.
        ParticleSystem engineSmoke = car.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "EngineSmoke(Clone)");
        Assert.True(engineSmoke.isPlaying);
        Host.Run(7f);
        Assert.False(engineSmoke.isPlaying);

        // Holding Backspace for a second must move the dented nose forward again.
        Host.Press(KeyCode.Backspace);
        Host.Run(1f);
        Assert.True(filter.mesh.vertices[0].z > dented.z);
        Host.Release(KeyCode.Backspace);

        // A hit reported at two points dents the shell at both: the nose and the left rear corner.
        Vector3[] before = filter.mesh.vertices;
        // The impulse points backward, and the contacts sit at the nose and near the left rear
        // corner, which are vertices 0 and 2.
        Collision hit = new Collision
        {
            impulse = new Vector3(0f, 0f, -20000f),
            contacts = new[]
            {
                new ContactPoint { point = car.transform.TransformPoint(new Vector3(0f, 1f, 2f)), normal = -car.transform.forward },
                new ContactPoint { point = car.transform.TransformPoint(new Vector3(-0.8f, 1f, -1.8f)), normal = (car.transform.right + car.transform.forward).normalized }
            }
        };
        // The private collision handler is called directly with this made-up Collision, with no
        // physics involved.
        typeof(VehicleDamageController).GetMethod("OnCollisionEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(car.GetComponent<VehicleDamageController>(), new object[] { hit });
        Assert.NotEqual(before[0], filter.mesh.vertices[0]);
        Assert.NotEqual(before[2], filter.mesh.vertices[2]);
    }

    [Fact]
    public void CapsuleCheckLogsWhatItOverlapsButTheRaceTerrain()
    {
        Host.Reset();
        Host.Build(() =>
        {
            RaceScene.BuildTrack();
            GameObject tester = RaceScene.Make("Tester");
            // The tester's capsule sits right on the crate, while the AtOrigin box is far from it.
            tester.transform.position = new Vector3(50f, 0f, 50f);
            CapsuleCollider capsule = tester.AddComponent<CapsuleCollider>();
            capsule.height = 4f;
            capsule.radius = 1f;
            tester.AddComponent<CapsuleCollisionTest>();
            GameObject crate = RaceScene.Make("Crate");
            crate.transform.position = new Vector3(50f, 0f, 50f);
            crate.AddComponent<BoxCollider>();
            // The lid is a second collider under the crate, offset 1.5 in z, which is why the
            // crate's name shows up twice.
            RaceScene.Make("Lid", crate).AddComponent<BoxCollider>().center = new Vector3(0f, 0f, 1.5f);
            RaceScene.Make("AtOrigin").AddComponent<BoxCollider>();
        });
        Host.Step(1);
        // The capsule is the tester's own, so what lies at the world origin is not logged.
        Assert.Equal(2, Host.Log.Count(l => l == "We have collided with Crate"));
        Assert.DoesNotContain(Host.Log, l => l.Contains("Race001Terrain") || l.Contains("AtOrigin"));
    }
}
