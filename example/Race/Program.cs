// The start: does the engine's part for one race. It builds the race scene, presses the player's
// keys from a short script, runs the frames until the race is over or the time cap, and prints the
// racers once a simulated second, then the finish order.
using System;
using System.Linq;
using StandIn;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host.Reset();
        Host.Build(() => RaceScene.BuildRace(), "Race");
        LapManagement laps = GameObject.Find("LapManager").GetComponent<LapManagement>();

        // The player's script: full throttle with a short boost, then off the throttle.
        var script = new (float at, KeyCode key, bool down)[]
        {
            (0.5f, KeyCode.W, true), (2f, KeyCode.LeftShift, true), (3f, KeyCode.LeftShift, false), (6f, KeyCode.W, false), (6f, KeyCode.Space, true)
        };

        const float timeCap = 150f;
        for (int second = 1; second <= timeCap; second++)
        {
            foreach (var press in script.Where(p => p.at > second - 1 && p.at <= second))
            {
                Host.Run(press.at - Time.time);
                if (press.down) Host.Press(press.key); else Host.Release(press.key);
            }
            Host.Run(second - Time.time);
            Console.WriteLine($"t={Time.time,5:F1}s");
            foreach (WayPointManager racer in laps.racers.Concat(laps.finishedRacers))
            {
                Console.WriteLine($"  {racer.name,-20} node {racer.currentNode,2}  lap {Host.GetField<int>(racer, "lap")}  progress {racer.overallProgress,6:F3}  place {racer.placement}  speed {racer.GetComponent<CarController>().currSpeed,5:F1}  armor {racer.GetComponentInChildren<ArmorManager>().GetCurrentPoints(),5:F1}");
            }
            if (laps.racers.All(r => r.CompareTag("Player"))) break;
        }

        Console.WriteLine("Finish order:");
        int place = 1;
        foreach (WayPointManager racer in laps.finishedRacers) Console.WriteLine($"  {place++}. {racer.name} {racer.finishTime}");
        foreach (WayPointManager racer in laps.racers) Console.WriteLine($"  -  {racer.name} {racer.finishTime}");
    }
}
