/*
 * At scene start, turns on the InputManager of every object tagged Player and the CarEngine of
 * every object tagged AI, then marks the race started on the LapManager object's LapManagement.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableDrive : MonoBehaviour 
{

	void Start () 
	{
		GameObject[] playerObjs = GameObject.FindGameObjectsWithTag("Player");
		GameObject[] AIObjs = GameObject.FindGameObjectsWithTag("AI");

		foreach (GameObject obj in playerObjs)
		{
            //car input control enabled
            obj.GetComponent<InputManager>().enabled = true; //Enables them 

		}
        foreach (GameObject obj in AIObjs)
        {
            //ai control enabled
            obj.GetComponent<CarEngine>().enabled = true; //Enables them 
        }

        GameObject.Find("LapManager").GetComponent<LapManagement>().raceStarted = true;
    }
}
