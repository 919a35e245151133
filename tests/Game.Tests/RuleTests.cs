/*
 * Checks the rules other features depend on: armor clamping, spline sampling and nearest-point
 * search, the walker wrapping round the lap, lap manager ordering, projectile cleanup, AI input
 * and word splitting. Each test builds its own race scene before reading anything.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The rules the jobs rest on in the classes the scripts were missing.
public class RuleTests
{
    [Fact]
    public void ArmorPointsStayBetweenZeroAndMaximum()
    {
        GameObject player = Scenes.Race();
        Host.Step(1);
        PointReservoir points = player.transform.Find("Armor").GetComponent<PointReservoir>();
        Assert.Equal(points.maxPoints, points.points);
        // Adding at the maximum keeps the maximum, and deducting more than the whole amount stops
        // at 0.
        points.takeAddition(5f);
        Assert.Equal(points.maxPoints, points.points);
        points.takeDeduction(points.maxPoints + 5f);
        Assert.Equal(0f, points.points);
    }

    [Fact]
    public void SplineSamplesItsNearestPointAndTheWalkerWrapsRoundIt()
    {
        Scenes.Race();
        BezierSpline spline = Scenes.Track.spline;
        // Progress 0 gives (0, 0, -100) and 0.25 gives (100, 0, 0); any progress past 1, such as
        // 1.5, gives the end point.
        Assert.Equal(new Vector3(0f, 0f, -100f), spline.GetPoint(0f));
        Assert.Equal(new Vector3(100f, 0f, 0f), spline.GetPoint(0.25f));
        Assert.Equal(spline.GetPoint(1f), spline.GetPoint(1.5f));
        spline.FindNearestPointTo(new Vector3(0f, 0f, -101f), out float start);
        Assert.Equal(0f, start);
        // The search returns the point and its progress through t: from (-120, 0, 1) it must land
        // exactly on 0.75.
        Vector3 nearest = spline.FindNearestPointTo(new Vector3(-120f, 0f, 1f), out float t, 4f);
        Assert.Equal(0.75f, t);
        Assert.Equal(spline.GetPoint(0.75f), nearest);

        SplineWalker walker = Scenes.Player.GetComponent<WayPointManager>().splineWayPoint;
        // From 0.9999 one step carries the walker past the end and back to 0 to 0.01, and its
        // position is the spline point for its progress.
        walker.progress = 0.9999f;
        Host.Step(1);
        Assert.InRange(walker.progress, 0f, 0.01f);
        Assert.Equal(spline.GetPoint(walker.progress), walker.transform.position);
    }

    [Fact]
    public void LapManagerPlacesFinishedRacersByOrderThenTheRestByProgress()
    {
        GameObject[] cars = null;
        Scenes.Race(() => cars = new[] { 0.2f, 0.3f }.Select(p => Scenes.Car("Car" + p, "Untagged", p)).ToArray());
        Host.Step(1);
        LapManagement laps = GameObject.Find("LapManager").GetComponent<LapManagement>();
        WayPointManager first = cars[0].GetComponent<WayPointManager>(), second = cars[1].GetComponent<WayPointManager>();
        // The second car finishes one step before the first, so it is first in finishedRacers; the
        // still-racing player is placed third.
        second.inRace = false;
        Host.Step(1);
        first.inRace = false;
        Host.Step(1);
        Assert.Equal(new[] { second, first }, laps.finishedRacers);
        Assert.Equal(new[] { 1, 2, 3 }, new[] { second.placement, first.placement, Scenes.Player.GetComponent<WayPointManager>().placement });
    }

    [Fact]
    public void ProjectileWithoutATargetDestroysItself()
    {
        Scenes.Race();
        GameObject shot = RaceScene.Make("Shot");
        shot.AddComponent<Projectile>();
        Host.Step(2);
        // Unity's == treats a destroyed object as null, so this checks the shot removed itself
        // within two steps.
        Assert.True(shot == null);
    }

    [Fact]
    public void AiInputIsLeftToTheAiScripts()
    {
        GameObject player = Scenes.Race();
        InputManager im = player.GetComponent<InputManager>();
        Host.Step(1);
        // While AI is set, the held W key must not change the throttle; once cleared, W gives full
        // throttle 1.
        im.AI = true;
        im.throttle = 0.5f;
        Host.Press(KeyCode.W);
        Host.Step(2);
        Assert.Equal(0.5f, im.throttle);
        im.AI = false;
        Host.Step(1);
        Assert.Equal(1f, im.throttle);
    }

    [Fact]
    public void WordsAreSeparatedBeforeEachInnerCapital()
    {
        // A space goes before every capital that is not the first character, even after "(".
        Assert.Equal("Mega Truck( Clone)", StringComponents.ConvertSeparateWords("MegaTruck(Clone)"));
        Assert.Equal("Raider", StringComponents.ConvertSeparateWords("Raider"));
    }
}
