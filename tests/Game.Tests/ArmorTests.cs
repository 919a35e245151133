/*
 * Tests the player car's armor and the systems that depend on it: damage and repair, wrecking and
 * respawning, damage smoke, the HUD armor tint, the cheater punishment and trackside turrets.
 * Build creates the race through Scenes.Race with optional setup in the same build. It caches the
 * player's ArmorManager and that object's PointReservoir, then steps two frames before a test
 * acts. Tests change armor points directly or through TakeDamage, move the clock on and check the
 * scene: which pieces are active, where the car stands and what the HUD canvas shows. Turret
 * assembles the rig the turret tests share.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 12-14: armor, wrecks and respawns, damage smoke, the cheat penalty and turrets.
public class ArmorTests
{
    /// <summary>
    /// Set by Build and replaced by each later Build. points is the reservoir on the armor object,
    /// which the slider and smoke follow in the tests below.
    /// </summary>
    static GameObject player;
    static ArmorManager armor;
    static PointReservoir points;

    static void Build(System.Action more = null)
    {
        player = Scenes.Race(more);
        armor = player.GetComponentInChildren<ArmorManager>();
        points = armor.GetComponent<PointReservoir>();
        // Two frames let the scene start before a test changes armor or reads fields such as the
        // armor slider.
        Host.Step(2);
    }

    /// <summary>
    /// Finds a direct child of the HUD canvas by name, such as rekt or cheatUI, so a test can check
    /// whether that screen is shown.
    /// </summary>
    static GameObject Canvas(string child) => Scenes.Hud.canvas.transform.Find(child).gameObject;

    [Fact]
    public void WreckedPlayerExplodesAndRespawnsAtItsNodeWithFullArmor()
    {
        Build();
        Slider slider = player.GetComponent<CarController>().armorSlider;
        // 30 damage leaves 70, and the slider shows the same. Restoring 10 brings the slider to
        // 80.
        armor.TakeDamage(30f);
        Assert.Equal(70f, points.points);
        Assert.Equal(70f, slider.value);
        armor.ReplenishArmor(10f);
        Assert.Equal(80f, slider.value);

        WayPointManager manager = player.GetComponent<WayPointManager>();
        AbilityManager ability = player.GetComponentInChildren<AbilityManager>();
        // The ability is drained to 5 and the car given speed, so the respawn's reset of both can
        // be seen.
        ability.currentAmount = 5f;
        player.GetComponent<Rigidbody>().velocity = player.transform.forward * 10f;
        // Read before the wreck, because the car must respawn on the node that was current when it
        // was wrecked.
        Vector3 node = manager.nodes[manager.currentNode].node.position;
        // 100 damage clears the 80 left. One frame later the car must be stopped, disabled, hidden
        // and exploding, with the wreck sound playing.
        armor.TakeDamage(100f);
        Host.Step(1);
        Assert.Equal(Vector3.zero, player.GetComponent<Rigidbody>().velocity);
        Assert.False(player.GetComponent<CarController>().enabled);
        Assert.False(player.transform.Find("Body").gameObject.activeSelf);
        Assert.True(player.transform.Find("Explosion").gameObject.activeSelf);
        Assert.True(armor.rektAudio.GetComponent<RandomRekt>().isPlaying);
        // The rekt screen does not appear at once, only within the next second.
        Assert.False(Canvas("rekt").activeSelf);
        Host.Run(1f);
        Assert.True(Canvas("rekt").activeSelf);

        // About 3.5 s after the wreck the car must sit on its node facing its walker, which lies
        // ahead with x near 0. Armor and ability must be full, controls on, the body back, and the
        // explosion and rekt screen gone.
        Host.Run(2.5f);
        Assert.Equal(node, player.transform.position);
        Vector3 walker = player.transform.InverseTransformPoint(manager.splineWayPoint.transform.position);
        Assert.True(walker.z > 0f && Mathf.Abs(walker.x) < 0.01f);
        Assert.Equal(points.maxPoints, points.points);
        Assert.Equal(ability.maximum, ability.currentAmount);
        Assert.True(player.GetComponent<CarController>().enabled);
        Assert.True(player.GetComponent<InputManager>().enabled);
        Assert.True(player.transform.Find("Body").gameObject.activeSelf);
        Assert.False(player.transform.Find("Explosion").gameObject.activeSelf);
        Assert.False(Canvas("rekt").activeSelf);
    }

    [Fact]
    public void WreckedCarWithoutInputManagerRespawnsAtItsNode()
    {
        GameObject dummy = null;
        ArmorManager dummyArmor = null;
        Build(() =>
        {
            // Builds a car by hand with no InputManager or CarController, only the pieces a wreck
            // touches, named like those of a full car.
            dummy = RaceScene.Make("Dummy");
            dummy.AddComponent<Rigidbody>();
            dummy.AddComponent<AudioSource>();
            WayPointManager manager = dummy.AddComponent<WayPointManager>();
            RaceScene.Make("Body", dummy, "CarPiece");
            RaceScene.Make("DamageSmoke", dummy).AddComponent<DamageFX>();
            RaceScene.Make("Explosion", dummy).SetActive(false);
            GameObject armorObject = RaceScene.Make("Armor", dummy);
            dummyArmor = armorObject.AddComponent<ArmorManager>();
            // points, manager and ability are filled through Host.SetField, the tests' way to set
            // fields they cannot assign directly.
            Host.SetField(dummyArmor, "points", armorObject.AddComponent<PointReservoir>());
            Host.SetField(dummyArmor, "manager", manager);
            Host.SetField(dummyArmor, "ability", RaceScene.Make("Ability", dummy).AddComponent<AbilityManager>());
            dummyArmor.recoverEffect = RaceScene.Effect("RecoverEffect");
            RaceScene.JoinCar(dummy, Scenes.Track, 0.6f, 0.03f, 32f);
        });
        dummyArmor.TakeDamage(200f);
        Host.Step(1);
        Assert.False(dummy.transform.Find("Body").gameObject.activeSelf);
        Host.Run(3.6f);
        // Even without input to switch off, this car must respawn at waypoint 0's position with
        // its body back and full armor.
        Assert.Equal(Scenes.Track.waypoints[0].position, dummy.transform.position);
        Assert.True(dummy.transform.Find("Body").gameObject.activeSelf);
        Assert.Equal(dummyArmor.GetMaxPoints(), dummyArmor.GetCurrentPoints());
    }

    [Fact]
    public void WithoutRespawnAWreckIsHiddenAndOnlyAnAiCarIsDestroyed()
    {
        GameObject ai = null;
        Build(() => ai = Scenes.Car("Raider", "AI", 0.6f));
        ArmorManager aiArmor = ai.GetComponentInChildren<ArmorManager>();
        // respawn is switched off on both cars through Host.SetField before each takes 200 damage.
        Host.SetField(aiArmor, "respawn", false);
        Host.SetField(armor, "respawn", false);
        aiArmor.TakeDamage(200f);
        armor.TakeDamage(200f);
        Host.Step(1);
        Assert.False(ai.transform.Find("Body").gameObject.activeSelf);
        Assert.True(ai.transform.Find("Armor").gameObject.activeSelf);
        Assert.True(ai.transform.Find("Explosion").gameObject.activeSelf);
        // After 2.5 s only the AI car is destroyed, which is why it compares equal to null, while
        // the player remains.
        Host.Run(2.5f);
        Assert.True(ai == null);
        Assert.False(player == null);
        // The destroyed racer is dropped from the race: neither placed nor handed on.
        Host.Step(1);
        // One frame later the lap manager's racers hold only the player, who is placed first and
        // stays hidden.
        Assert.Equal(new[] { player.GetComponent<WayPointManager>() }, Object.FindObjectsOfType<LapManagement>()[0].racers);
        Assert.Equal(1, player.GetComponent<WayPointManager>().placement);
        Assert.False(player.transform.Find("Body").gameObject.activeSelf);
    }

    [Fact]
    public void DamageSmokeTiersFollowTheArmorAndStopWhileRespawning()
    {
        Build();
        DamageFX fx = player.transform.Find("DamageSmoke").GetComponent<DamageFX>();
        // Reads the first system of each tier (minor, medium, major) as one array for comparison.
        bool[] Playing() => new[] { fx.minDamage[0].isPlaying, fx.medDamage[0].isPlaying, fx.majorDamage[0].isPlaying };
        // Three frames after each change: 40 runs the minor tier only, 20 adds medium and 10 adds
        // major. Going back to 40 stops the upper two, and 100 stops all three.
        points.points = 40f;
        Host.Step(3);
        Assert.Equal(new[] { true, false, false }, Playing());
        points.points = 20f;
        Host.Step(3);
        Assert.Equal(new[] { true, true, false }, Playing());
        points.points = 10f;
        Host.Step(3);
        Assert.Equal(new[] { true, true, true }, Playing());
        points.points = 40f;
        Host.Step(3);
        Assert.Equal(new[] { true, false, false }, Playing());
        points.points = 100f;
        Host.Step(3);
        Assert.Equal(new[] { false, false, false }, Playing());

        points.points = 10f;
        // StopAllParticleSystems keeps every tier off for its 1 s even at 10 armor. Afterwards all
        // three tiers for 10 play again.
        fx.StartCoroutine(fx.StopAllParticleSystems(1f));
        Host.Step(3);
        Assert.Equal(new[] { false, false, false }, Playing());
        Host.Run(1f);
        Assert.Equal(new[] { true, true, true }, Playing());
    }

    [Fact]
    public void ArmorSliderTintsItsFillByTheArmorRatio()
    {
        Image fill = null;
        Build(() =>
        {
            ArmorSlider tint = Scenes.Hud.armor.gameObject.AddComponent<ArmorSlider>();
            tint.armor = Scenes.Hud.armor;
            fill = RaceScene.Make("Fill", Scenes.Hud.armor.gameObject).AddComponent<Image>();
            Host.SetField(tint, "fill", fill);
            Host.SetField(tint, "fullColor", new Color(0f, 1f, 0f));
            Host.SetField(tint, "lowColor", new Color(1f, 0f, 0f));
            Host.SetField(tint, "lerpColors", true);
        });
        // 25 damage leaves 75 of 100, a ratio of 0.75. Blending from red (low) to green (full) by
        // 0.75 gives r = 1 - 0.75 = 0.25, g = 0.75 and b = 0.
        armor.TakeDamage(25f);
        Host.Step(1);
        Assert.Equal(new Color(0.25f, 0.75f, 0f), fill.color);
    }

    [Fact]
    public void CheaterIsShotFromAboveWreckedAndSentBackOnTheSpline()
    {
        Build(() =>
        {
            // The punishing shot is a 150-damage projectile turned into a prefab. The zone is a
            // 10-wide trigger box parked at 500 on every axis until the test moves it onto the
            // car.
            GameObject shot = RaceScene.Make("PunishShot");
            Projectile projectile = shot.AddComponent<Projectile>();
            projectile.damage = 150f;
            projectile.impactEffect = RaceScene.Effect("ShotImpact");
            GameObject zone = RaceScene.Make("CheaterZone");
            BoxCollider box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * 10f;
            zone.AddComponent<CheaterZone>().punishProjectile = Host.Prefab(shot);
            zone.transform.position = Vector3.one * 500f;
        });
        WayPointManager manager = player.GetComponent<WayPointManager>();
        // gateCross and overallProgress are set as if the car were mid-race, so the punishment can
        // be seen taking one gate away (2 to 1).
        manager.gateCross = 2;
        manager.overallProgress = 1.5f;
        GameObject.Find("CheaterZone").transform.position = player.transform.position;
        Host.Step(2);
        Projectile punish = Object.FindObjectsOfType<Projectile>().Single();
        // Exactly one shot appears, 75 to 80 above the car, and the armor marks the car as
        // cheating. The zone is then moved away before the shot lands.
        Assert.InRange(punish.transform.position.y - player.transform.position.y, 75f, 80f);
        Assert.True(armor.wasCheating);
        GameObject.Find("CheaterZone").transform.position = Vector3.one * 500f;

        // Waits until the shot has drained the armor or the body is hidden. A frame later the
        // projectile is gone and a single impact effect clone remains.
        Assert.True(Host.RunUntil(() => points.points <= 0f || !player.transform.Find("Body").gameObject.activeSelf, 3f));
        Host.Step(1);
        Assert.Empty(Object.FindObjectsOfType<Projectile>());
        Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "ShotImpact(Clone)");
        Assert.Equal(1, manager.gateCross);
        Assert.True(armor.cheatAudio.GetComponent<RandomCheat>().isPlaying);
        // The cheat screen appears within another second. By 2.6 s later the car stands on the
        // spline at 0.975, no longer marked as cheating, with the screen hidden.
        Host.Run(1f);
        Assert.True(Canvas("cheatUI").activeSelf);
        Host.Run(2.6f);
        Assert.Equal(Scenes.Track.spline.GetPoint(0.975f), player.transform.position);
        Assert.False(armor.wasCheating);
        Assert.False(Canvas("cheatUI").activeSelf);
    }

    // A turret beside the track: a base turning about y, a head and two guns with muzzle, flash and
    // animation, shooting projectiles.
    static GameObject Turret(Vector3 position)
    {
        GameObject turret = RaceScene.Make("Turret");
        turret.transform.position = position;
        // Mass 2000 and a 2 by 3 by 2 box; this is the body the ramming test drives into.
        Rigidbody body = turret.AddComponent<Rigidbody>();
        body.mass = 2000f;
        turret.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 2f);
        Turret script = turret.AddComponent<Turret>();
        script.range = 60f;
        // The range of 60 limits which cars are targeted. The out-of-range test puts the car 65
        // away.
        script.path = Scenes.Track.path.GetComponent<Path>();
        script.pathThreshold = 20f;
        script.partToRotate = RaceScene.Make("Base", turret).transform;
        script.partToRotateX = RaceScene.Make("Head", script.partToRotate.gameObject).transform;
        script.partToRotateX.localPosition = new Vector3(0f, 4f, 0f);
        script.Barrels = RaceScene.Make("Barrels", script.partToRotateX.gameObject).transform;
        // Each side gets a gun with an Animation, a Muzzle with a sound, an inactive BarrelFlash
        // and a Barrel transform stored as barrelL or barrelR. The turret test finds them under
        // Base/Head/Barrels.
        foreach (string side in new[] { "L", "R" })
        {
            GameObject gun = RaceScene.Make("Gun" + side, script.Barrels.gameObject);
            gun.AddComponent<Animation>();
            RaceScene.Sound(RaceScene.Make("Muzzle", gun), "Shot" + side);
            RaceScene.Make("BarrelFlash", gun).SetActive(false);
            Transform barrel = RaceScene.Make("Barrel" + side, gun).transform;
            if (side == "L") script.barrelL = barrel; else script.barrelR = barrel;
        }
        GameObject shot = RaceScene.Make("TurretShot");
        Projectile projectile = shot.AddComponent<Projectile>();
        projectile.damage = 5f;
        projectile.impactEffect = RaceScene.Effect("ShotImpact");
        // Turret shots deal 5 damage, so armor dropping more than 5 below maximum takes more than
        // one hit.
        script.projectile = Host.Prefab(shot);
        return turret;
    }

    [Fact]
    public void TurretFiresAlternateVolleysAtTheNearestCarOffThePath()
    {
        GameObject turret = null;
        Build(() => turret = Turret(new Vector3(0f, 0f, 150f)));
        Host.Run(1f);
        Assert.Empty(Object.FindObjectsOfType<Projectile>());

        // The first second has no shots. The car is then put 15 from the turret along -z, well
        // inside the range of 60.
        player.transform.position = new Vector3(0f, 0f, 135f);
        Host.Run(0.55f);
        Transform guns = turret.transform.Find("Base/Head/Barrels");
        // Within 0.55 s a barrel flash shows and the left gun animates and sounds. The right
        // muzzle must sound within 0.2 s more, so the guns take turns.
        Assert.True(guns.Find("GunL/BarrelFlash").gameObject.activeSelf || guns.Find("GunR/BarrelFlash").gameObject.activeSelf);
        Assert.True(guns.Find("GunL").GetComponent<Animation>().isPlaying);
        Assert.True(guns.Find("GunL/Muzzle").GetComponent<AudioSource>().isPlaying);
        Assert.True(Host.RunUntil(() => guns.Find("GunR/Muzzle").GetComponent<AudioSource>().isPlaying, 0.2f));
        Assert.True(player.GetComponentInChildren<ReturnCourse>().isPlaying);
        // The car lies toward -z from the turret, so the base's yaw must fall between 90 and 270
        // degrees.
        float yaw = turret.transform.Find("Base").eulerAngles.y;
        Assert.True(yaw > 90f && yaw < 270f);
        Assert.True(Host.RunUntil(() => points.points < points.maxPoints - 5f, 2f));
    }

    [Fact]
    public void TurretIgnoresCarsOutOfRangeOrWrecked()
    {
        Build(() => Turret(new Vector3(0f, 0f, 150f)));
        // 215 on z is 65 from the turret at 150, beyond its range of 60.
        player.transform.position = new Vector3(0f, 0f, 215f);
        Host.Run(1f);
        Assert.Empty(Object.FindObjectsOfType<Projectile>());

        // Back in range at 15 but wrecked with respawn off, the car must still draw no shots.
        player.transform.position = new Vector3(0f, 0f, 135f);
        Host.SetField(armor, "respawn", false);
        points.points = 0f;
        Host.Run(1f);
        Assert.Empty(Object.FindObjectsOfType<Projectile>());
    }

    [Fact]
    public void TurretSwingsBackToRestWhenItsTargetIsWreckedCloseBy()
    {
        GameObject turret = null;
        Build(() => turret = Turret(new Vector3(0f, 0f, 150f)));
        // The car stands 8.4 from the turret. Once a shot exists it is wrecked without respawn,
        // and 3 s later the base must be within 1 degree of zero yaw.
        player.transform.position = new Vector3(0f, 0f, 141.6f);
        Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<Projectile>().Length > 0, 1f));
        Host.SetField(armor, "respawn", false);
        armor.TakeDamage(200f);
        Host.Run(3f);
        Assert.InRange(turret.transform.Find("Base").localEulerAngles.y, 0f, 1f);
    }

    [Fact]
    public void CarRammingTheTurretLosesItsKineticEnergyOverAThousandInArmor()
    {
        GameObject turret = null;
        Build(() => turret = Turret(new Vector3(0f, 0f, 300f)));
        // Off the ground and without drag nothing slows the car before it hits.
        player.transform.position += Vector3.up * 3f;
        player.GetComponent<Rigidbody>().drag = 0f;
        turret.transform.position = player.transform.position + player.transform.forward * 4f;
        player.GetComponent<Rigidbody>().velocity = player.transform.forward * 5f;
        Assert.True(Host.RunUntil(() => points.points < points.maxPoints, 1f));
        // The armor loss must be 0.5 × 1000 × 5 × 5 / 1000 = 12.5 to two decimals, with 1000 as
        // the car's mass and 5 as its impact speed.
        Assert.Equal(points.maxPoints - 0.5f * 1000f * 5f * 5f / 1000f, points.points, 2);
    }

    [Fact]
    public void TurretOnARotatedBasePitchesUpTowardACarSlightlyAbove()
    {
        GameObject turret = null;
        // The turret stands 1 below the car and 20 behind it on the world's z axis.
        Build(() => turret = Turret(new Vector3(0f, -1f, 120f)));
        turret.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        player.transform.position = new Vector3(0f, 0f, 100f);
        // 2.86 degrees up; the head closes in on it at the turn speed whichever way the base faced.
        Host.Run(0.4f);
        float pitch = turret.transform.Find("Base/Head").localEulerAngles.x;
        // localEulerAngles.x comes back between 0 and 360, so values above 180 are shifted below
        // zero. Pitching up is negative x rotation, so about -2.86 is expected, the angle whose
        // tangent is 1/20.
        Assert.InRange(pitch > 180f ? pitch - 360f : pitch, -2.95f, -2.75f);
    }
}
