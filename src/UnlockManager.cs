/*
 * Shows a newly unlocked vehicle: it finds the selectable entry named like GlobalVehicle's
 * unlocked vehicle, spawns a copy at a marker, routes its camera into the view's render texture,
 * fills the caption and binds Continue to the menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UnlockManager : MonoBehaviour
{
    void Start()
    {
        GlobalVehicle globalHolder = GlobalVehicle.Instance;
        Transform spawnpoint = GameObject.Find("UnlockedSpawn").transform;

        // unlockedVehicle must be set and match an entry by name, or Find returns null and reading
        // Vehicle throws.
        GameObject veh = globalHolder.globalSelectableVehicles.Find(a => a.Vehicle.name == globalHolder.unlockedVehicle.name).Vehicle;

        veh.GetComponent<RotateObject>().border = GameObject.Find("UnlockedView").GetComponent<RawImage>();
        veh.GetComponent<RotateObject>().lockCheckOverride = true;
        var vehInstance = Instantiate(veh, spawnpoint.position, spawnpoint.rotation);

        RenderTexture imageHolder = (RenderTexture)GameObject.Find("VehicleView").GetComponent<RawImage>().texture;
        vehInstance.transform.Find("CarFollow").transform.Find("Main Camera").GetComponent<Camera>().targetTexture = imageHolder;

        GameObject.Find("Unlocked").GetComponent<Text>().text = StringComponents.ConvertSeparateWords(vehInstance.name).Replace("( Clone)", " ") + "unlocked!";

        Button toMenu = GameObject.Find("Continue").GetComponent<Button>();
        toMenu.onClick.RemoveAllListeners();
        toMenu.onClick.AddListener(GameObject.Find("MenuManager").GetComponent<MenuManagement>().ReturnToMenu);

        // Cleared only after all reads above, which depend on it.
        globalHolder.unlockedVehicle = null;
    }

    void Update()
    {

    }

}
