/*
 * Drives the player's race car through the game's own scene and checks what each control does to
 * wheels, rigidbody, armor, effects, sounds and cameras. Every test first calls Build, which
 * rebuilds the race scene and refills the shared static fields, so no test depends on another's
 * state. Input is simulated by pressing and releasing keys on Host, and time moves either by
 * frames with Host.Step or by seconds with Host.Run. Private fields are set or read through
 * Host.SetField and Host.GetField when no public member shows the state.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Jobs 1-6: the player's car driven by the bound keys, boost, drift, energy, crashes and cameras.
public class PlayerCarTests
{
    /// <summary>
    /// Shared by every test and overwritten on each Build, so a test must call Build before it
    /// reads them.
    /// </summary>
    static GameObject player;
    static CarController car;
    static InputManager im;
    static PointReservoir armor;

    /// <summary>
    /// The optional action runs while the scene is built, which lets a test add objects such as
    /// zones, rivals or cameras before the car starts. The two trailing steps run before any input,
    /// so readings begin from a settled car.
    /// </summary>
    static void Build(System.Action more = null)
    {
        player = Scenes.Race(more);
        car = player.GetComponent<CarController>();
        im = player.GetComponent<InputManager>();
        armor = player.Get<PointReservoir>("Armor");
        Host.Step(2);
    }

    /// <summary>
    /// Keys are released only after the run, so anything read afterwards still shows the values
    /// from the last held frame.
    /// </summary>
    static void Hold(float seconds, params KeyCode[] keys)
    {
        foreach (KeyCode k in keys) Host.Press(k);
        Host.Run(seconds);
        foreach (KeyCode k in keys) Host.Release(k);
    }

    [Fact]
    public void BoundKeysDriveSteerAndBrakeTheCar()
    {
        Build();
        // A nonzero helper value makes the car run its steer helper, so the m_OldRotation check
        // below has something to read.
        Host.SetField(car, "m_SteerHelper", 0.6f);
        Hold(1f, KeyCode.W, KeyCode.D);
        // The steer helper runs each physics step and tracks the car's yaw as of that step.
        float yaw = player.transform.eulerAngles.y;
        // The stored yaw may lag the transform by at most 2 degrees and never lead it, because
        // turning right only increases yaw within a step.
        Assert.InRange(Host.GetField<float>(car, "m_OldRotation"), yaw - 2f, yaw);
        // With W held, every driven wheel gets the full forward torque and no brake torque at the
        // same time.
        Assert.All(car.throttleWheels, w => Assert.Equal(car.maxForwardTorque, w.throttleWheel.motorTorque));
        Assert.All(car.throttleWheels, w => Assert.Equal(0f, w.throttleWheel.brakeTorque));
        Assert.All(car.steeringWheels, w => Assert.Equal(car.maxTurn, w.steerAngle));
        Assert.True(car.currSpeed > 5f);
        Assert.Equal(car.tailLightInactive, car.tailLight.GetComponent<Renderer>().material);
        // A speed in the first band of gearRatio {10, 20, 30, 40} gives pitch speed / 10 + 1.
        Assert.InRange(car.currSpeed, 5f, 10f);
        // For example, a speed of 7 gives a pitch of 7 / 10 + 1 = 1.7, compared to three decimals.
        Assert.Equal(car.currSpeed / 10f + 1f, car.Engine.pitch, 3);

        Hold(1f, KeyCode.Space);
        // Braking torque is the product of the two car settings, applied to every driven wheel,
        // and it also switches the tail light to its active material.
        Assert.All(car.throttleWheels, w => Assert.Equal(car.brakeStrength * car.bAcceleration, w.throttleWheel.brakeTorque));
        Assert.Equal(car.tailLightActive, car.tailLight.GetComponent<Renderer>().material);

        // The car is stopped first so that S gives reverse torque, -0.4 times the forward maximum,
        // instead of braking.
        player.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Hold(0.1f, KeyCode.S);
        Assert.All(car.throttleWheels, w => Assert.Equal(-0.4f * car.maxForwardTorque, w.throttleWheel.motorTorque));
    }

    [Fact]
    public void BoostSpendsArmorPushesTheCarAndShowsTheBooster()
    {
        Build();
        Hold(1f, KeyCode.W);
        // The first build only measures the speed after one second of plain throttle; the car is
        // then rebuilt so the boosted run starts from the same state.
        float plainSpeed = car.currSpeed;
        Build();
        BoosterParticleFX fx = player.GetComponent<BoosterParticleFX>();
        // W and LeftShift are pressed and never released, so the boost stays held for the rest of
        // the test, including the low-armor check.
        Host.Press(KeyCode.W);
        Host.Press(KeyCode.LeftShift);
        Host.Run(1f);
        Assert.True(car.currSpeed > plainSpeed + 1f);
        Assert.Equal(fx.activeBooster, fx.booster.GetComponent<Renderer>().material);
        Assert.True(fx.boostParticles.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(fx.boostParticles.transform.Find("BoosterSound").GetComponent<AudioSource>().isPlaying);
        Assert.True(armor.points < armor.maxPoints);
        // The armor slider must show the same value as the reservoir after spending.
        Assert.Equal(armor.points, car.armorSlider.value);

        float before = armor.points;
        Host.Step(1);
        // One step spends exactly one boosterUsage: for example 80 points with a usage of 0.5
        // leave 79.5.
        Assert.Equal(before - car.boosterUsage, armor.points, 3);

        // At 20 points the held boost must spend nothing over three steps, and the booster
        // material and particles turn off even though both keys are still down.
        armor.points = 20f;
        Host.Step(3);
        Assert.Equal(20f, armor.points);
        Assert.Equal(fx.inactiveBooster, fx.booster.GetComponent<Renderer>().material);
        Assert.False(fx.boostParticles.GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void DriftSwapsFrictionShowsSmokeOnTheSteeredSideAndRestores()
    {
        Build();
        Rigidbody rb = player.GetComponent<Rigidbody>();
        // Index 0 of throttleWheels is used as a front wheel and index 2 as a rear one; the front
        // sideways friction is saved so its return can be checked.
        WheelCollider front = car.throttleWheels[0].throttleWheel, rear = car.throttleWheels[2].throttleWheel;
        WheelFrictionCurve normalFront = front.sidewaysFriction;
        Host.Press(KeyCode.LeftControl);
        Host.Press(KeyCode.D);
        // The car is given 25 m/s forward so the drift starts while it is moving.
        rb.velocity = player.transform.forward * 25f;
        Host.Step(2);
        // Steering right with D shows smoke only on the left side.
        Assert.True(car.driftParticles.Find("Smoke_L").gameObject.activeSelf);
        Assert.False(car.driftParticles.Find("Smoke_R").gameObject.activeSelf);
        Assert.Equal(car.frontSideStiffness, front.sidewaysFriction.stiffness);
        Assert.Equal(car.rearForExtremumSlip, rear.forwardFriction.extremumSlip);
        Assert.Equal(1.6f, rb.angularDrag);

        // Only the drift key is released; D stays held, and the friction, drag and smoke must
        // still return to normal.
        Host.Release(KeyCode.LeftControl);
        Host.Step(2);
        Assert.False(car.driftParticles.Find("Smoke_L").gameObject.activeSelf);
        Assert.Equal(normalFront.stiffness, front.sidewaysFriction.stiffness);
        Assert.True(rb.angularDrag < 1.6f);
        // The drift's end starts the angular reset once, holding traction control off for 3 s.
        Assert.Single(Host.Log, l => l == "Resetting Angular Velocity");
        // wasDrifting stays true while the reset holds, then clears once the log shows it
        // finished.
        Assert.True(Host.GetField<bool>(car, "wasDrifting"));
        Host.Run(3f);
        Assert.Contains("Done Resetting", Host.Log);
        Assert.False(Host.GetField<bool>(car, "wasDrifting"));
    }

    [Fact]
    public void EnergyZoneRechargesArmorWithTheChargeSound()
    {
        GameObject zone = null;
        // The zone is built far from the start at z 300 so the car is not inside it at first; it
        // is moved onto the car afterwards.
        Build(() =>
        {
            zone = RaceScene.Make("EnergyZone", null, "Energy");
            BoxCollider box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(10f, 4f, 10f);
            zone.transform.position = new Vector3(0f, 0f, 300f);
        });
        armor.points = 50f;
        zone.transform.position = player.transform.position;
        // Three steps give two recharges: for example 50 points with a rechargeFactor of 5 become
        // 60.
        Host.Step(3);
        AudioSource charge = player.Get<AudioSource>("ChargeSound");
        Assert.True(charge.isPlaying);
        Assert.Equal(50f + 2 * car.rechargeFactor, armor.points, 3);
        // The pitch comes from the points before the last recharge: with 60 points, factor 5 and
        // maximum 100, it is (60 - 5) / 100 + 1 = 1.55.
        Assert.Equal((armor.points - car.rechargeFactor) / armor.maxPoints + 1f, charge.pitch, 3);
        Assert.Equal(armor.points, car.armorSlider.value);

        // Half a point below the maximum, a recharge must stop at the maximum rather than go past
        // it.
        armor.points = armor.maxPoints - 0.5f;
        Host.Step(2);
        Assert.Equal(armor.maxPoints, armor.points);

        // Leaving the zone turns the charge sound's object off, not just the audio.
        zone.transform.position = new Vector3(0f, 0f, 300f);
        Host.Step(2);
        Assert.False(charge.gameObject.activeSelf);
    }

    [Fact]
    public void CrashingCarsTakeEachOthersKineticDamageWithAnImpactEffect()
    {
        GameObject rival = null;
        Build(() => rival = Scenes.Car("Rival", "Untagged", 0.52f));
        Rigidbody rb = player.GetComponent<Rigidbody>();
        // The rival stands 4.5 ahead and the player moves at 10 m/s, so contact happens within the
        // three steps.
        rival.transform.position = player.transform.position + player.transform.forward * 4.5f;
        rb.velocity = player.transform.forward * 10f;
        Host.Step(3);
        PointReservoir rivalArmor = rival.Get<PointReservoir>("Armor");
        float speedAtHit = 10f;
        // The rival loses between 80% and 100% of 0.5 × mass × 10 / 1000 using the player's mass:
        // with a mass of 1000 that is 4 to 5 points. The lower bound allows for speed lost before
        // contact.
        Assert.InRange(rivalArmor.maxPoints - rivalArmor.points, 0.5f * rb.mass * speedAtHit / 1000f * 0.8f, 0.5f * rb.mass * speedAtHit / 1000f);
        // The player, the one doing the hitting, keeps full armor.
        Assert.Equal(armor.maxPoints, armor.points);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "CrashImpact(Clone)");
    }

    [Fact]
    public void ChaseCamerasFollowBoostBrakeAndSteerAndTheSwitchCycles()
    {
        Camera[] cameras = null;
        CameraSwitch cameraSwitch = null;
        Build(() =>
        {
            // Three cameras are created during the build and handed to the switch in index order,
            // which is the order the switch cycles through.
            cameras = Enumerable.Range(0, 3).Select(i => RaceScene.Make("Cam" + i).AddComponent<Camera>()).ToArray();
            cameraSwitch = RaceScene.Make("Switch").AddComponent<CameraSwitch>();
            cameraSwitch.cameras = cameras;
        });
        GameObject rig = player.transform.Find("CarFollow").gameObject;
        CameraFollow follow = rig.GetComponent<CameraFollow>();
        Hold(1f, KeyCode.W, KeyCode.LeftShift);
        // While boosting, the follow distance's z shrinks by exactly boostDiff; braking at 15 m/s
        // then grows it by brakeDiff.
        Assert.Equal(follow.defaultDistance.z - follow.boostDiff, Host.GetField<Vector3>(follow, "dynamicDistance").z);
        player.GetComponent<Rigidbody>().velocity = player.transform.forward * 15f;
        Host.Press(KeyCode.Space);
        Host.Step(2);
        Assert.Equal(follow.defaultDistance.z + follow.brakeDiff, Host.GetField<Vector3>(follow, "dynamicDistance").z);
        Host.Release(KeyCode.Space);

        Hold(3f, KeyCode.W, KeyCode.D);
        float yaw = rig.transform.localEulerAngles.y;
        // After three seconds of turning right, the rig's local yaw must be 300 to 355, that is 5
        // to 60 degrees to the left of the car's heading.
        Assert.InRange(yaw, 300f, 355f);

        int Active() => cameras.Count(c => c.gameObject.activeSelf);
        Assert.Equal(1, Active());
        Assert.True(cameras[0].gameObject.activeSelf);
        // K from camera 0 goes back and wraps to the last camera, index 2.
        Hold(0.04f, KeyCode.K);
        Assert.True(cameras[2].gameObject.activeSelf);
        Hold(0.04f, KeyCode.L);
        // The step between the two L presses makes the second one a new press; L moves forward, 2
        // to 0 and then 0 to 1, leaving one camera active.
        Host.Step(1);
        Hold(0.04f, KeyCode.L);
        Assert.True(cameras[1].gameObject.activeSelf);
        Assert.Equal(1, Active());
    }
}
