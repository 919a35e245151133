using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// On "LapManager": times the race and ranks the racers. A racer whose inRace goes off has finished
/// and moves to finishedRacers; finished racers are placed by finishing order, the rest by overall
/// progress.
/// </summary>
public class LapManagement : MonoBehaviour
{
    public static float timer;
    public bool raceStarted;
    public List<WayPointManager> racers = new List<WayPointManager>();
    public List<WayPointManager> finishedRacers = new List<WayPointManager>();
    private bool racersReleased;

    void Start()
    {
        timer = 0f;
        racers.AddRange(FindObjectsOfType<WayPointManager>());
    }

    void Update()
    {
        racers.RemoveAll(a => !a);
        if (!raceStarted)
        {
            return;
        }
        if (!racersReleased)
        {
            foreach (WayPointManager racer in racers)
            {
                racer.inRace = true;
            }
            racersReleased = true;
        }
        timer += Time.deltaTime;

        foreach (WayPointManager racer in racers.FindAll(a => !a.inRace))
        {
            racers.Remove(racer);
            finishedRacers.Add(racer);
        }

        int place = 1;
        foreach (WayPointManager racer in finishedRacers)
        {
            racer.placement = place++;
        }
        foreach (WayPointManager racer in racers.OrderByDescending(a => a.overallProgress))
        {
            racer.placement = place++;
        }
    }
}
