/*
 * Restarts the current scene after recording on the GlobalVehicle singleton which vehicle prefabs
 * should come back as player and as AI. The method pauses the Introloop music, disables
 * FinishedCamera and returns the "CarFollow" camera to its car at the pose of the matching
 * prefab's CarFollow child. It then retags that car Player, removes its CarEngine and sets
 * InputManager.AI to false. Each racer in finishedRacers and racers is mapped to its prefab by
 * name, and the prefab takes the racer's tag and joins restartVehiclesPlayer or restartVehiclesAI.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class FinishedMenuManagement : MonoBehaviour
{
    public void RestartLevel()
    {
        E7.Introloop.IntroloopPlayer.Instance.Pause();
        GlobalVehicle gv = GlobalVehicle.Instance;
        LapManagement lapInfo = GameObject.Find("LapManager").GetComponent<LapManagement>();

        GameObject theCam = GameObject.Find("CarFollow");
        FinishedCamera finCam = theCam.transform.GetComponent<FinishedCamera>();
        finCam.enabled = false;
        theCam.transform.SetParent(finCam.carParent.transform);
        // Spawned copies carry a "(Clone)" suffix, which is removed so the name matches a
        // VehicleBank prefab. If nothing matches, Find returns the default bank and the next line
        // throws.
        string playerCheck = theCam.transform.parent.name.Replace("(Clone)", "");
        Transform prefabFollow = gv.globalVehicles.Find(delegate (GlobalVehicle.VehicleBank a) { return a.Vehicle.name == playerCheck; }).Vehicle.transform.Find("CarFollow");
        theCam.transform.SetPositionAndRotation(prefabFollow.position, prefabFollow.rotation);
        theCam.transform.parent.tag = "Player";
        Destroy(theCam.transform.parent.gameObject.GetComponent<CarEngine>());
        theCam.transform.parent.gameObject.GetComponent<InputManager>().AI = false;

        foreach (WayPointManager racer in lapInfo.finishedRacers)
        {
            string toCheck = racer.gameObject.name.Replace("(Clone)", "");
            GameObject prefab = gv.globalVehicles.Find(delegate (GlobalVehicle.VehicleBank a) { return a.Vehicle.name == toCheck; }).Vehicle;
            prefab.tag = racer.gameObject.tag;
            if (racer.gameObject.tag == "Player")
            {
                // From the finished racers, the player is added only while its list is still
                // empty, and every AI is added. Every racer still in lapInfo.racers is added.
                if (gv.restartVehiclesPlayer.Count == 0)
                {
                    gv.restartVehiclesPlayer.Add(prefab);
                }
            }
            else
            {
                gv.restartVehiclesAI.Add(prefab);
            }
        }
        if (lapInfo.racers.Count > 0)
        {
            foreach (WayPointManager racer in lapInfo.racers)
            {
                string toCheck = racer.gameObject.name.Replace("(Clone)", "");
                GameObject prefab = gv.globalVehicles.Find(delegate (GlobalVehicle.VehicleBank a) { return a.Vehicle.name == toCheck; }).Vehicle;
                prefab.tag = racer.gameObject.tag;
                if (racer.gameObject.tag == "Player")
                {
                    gv.restartVehiclesPlayer.Add(prefab);
                }
                else
                {
                    gv.restartVehiclesAI.Add(prefab);
                }
            }
        }
        // The restart lists outlive the reload because GlobalVehicle is kept across scene loads.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
