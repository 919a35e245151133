// The host's part for the tests: race scenes made in code with the example's builders.
using System;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scenes
{
    public static RaceScene.Track Track;
    public static RaceScene.Hud Hud;
    public static GameObject Player;

    // A race scene as the game joins it: track, HUD, managers and the player's car halfway round.
    public static GameObject Race(Action more = null, bool reset = true)
    {
        GameObject player = null;
        if (reset) Host.Reset();
        Host.Build(() =>
        {
            Track = RaceScene.BuildTrack();
            Hud = RaceScene.BuildHud();
            RaceScene.BuildRaceManagers();
            player = Player = RaceScene.BuildCar("Player", "Player");
            RaceScene.JoinCar(player, Track, 0.5f, 0.03f, 32f, Hud);
            more?.Invoke();
        });
        return player;
    }

    // A car of the given tag joined to the track at that progress.
    public static GameObject Car(string name, string tag, float progress)
    {
        GameObject car = RaceScene.BuildCar(name, tag);
        RaceScene.JoinCar(car, Track, progress, 0.03f, 32f);
        return car;
    }

    public static T Get<T>(this GameObject go, string path) where T : Component =>
        go.transform.Find(path).GetComponent<T>();
}
