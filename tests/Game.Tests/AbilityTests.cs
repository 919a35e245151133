/*
 * Drives a race scene through key presses and stepped frames to check the ability system: the
 * energy pool and the wrapper animation in front of it, each ability generator (booster sap, EMP,
 * offensive particles, grappler hook, mega lazor), and the AI behaviours that press the ability
 * key. Build makes the player's race with a rival at a chosen track progress. It lets a callback
 * add cars or parts in the same pass, then steps two frames before any assertion. The static
 * player, rival and manager fields it sets are shared by every helper and test, so each test calls
 * Build first. Each generator helper switches off the car's own generator and attaches a freshly
 * made one, filling the fields a scene would set and using prefabs for anything spawned on a hit.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Jobs 15-21: ability energy, the ability generators, and the AI's ability behaviours.
public class AbilityTests
{
    /// <summary>
    /// Build reassigns all three on every run. Wrapper also sets manager, because it runs inside
    /// the Build callback before Build assigns it.
    /// </summary>
    static GameObject player, rival;
    static AbilityManager manager;

    /// <summary>
    /// rivalProgress places the rival along the track. rivalTag lets a test tag it, as the Fraug
    /// test does with "AI". more runs in the same callback that makes the rival, so extra cars and
    /// parts can refer to it.
    /// </summary>
    static void Build(System.Action more = null, float rivalProgress = 0.505f, string rivalTag = "Untagged")
    {
        player = Scenes.Race(() =>
        {
            rival = Scenes.Car("Rival", rivalTag, rivalProgress);
            more?.Invoke();
        });
        manager = player.GetComponentInChildren<AbilityManager>();
        Host.Step(2);
    }

    // Puts a generator of its own under the car's ability in place of the one the car came with.
    static T Generator<T>(GameObject car, Vector3 localPosition) where T : AbilityGenerator
    {
        Transform ability = car.GetComponent<CarController>().ability.transform;
        // The car's own Generator child is only switched off, not removed, so the generator added
        // below is the only active one under the ability.
        ability.Find("Generator").gameObject.SetActive(false);
        GameObject go = RaceScene.Make(typeof(T).Name, ability.gameObject);
        go.transform.localPosition = localPosition;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Every test treats 100 as the armor of an untouched car.
    /// </summary>
    static float Armor(GameObject car) => car.GetComponentInChildren<ArmorManager>().GetCurrentPoints();

    /// <summary>
    /// E is the ability key throughout these tests; this holds it for the given run time and then
    /// releases it.
    /// </summary>
    static void Hold(float seconds)
    {
        Host.Press(KeyCode.E);
        Host.Run(seconds);
        Host.Release(KeyCode.E);
    }

    // A wrapper whose StartAction opens it in 0.5 s and whose EndAction closes it in 1 s.
    static Animator Wrapper()
    {
        // Set here because Wrapper runs inside the Build callback, before Build itself gets to
        // assign manager.
        manager = Scenes.Player.GetComponentInChildren<AbilityManager>();
        Animator wrapper = RaceScene.Make("Wrapper", Scenes.Player).AddComponent<Animator>();
        wrapper.transitions.Add(new AnimatorTransition { parameter = "StartAction", state = "OpenBlastDoor", length = 0.5f });
        wrapper.transitions.Add(new AnimatorTransition { parameter = "EndAction", state = "CloseBlastDoor", length = 1f });
        manager.wrapperAnimation = wrapper;
        return wrapper;
    }

    [Fact]
    public void AbilityEnergyDrainsWhileHeldBehindTheWrapperAndRefills()
    {
        Animator wrapper = null;
        GameObject audio = null;
        Build(() =>
        {
            wrapper = Wrapper();
            audio = RaceScene.Make("Hum", manager.gameObject, "AbilityAudio");
            audio.SetActive(false);
        });
        OffensiveAbilityGenerator generator = manager.GetComponentInChildren<OffensiveAbilityGenerator>();
        Host.Press(KeyCode.E);
        Host.Step(2);
        // Two frames into the press the door is opening and StartAction already reads false again.
        // Energy is still full, so nothing drains while the 0.5 s open transition runs.
        Assert.True(wrapper.GetCurrentAnimatorStateInfo(0).IsName("OpenBlastDoor"));
        Assert.False(wrapper.GetBool("StartAction"));
        Assert.Equal(manager.maximum, manager.currentAmount);
        Host.Step(1);
        Assert.True(generator.active);
        Assert.True(audio.activeSelf);
        // consumption and recovery are per second, not per frame.
        float drain = manager.consumption * Time.deltaTime, refill = manager.recovery * Time.deltaTime;
        // Exactly one frame of drain has been taken from the full pool.
        Assert.Equal(manager.maximum - drain, manager.currentAmount);
        Assert.Equal(manager.currentAmount, Scenes.Hud.energy.value);
        // Leaving exactly one frame's worth means the next frame empties the pool to zero. That
        // must switch off the generator and the hum even though E is still held.
        manager.currentAmount = drain;
        Host.Step(2);
        Assert.Equal(0f, manager.currentAmount);
        Assert.False(generator.active);
        Assert.False(audio.activeSelf);

        Host.Release(KeyCode.E);
        Host.Step(2);
        // Refilling from 0 for two frames gives two frames of recovery. Precision 4 allows for
        // float rounding in the sum.
        Assert.Equal(2 * refill, manager.currentAmount, 4);
        Assert.True(wrapper.GetCurrentAnimatorStateInfo(0).IsName("CloseBlastDoor"));
        // Half a frame of recovery short of maximum: one more refill would reach maximum +
        // refill/2, so this checks the amount is capped rather than overshooting.
        manager.currentAmount = manager.maximum - refill / 2f;
        Host.Step(2);
        Assert.Equal(manager.maximum, manager.currentAmount);
    }

    [Fact]
    public void GeneratorLockKeepsTheWrapperOpen()
    {
        Animator wrapper = null;
        Build(() => wrapper = Wrapper());
        manager.GetComponentInChildren<OffensiveAbilityGenerator>().abilityLock = true;
        Hold(0.1f);
        Host.Step(5);
        Assert.True(wrapper.GetCurrentAnimatorStateInfo(0).IsName("OpenBlastDoor"));
    }

    /// <summary>
    /// Set by Sapper to the lightning's particle system, so tests can watch it play and fire hits
    /// from it.
    /// </summary>
    static ParticleSystem lightning;

    /// <summary>
    /// The sap sits 1 above the ability. It gets a glow mesh, on and off materials, looping
    /// generator and lightning sounds, and a lightning effect whose PillagerZapHit places the
    /// Sapper Shock prefab on the car it hits.
    /// </summary>
    static BoosterSap Sapper(GameObject car)
    {
        BoosterSap sap = Generator<BoosterSap>(car, new Vector3(0f, 1f, 0f));
        sap.Generator = RaceScene.Make("Glow", sap.gameObject);
        sap.Generator.AddComponent<MeshRenderer>().material = new Material("Glow");
        sap.GeneratorOff = new Material("GeneratorOff");
        sap.GeneratorOn = new Material("GeneratorOn");
        sap.GeneratorSound = RaceScene.Sound(sap.gameObject, "Generator");
        sap.GeneratorSound.loop = true;
        // The sound starts at the sap's floor pitch; the ramp test expects it still below 1 two
        // frames into a press.
        sap.GeneratorSound.pitch = sap.floorGeneratorSound;
        sap.lightningAudio = RaceScene.Make("LightningAudio", sap.gameObject);
        RaceScene.Sound(sap.lightningAudio, "Lightning").loop = true;
        sap.LightningEffect = RaceScene.Make("Lightning", sap.gameObject);
        lightning = sap.LightningEffect.AddComponent<ParticleSystem>();
        PillagerZapHit zap = sap.LightningEffect.AddComponent<PillagerZapHit>();
        GameObject shock = RaceScene.Make("Sapper Shock");
        shock.AddComponent<ParticleSystem>();
        zap.SapShock = Host.Prefab(shock);
        return sap;
    }

    [Fact]
    public void BoosterSapRampsUpAndArcsAtTheNearestRivalInRange()
    {
        BoosterSap sap = null;
        Build(() => sap = Sapper(Scenes.Player), 0.5f);
        // A step whose sums don't retrace exactly on the way down.
        sap.generatorLightSpeed = 0.7f;
        // 4 to the player's right is within arc range; the rival is moved to 20 later to put it
        // out of range.
        rival.transform.position = player.transform.position + player.transform.right * 4f;
        Host.Press(KeyCode.E);
        Host.Step(2);
        Assert.True(sap.active);
        Assert.Equal(sap.GeneratorOn, sap.Generator.GetComponent<Renderer>().material);
        Assert.True(sap.GeneratorOn.IsKeywordEnabled("_EMISSION"));
        Assert.True(sap.GeneratorSound.isPlaying);
        Assert.True(sap.GeneratorSound.pitch < 1f);
        Assert.False(lightning.isPlaying);
        // The arc is not immediate: lightning starts only after the ramp, within 0.6 s of run
        // time.
        Assert.True(Host.RunUntil(() => lightning.isPlaying, 0.6f));
        Assert.True(sap.lightningAudio.GetComponent<AudioSource>().isPlaying);

        // Out of range, both the lightning and its looping sound must stop within 0.6 s.
        rival.transform.position = player.transform.position + player.transform.right * 20f;
        Host.Run(0.6f);
        Assert.False(lightning.isPlaying);
        Assert.False(sap.lightningAudio.GetComponent<AudioSource>().isPlaying);

        // Once the glow has faded, the next press starts the generator sound again.
        Host.Release(KeyCode.E);
        Host.Run(3f);
        Assert.False(sap.GeneratorSound.isPlaying);
        Host.Press(KeyCode.E);
        Host.Step(2);
        Assert.True(sap.GeneratorSound.isPlaying);
    }

    [Fact]
    public void SapHitsDrainTheRivalRepairTheOwnerAndMoveTheShock()
    {
        BoosterSap sap = null;
        GameObject second = null;
        Build(() =>
        {
            sap = Sapper(Scenes.Player);
            second = Scenes.Car("Second", "Untagged", 0.45f);
        });
        // The player's armor is dropped to 50 so the repair from a hit has room to show.
        player.transform.Find("Armor").GetComponent<PointReservoir>().points = 50f;
        // One hit, with no frame stepped, moves exactly sapDamageRate of armor from the rival to
        // the owner.
        Host.ParticleHit(lightning, rival.transform.Find("Body").gameObject);
        Assert.Equal(100f - sap.sapDamageRate, Armor(rival));
        Assert.Equal(50f + sap.sapDamageRate, Armor(player));
        Host.Step(1);
        Assert.NotNull(rival.transform.Find("Sapper Shock(Clone)"));

        // Hitting the second car takes the shock off the rival within two frames. The shock on the
        // second car is then gone by itself after a further 1.2 s.
        Host.ParticleHit(lightning, second.transform.Find("Body").gameObject);
        Host.Step(2);
        Assert.Null(rival.transform.Find("Sapper Shock(Clone)"));
        Host.Run(1.2f);
        Assert.Null(second.transform.Find("Sapper Shock(Clone)"));

        // A hit on the owner's own body is no target.
        Host.ParticleHit(lightning, player.transform.Find("Body").gameObject);
        Host.Step(1);
        Assert.Null(player.transform.Find("Sapper Shock(Clone)"));
    }

    /// <summary>
    /// damageParticle 0.5 makes a four-particle hit cost 4 × 0.5 = 2 armor. The 0.1 and 0.2
    /// stiffness values are what the rival's front and rear wheels should take while shocked.
    /// </summary>
    static EMPEmitter Emp(GameObject car)
    {
        EMPEmitter emp = Generator<EMPEmitter>(car, new Vector3(0f, 1f, 0f));
        emp.EMPEmitterSystem = emp.gameObject.AddComponent<ParticleSystem>();
        emp.EMPInside = RaceScene.Make("Core", emp.gameObject);
        emp.EMPInside.AddComponent<MeshRenderer>();
        emp.EMPActive = new Material("EMPOn");
        emp.EMPInactive = new Material("EMPOff");
        GameObject shock = RaceScene.Make("EMP Shock");
        shock.AddComponent<ParticleSystem>();
        emp.EMPShock = Host.Prefab(shock);
        emp.frontSideStiffness = 0.1f;
        emp.rearSideStiffness = 0.2f;
        emp.damageParticle = 0.5f;
        return emp;
    }

    [Fact]
    public void EmpHitsDamageAndLoosenTheRivalsWheelsUntilContactEnds()
    {
        EMPEmitter emp = null;
        Build(() => emp = Emp(Scenes.Player));
        Host.Press(KeyCode.E);
        Host.Step(2);
        Assert.True(emp.EMPEmitterSystem.isPlaying);
        Assert.Equal(emp.EMPActive, emp.EMPInside.GetComponent<Renderer>().material);

        CarController wheels = rival.GetComponent<CarController>();
        // Four particles on the owner's own body must cost it nothing.
        Host.ParticleHit(emp.EMPEmitterSystem, player.transform.Find("Body").gameObject, 4);
        Assert.Equal(100f, Armor(player));
        Host.ParticleHit(emp.EMPEmitterSystem, rival.transform.Find("Body").gameObject, 4);
        Assert.Equal(100f - 4 * emp.damageParticle, Armor(rival), 3);
        Host.Run(1f);
        // One second after the hit every throttle wheel uses the custom curve: wheel 0 with the
        // front stiffness 0.1 and wheel 3 with the rear 0.2.
        Assert.All(wheels.throttleWheels, w => Assert.True(w.customCurve));
        Assert.Equal(0.1f, wheels.throttleWheels[0].throttleWheel.sidewaysFriction.stiffness);
        Assert.Equal(0.2f, wheels.throttleWheels[3].throttleWheel.sidewaysFriction.stiffness);
        // A fresh hit 1 s after the first restarts the contact. 2 s later the wheels are still
        // loose and the rival carries only one shock, so hits don't stack shocks. One further
        // second with no hit restores the wheels and removes the shock.
        Host.ParticleHit(emp.EMPEmitterSystem, rival.transform.Find("Body").gameObject);
        Host.Run(2f);
        Assert.All(wheels.throttleWheels, w => Assert.True(w.customCurve));
        Assert.Single(rival.GetComponentsInChildren<Transform>(), t => t.name == "EMP Shock(Clone)");
        Host.Run(1f);
        Assert.All(wheels.throttleWheels, w => Assert.False(w.customCurve));
        Assert.DoesNotContain(rival.GetComponentsInChildren<Transform>(), t => t.name == "EMP Shock(Clone)");
        Assert.NotEqual(0.1f, wheels.throttleWheels[0].throttleWheel.sidewaysFriction.stiffness);
    }

    [Fact]
    public void OffensiveParticlesDamageOtherCarsWithAnImpactOnThem()
    {
        Build();
        OffensiveAbilityGenerator generator = manager.GetComponentInChildren<OffensiveAbilityGenerator>();
        Host.Press(KeyCode.E);
        Host.Step(2);
        Assert.True(generator.GetComponent<ParticleSystem>().isPlaying);
        // Two particles on the rival cost 2 × damage. They leave two AbilityImpact clones on it
        // and play the damageInflicted clip at a point.
        Host.ParticleHit(generator.GetComponent<ParticleSystem>(), rival, 2);
        Assert.Equal(100f - 2 * generator.damage, Armor(rival));
        Assert.Equal(2, rival.GetComponentsInChildren<Transform>().Count(t => t.name == "AbilityImpact(Clone)"));
        Assert.Equal(generator.damageInflicted.clip, Host.ClipsPlayedAtPoint.Last());
        // A hit on the player's own car does no damage.
        Host.ParticleHit(generator.GetComponent<ParticleSystem>(), player);
        Assert.Equal(100f, Armor(player));
        Host.Release(KeyCode.E);
        Host.Step(2);
        Assert.False(generator.GetComponent<ParticleSystem>().isPlaying);
    }

    static GrapplerHook Hook(GameObject car)
    {
        // The hook sits 2.5 ahead of the ability and 1 up.
        GrapplerHook hook = Generator<GrapplerHook>(car, new Vector3(0f, 1f, 2.5f));
        hook.gameObject.AddComponent<LineRenderer>().positionCount = 3;
        hook.grapplerHit = RaceScene.Sound(hook.gameObject, "Clank");
        GameObject point = RaceScene.Make("GrapplePoint");
        point.AddComponent<ConfigurableJoint>();
        hook.grappleTarget = Host.Prefab(point);
        // The grappler test expects the line tip to reach 0.5 × 4 = 2 after four frames of the
        // press.
        hook.speed = 0.5f;
        return hook;
    }

    [Fact]
    public void GrapplerAnchorsToSceneryPullsAndRetracts()
    {
        GrapplerHook hook = null;
        Build(() => hook = Hook(Scenes.Player), 0.45f);
        GameObject pillar = RaceScene.Make("Pillar");
        // A 2 × 4 × 2 box 12 ahead of the player, facing its way, is the scenery the hook must
        // anchor to.
        pillar.transform.SetPositionAndRotation(player.transform.position + player.transform.forward * 12f, player.transform.rotation);
        pillar.AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 2f);
        LineRenderer line = hook.GetComponent<LineRenderer>();
        Host.Press(KeyCode.E);
        Host.Step(4);
        Assert.True(line.enabled);
        Assert.Equal(0.5f * 4, line.GetPosition(2).z, 3);
        Assert.True(Host.RunUntil(() => hook.grappleActive, 2f));
        Assert.False(hook.grappledOpponent);
        // Anchoring to scenery makes exactly one joint, connected to the player's body. The pull
        // then has the player moving faster than 20 along its nose.
        ConfigurableJoint joint = Object.FindObjectsOfType<ConfigurableJoint>().Single();
        Assert.Equal(player.GetComponent<Rigidbody>(), joint.connectedBody);
        Assert.True(hook.grapplerHit.isPlaying);
        Assert.True(Vector3.Dot(player.GetComponent<Rigidbody>().velocity, player.transform.forward) > 20f);

        Host.Release(KeyCode.E);
        Host.Step(2);
        // Release removes the joint within two frames. The line then retracts to the origin and is
        // disabled within 3 s.
        Assert.Empty(Object.FindObjectsOfType<ConfigurableJoint>());
        Assert.True(Host.RunUntil(() => !line.enabled, 3f));
        Assert.Equal(Vector3.zero, line.GetPosition(2));
    }

    [Fact]
    public void GrapplerLinksARivalCarAndPullsItIn()
    {
        GrapplerHook hook = null;
        Build(() => hook = Hook(Scenes.Player), 0.45f);
        rival.transform.SetPositionAndRotation(player.transform.position + player.transform.forward * 10f, player.transform.rotation);
        // The rival is 10 ahead, pulling away at 3 along the player's nose.
        rival.GetComponent<Rigidbody>().velocity = rival.transform.forward * 3f;
        Host.Press(KeyCode.E);
        Assert.True(Host.RunUntil(() => hook.grappleActive, 2f));
        Assert.True(hook.grappledOpponent);
        ConfigurableJoint[] joints = Object.FindObjectsOfType<ConfigurableJoint>();
        // Hooking a car makes two joints, one under each car, each connected to the other's body.
        // The rival's velocity along the player's nose turns from +3 to negative, so it is pulled
        // back.
        Assert.Equal(2, joints.Length);
        Assert.Contains(joints, j => j.connectedBody == rival.GetComponent<Rigidbody>() && j.transform.parent == player.transform);
        Assert.Contains(joints, j => j.connectedBody == player.GetComponent<Rigidbody>() && j.transform.parent == rival.transform);
        Assert.True(Vector3.Dot(rival.GetComponent<Rigidbody>().velocity, player.transform.forward) < 0f);
    }

    // A cannon with lights, two side beams each with a wider second beam, and the main beam.
    static MegaLazor Cannon(GameObject car)
    {
        MegaLazor cannon = Generator<MegaLazor>(car, new Vector3(0f, 1f, 2.5f));
        GameObject go = cannon.gameObject;
        cannon.cannonEnd = RaceScene.Make("CannonEnd", go);
        RaceScene.Make("Glow", cannon.cannonEnd).AddComponent<Light>().intensity = 0f;
        cannon.linePointsContainer = RaceScene.Make("LinePoints", go);
        RaceScene.Make("Point", cannon.linePointsContainer);
        cannon.exitPoint = RaceScene.Make("Exit", go).transform;
        cannon.endContainerPoint = RaceScene.Make("EndContainer", go).transform;
        cannon.endContainerPoint.localPosition = new Vector3(0f, 0f, 3f);
        // Each beam is a three-point line on its own child, offset sideways by x, so the side
        // beams sit 1.5 either side of the main one.
        LineRenderer Beam(string name, GameObject parent, float x)
        {
            GameObject beam = RaceScene.Make(name, parent);
            beam.transform.localPosition = new Vector3(x, 0f, 0f);
            LineRenderer line = beam.AddComponent<LineRenderer>();
            line.positionCount = 3;
            return line;
        }
        cannon.MainLazor = Beam("MainBeam", go, 0f);
        cannon.MainLazor.gameObject.SetActive(false);
        cannon.SideLazors = new[] { Beam("SideL", go, -1.5f), Beam("SideR", go, 1.5f) };
        foreach (LineRenderer side in cannon.SideLazors)
        {
            Beam("Second", side.gameObject, 0f).startWidth = 6f;
            side.gameObject.SetActive(false);
        }
        cannon.MegaLazerSound = RaceScene.Make("MegaSound", go);
        RaceScene.Sound(cannon.MegaLazerSound, "Mega", true);
        // All sound objects start inactive, so tests can read activeSelf to tell which shot was
        // fired.
        cannon.MegaLazerSound.SetActive(false);
        cannon.SmallLazerSound = RaceScene.Make("SmallSound", go);
        RaceScene.Sound(cannon.SmallLazerSound, "Small", true);
        cannon.SmallLazerSound.SetActive(false);

        // The branch prefab has its own line and a ZaldezoLazerBranch with a sound child; the
        // short-charge test finds its clones.
        GameObject branch = RaceScene.Make("LazerBranch");
        branch.AddComponent<LineRenderer>().positionCount = 3;
        branch.AddComponent<ZaldezoLazerBranch>().sound = RaceScene.Make("Sound", branch);
        cannon.lazerBranch = Host.Prefab(branch);
        return cannon;
    }

    /// <summary>
    /// Places car ahead of the player by forward along its nose and right to its side, facing the
    /// same way; the second overload measures from any car.
    /// </summary>
    static void Ahead(GameObject car, float forward, float right) => Ahead(player, car, forward, right);

    static void Ahead(GameObject from, GameObject car, float forward, float right) =>
        car.transform.SetPositionAndRotation(from.transform.position + from.transform.forward * forward + from.transform.right * right, from.transform.rotation);

    [Fact]
    public void ShortChargeFiresSideBeamsThatDamageAndBranchToCarsBeside()
    {
        MegaLazor cannon = null;
        GameObject beside = null, far = null;
        Build(() =>
        {
            cannon = Cannon(Scenes.Player);
            beside = Scenes.Car("Beside", "Untagged", 0.45f);
            far = Scenes.Car("Far", "Untagged", 0.4f);
        }, 0.45f);
        // The rival, 15 ahead and 1.5 left, lies on the left side beam's line. Beside, at 4.5
        // left, is 3 off that beam, so only a branch can reach it.
        Ahead(rival, 15f, -1.5f);
        Ahead(beside, 15f, -4.5f);
        Host.Press(KeyCode.E);
        // A one-second charge is short: side beams only, no main beam, and the cannon's light
        // above 4.
        Host.Run(1f);
        Assert.True(cannon.SideLazors.All(o => o.gameObject.activeSelf));
        Assert.False(cannon.MainLazor.gameObject.activeSelf);
        Assert.True(cannon.cannonEnd.GetComponentInChildren<Light>().intensity > 4f);
        Host.Release(KeyCode.E);
        Host.Step(3);
        Assert.True(cannon.SmallLazerSound.activeSelf);
        // Three frames after release the left beam reaches past 20, and the rival has taken at
        // least two hits of small damage.
        Assert.True(cannon.SideLazors[0].GetPosition(2).z > 20f);
        Assert.True(Armor(rival) <= 100f - 2 * cannon.smallLazorDamage);
        ZaldezoLazerBranch branch = Object.FindObjectsOfType<ZaldezoLazerBranch>().Single();
        Assert.Equal(beside, branch.target);
        // The branch springs from the beam beside its target.
        Assert.InRange(player.transform.InverseTransformPoint(branch.transform.position).z, 12f, 18f);
        // A car 8 past the drawn tip is out of the beam.
        Ahead(far, 2.5f + cannon.SideLazors[0].GetPosition(2).z + 8f, -1.5f);
        Host.Step(2);
        Assert.True(Armor(beside) < 100f);
        Assert.Equal(100f, Armor(far));

        // After five seconds the branch has stopped. The lock lifts within 3 s, and by then
        // branches are destroyed and both side beams are off.
        Host.Run(5f);
        Assert.False(branch.active);
        Assert.True(Host.RunUntil(() => !cannon.abilityLock, 3f));
        Assert.Empty(Object.FindObjectsOfType<ZaldezoLazerBranch>());
        Assert.DoesNotContain(cannon.SideLazors, o => o.gameObject.activeSelf);

        // The next shot is heard again at full volume.
        Hold(1f);
        // Hold(1f) repeats the one-second short charge.
        Host.Step(3);
        Assert.True(cannon.SmallLazerSound.activeSelf);
        Assert.Equal(1f, cannon.SmallLazerSound.GetComponent<AudioSource>().volume);
    }

    [Fact]
    public void LongChargeFiresTheMainBeamForFiveSeconds()
    {
        MegaLazor cannon = null;
        GameObject far = null;
        Build(() =>
        {
            cannon = Cannon(Scenes.Player);
            far = Scenes.Car("Far", "Untagged", 0.4f);
        }, 0.45f);
        // Dead ahead at 25, the rival lies on the main beam's line.
        Ahead(rival, 25f, 0f);
        Host.Press(KeyCode.E);
        // A 3.5 s charge is long: only the main beam comes on.
        Host.Run(3.5f);
        Assert.True(cannon.MainLazor.gameObject.activeSelf);
        Assert.DoesNotContain(cannon.SideLazors, o => o.gameObject.activeSelf);
        Host.Release(KeyCode.E);
        Host.Step(3);
        Assert.True(cannon.MegaLazerSound.activeSelf);
        Assert.True(cannon.MainLazor.GetPosition(2).z > 30f);
        // The main beam drives the rival's armor all the way to 0.
        Assert.Equal(0f, Armor(rival));
        // A car 8 past the drawn tip is out of the beam.
        Ahead(far, 2.5f + cannon.MainLazor.GetPosition(2).z + 8f, 0f);
        Host.Step(2);
        Assert.Equal(100f, Armor(far));
        // Just under five seconds after release the beam is still on; it must go off within the
        // next second, and the lock must lift within 2 s after that.
        Host.Run(4.8f);
        Assert.True(cannon.MainLazor.gameObject.activeSelf);
        Assert.True(Host.RunUntil(() => !cannon.MainLazor.gameObject.activeSelf, 1f));
        Assert.True(Host.RunUntil(() => !cannon.abilityLock, 2f));
    }

    [Fact]
    public void AiBehaviourSwitchesTheAbilityByTypeAndRange()
    {
        GameObject ai = null;
        Build(() =>
        {
            ai = Scenes.Car("Raider", "Untagged", 0.45f);
            ai.GetComponent<InputManager>().AI = true;
            ai.AddComponent<AIAbilityBehavior>();
        }, 0.45f);
        AIAbilityBehavior behavior = ai.GetComponent<AIAbilityBehavior>();
        InputManager im = ai.GetComponent<InputManager>();
        // Each check puts the rival at forward and right from the AI, facing the same way. It
        // gives the AI 12 forward speed, steps two frames and compares the AI's ability input with
        // on.
        void Check(AbilityType type, float forward, float right, bool on)
        {
            behavior.type = type;
            behavior.target = rival.transform;
            rival.transform.SetPositionAndRotation(ai.transform.position + ai.transform.forward * forward + ai.transform.right * right, ai.transform.rotation);
            ai.GetComponent<Rigidbody>().velocity = ai.transform.forward * 12f;
            Host.Step(2);
            Assert.Equal(on, im.ability);
        }
        Check(AbilityType.AOE, 15f, 0f, true);
        Check(AbilityType.Melee, 25f, 0f, false);
        // 2 left at 30 is about 3.8 degrees off the nose, close enough to fire; steer -1 turns
        // toward that side.
        Check(AbilityType.Ranged, 30f, -2f, true);
        Assert.Equal(-1f, behavior.steer);
        // 11 degrees off the nose: it steers toward the target and holds fire.
        Check(AbilityType.Ranged, 30f, 6f, false);
        Assert.Equal(1f, behavior.steer);
        // Only 5 ahead is too close for a ranged ability.
        Check(AbilityType.Ranged, 5f, 0f, false);
        // A leading ability fires at a target 20 behind and holds fire at one 20 ahead.
        Check(AbilityType.Leading, -20f, 2f, true);
        Check(AbilityType.Leading, 20f, 2f, false);
        // A passive ability stays on even with the target 200 away.
        Check(AbilityType.Passive, 200f, 0f, true);

        // A rival pulling away at 30, 40 ahead, is out of AOE range: the AI holds fire and chases
        // with boost and full throttle.
        rival.GetComponent<CarController>().acceleration = 2f;
        rival.GetComponent<Rigidbody>().velocity = rival.transform.forward * 30f;
        Check(AbilityType.AOE, 40f, 0f, false);
        Assert.True(behavior.boost);
        Assert.Equal(1f, behavior.throttle);
        // In range again, the boost is let go.
        Check(AbilityType.AOE, 15f, 0f, true);
        Assert.False(behavior.boost);

        // With no target the ability input drops after one frame.
        behavior.target = null;
        Host.Step(1);
        Assert.False(im.ability);
    }

    [Fact]
    public void FraugCruzerGrapplesATargetAheadThenDrivesAndBoosts()
    {
        GameObject ai = null;
        GrapplerHook hook = null;
        Build(() =>
        {
            // Aggressive difficulty is set on the first GlobalVehicle before the AI car is made.
            Object.FindObjectsOfType<GlobalVehicle>()[0].currentDifficulty = DifficultyMode.Aggressive;
            ai = Scenes.Car("Fraug", "Untagged", 0.45f);
            ai.tag = "AI";
            ai.GetComponent<InputManager>().AI = true;
            CustomFraugCruzerBehavior fraug = ai.AddComponent<CustomFraugCruzerBehavior>();
            hook = fraug.hookScript = Hook(ai);
            ai.GetComponent<VehicleAIAttributes>().abilityType = AbilityType.Custom;
            ai.GetComponent<VehicleAIAttributes>().customBehavior = fraug;
            CarEngine engine = ai.AddComponent<CarEngine>();
            engine.controlContext = ai.GetComponent<CarController>();
            engine.enabled = false;
            RaceScene.JoinCar(ai, Scenes.Track, 0.45f, 0.03f, 32f);
        }, 0.49f, "AI");
        // The player is moved to 400, far from both the AI and the rival.
        player.transform.position = new Vector3(0f, 0f, 400f);
        // 26 degrees off the nose it turns toward the target and holds the hook.
        Vector3 start = rival.transform.position;
        // 12 right at 25 is about 26 degrees off the nose.
        Ahead(ai, rival, 25f, 12f);
        ai.GetComponent<Rigidbody>().velocity = ai.transform.forward * 15f;
        Host.Step(2);
        Assert.False(ai.GetComponent<InputManager>().ability);
        Assert.Equal(1f, ai.GetComponent<InputManager>().steer);
        // Back at its start, the rival must be hooked within 10 s, with boost following within 1 s
        // and full throttle.
        rival.transform.position = start;
        Assert.True(Host.RunUntil(() => hook.grappledOpponent, 10f));
        Assert.True(Host.RunUntil(() => ai.GetComponent<InputManager>().boost, 1f));
        Assert.Equal(1f, ai.GetComponent<InputManager>().throttle);
    }
}
