/*
 * Lets one car in cars be driven by the player while the rest run as AI. The player car has its
 * CarFollow child active, InputManager.AI false and any CarEngine disabled; every other car gets
 * the reverse. Start makes cars[0] the player car. The switchUp and switchDown keys hand control
 * to the next or previous car, wrapping at both ends. For example, with three cars, switchUp from
 * index 2 selects index 0, and switchDown from index 0 selects index 2.
 */
using UnityEngine;
using System.Linq;

public class CarSwitchboard : MonoBehaviour
{
    public KeyCode switchUp = KeyCode.O;
    public KeyCode switchDown = KeyCode.P;
    public GameObject[] cars;
    private GameObject currentCar;

    void Start()
    {
        // Needs at least one car, or this indexing throws.
        currentCar = cars[0];


        for (int i = 1; i < cars.Length; i++)
        {
            cars[i].transform.Find("CarFollow").gameObject.SetActive(false);
            cars[i].GetComponent<InputManager>().AI = true;
            if (cars[i].GetComponent<CarEngine>())
            {
                cars[i].GetComponent<CarEngine>().enabled = true;
            }
        }

        currentCar.transform.Find("CarFollow").gameObject.SetActive(true);
        currentCar.GetComponent<InputManager>().AI = false;
        if (currentCar.GetComponent<CarEngine>())
        {
            currentCar.GetComponent<CarEngine>().enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // With a single car there is no other car to hand control to.
        if (cars.Length < 2) return;

        // Counts the cars before the first match, which gives currentCar's index. currentCar is
        // always taken from this array, so a match exists.
        var currentCarIndex = cars.TakeWhile((p, i) => p != currentCar).Count();

        if (Input.GetKeyDown(switchUp))
        {
            // Wrap-around case: the last car passes control to cars[0].
            if (currentCar == cars[cars.Length - 1])
            {
                cars[0].transform.Find("CarFollow").gameObject.SetActive(true);
                cars[0].GetComponent<InputManager>().AI = false;
                if (cars[0].GetComponent<CarEngine>())
                {
                    cars[0].GetComponent<CarEngine>().enabled = false;
                }

                currentCar.transform.Find("CarFollow").gameObject.SetActive(false);
                currentCar.GetComponent<InputManager>().AI = true;
                if (currentCar.GetComponent<CarEngine>())
                {
                    currentCar.GetComponent<CarEngine>().enabled = true;
                }

                // currentCar must be reassigned only after the lines above, because they use it to
                // hand the old car back to AI.
                currentCar = cars[0];
            } else
            {
                // The new car takes control first, then the old car is set to AI, and only then
                // does the reference move.
                cars[currentCarIndex + 1].transform.Find("CarFollow").gameObject.SetActive(true);
                cars[currentCarIndex + 1].GetComponent<InputManager>().AI = false;
                if (cars[currentCarIndex + 1].GetComponent<CarEngine>())
                {
                    cars[currentCarIndex + 1].GetComponent<CarEngine>().enabled = false;
                }

                currentCar.transform.Find("CarFollow").gameObject.SetActive(false);
                currentCar.GetComponent<InputManager>().AI = true;
                if (currentCar.GetComponent<CarEngine>())
                {
                    currentCar.GetComponent<CarEngine>().enabled = true;
                }

                currentCar = cars[currentCarIndex + 1];
            }

        }
        else if (Input.GetKeyDown(switchDown))
        {
            // Wrap-around case: the first car passes control to the last car.
            if (currentCar == cars[0])
            {
                cars[cars.Length - 1].transform.Find("CarFollow").gameObject.SetActive(true);
                cars[cars.Length - 1].GetComponent<InputManager>().AI = false;
                if (cars[cars.Length - 1].GetComponent<CarEngine>())
                {
                    cars[cars.Length - 1].GetComponent<CarEngine>().enabled = false;
                }

                currentCar.transform.Find("CarFollow").gameObject.SetActive(false);
                currentCar.GetComponent<InputManager>().AI = true;
                if (currentCar.GetComponent<CarEngine>())
                {
                    currentCar.GetComponent<CarEngine>().enabled = true;
                }

                currentCar = cars[cars.Length - 1];
            }
            else
            {
                // Same order as in the upward case, moving one index down.
                cars[currentCarIndex - 1].transform.Find("CarFollow").gameObject.SetActive(true);
                cars[currentCarIndex - 1].GetComponent<InputManager>().AI = false;
                if (cars[currentCarIndex - 1].GetComponent<CarEngine>())
                {
                    cars[currentCarIndex - 1].GetComponent<CarEngine>().enabled = false;
                }

                currentCar.transform.Find("CarFollow").gameObject.SetActive(false);
                currentCar.GetComponent<InputManager>().AI = true;
                if (currentCar.GetComponent<CarEngine>())
                {
                    currentCar.GetComponent<CarEngine>().enabled = true;
                }

                currentCar = cars[currentCarIndex - 1];
            }
        }
    }
}
