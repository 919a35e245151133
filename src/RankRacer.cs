/*
 * Holds result data for one ranked racer. RankRacerController keeps UI references for showing a
 * racer's rank, camera image, vehicle name and finish time, and RankRacer keeps the matching
 * values, which its constructor sets together.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankRacerController : MonoBehaviour
{
    public Text RankIntText;
    public RawImage RacerCamImg;
    public Text VehicleName;
    public Text FinishTime;
    public WayPointManager WPManager;
}

public class RankRacer : MonoBehaviour
{
    public int rank;
    public RenderTexture racerCam;
    public string vehicleName;
    public string finishTime;
    public WayPointManager WPManager;

    public RankRacer(int rank, RenderTexture racerCam, string vehicleName, string finishTime, WayPointManager WPManager)
    {
        this.rank = rank;
        this.racerCam = racerCam;
        this.vehicleName = vehicleName;
        this.finishTime = finishTime;
        this.WPManager = WPManager;
    }
}
