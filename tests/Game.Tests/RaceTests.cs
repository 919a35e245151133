using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class RaceTests
{
    [Fact]
    public void AiRacersDriveTheTrackAndFinish()
    {
        Host.Reset();
        Host.Build(() => RaceScene.BuildRace(), "Race");
        LapManagement laps = GameObject.Find("LapManager").GetComponent<LapManagement>();

        Assert.True(Host.RunUntil(() => laps.finishedRacers.Count == 2, 120f));
        Assert.All(laps.finishedRacers, r => Assert.Equal("AI", r.tag));
        Assert.Equal(new[] { 1, 2 }, laps.finishedRacers.Select(r => r.placement));
    }
}
