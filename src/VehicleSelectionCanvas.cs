/*
 * Swaps the menu between its vehicle-selection and controls backgrounds and, on start, selects the
 * toggle that matches the stored difficulty.
 */
using System.Collections.Generic;
using UnityEngine;
using static ConstantDefinitions;

public class VehicleSelectionCanvas : MonoBehaviour
{
    private GameObject mainBackground;
    private GameObject controlsBackground;

    List<GameObject> allObjs;

    void Start()
    {
        allObjs = GameObjectComponents.FindAllObjectsInScene();

        mainBackground = allObjs.Find(a => a.name == "Background");
        controlsBackground = allObjs.Find(a => a.name == "BackgroundControls");

        GlobalVehicle globalHolder = GlobalVehicle.Instance;

        if (globalHolder)
        {
            string difficulty = globalHolder.currentDifficulty.ToString();
            // Takes the first object whose name contains the difficulty text; with no match Find
            // returns null and GetComponent throws.
            allObjs.Find(a => a.name.Contains(difficulty)).GetComponent<UnityEngine.UI.Toggle>().Select();
        }
    }

    /// <summary>
    /// Start must run first so both backgrounds are assigned.
    /// </summary>
    public void MoveToControls()
    {
        mainBackground.SetActive(false);
        controlsBackground.SetActive(true);
    }

    public void MoveToVehicleSelection()
    {
        controlsBackground.SetActive(false);
        mainBackground.SetActive(true);
    }
}
