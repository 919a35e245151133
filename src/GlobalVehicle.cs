/*
 * Holds the vehicle catalogue and the player's vehicle choices in one instance kept across scene
 * loads; any later copy destroys its own GameObject. Awake adds to unlockedVehicles each bank
 * vehicle whose PlayerPrefs entry, "unlocked_" plus its name, holds anything other than "locked",
 * and skips vehicles already listed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GlobalVehicle : MonoBehaviour
{
    public static GlobalVehicle Instance { get; private set; }
    public DifficultyMode currentDifficulty;

    [System.Serializable] public struct VehicleBank
    {
        public GameObject Vehicle;
        public int TierLevel;
        public float CreditValue;
    }
    public List<VehicleBank> globalVehicles;

    public List<GameObject> unlockedVehicles;
    public List<VehicleBank> globalSelectableVehicles;
    public GameObject selectedVehicle;
    public GameObject unlockedVehicle;
    public List<GameObject> restartVehiclesPlayer = new List<GameObject>();
    public List<GameObject> restartVehiclesAI = new List<GameObject>();

    public Material black; // NOT HERE - only select vehicles
    public Material lockedOption; //HERE SINCE IT RELATES TO ALL VEHICLES

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        // Destroy takes effect only at frame end, so a copy being destroyed also runs this scan,
        // adding to its own lists.
        foreach (VehicleBank bank in globalVehicles)
        {
            // The default value "locked" makes a vehicle with no saved entry count as locked.
            if (PlayerPrefs.GetString("unlocked_" + bank.Vehicle.name, "locked") != "locked" && !unlockedVehicles.Contains(bank.Vehicle))
            {
                unlockedVehicles.Add(bank.Vehicle);
            }
        }
    }
    void Start()
    {
    }
    void Update()
    {
    }
}
