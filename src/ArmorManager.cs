/*
 * Watches a car's armor reservoir and, once it is empty, either runs a timed respawn or removes
 * the car. Update spots the empty reservoir and picks a respawn point from the WayPointManager, or
 * a fixed spline point after cheating. resetCar then freezes the car, plays the explosion (and,
 * for the player, sound and UI), waits 3.5 seconds, moves the car to that point facing the spline
 * walker and refills armor and ability. TakeDamage and ReplenishArmor change the reservoir and
 * keep the player's slider in step.
 */
using UnityEngine;
using System.Collections;

public class ArmorManager : MonoBehaviour {
    
	[SerializeField] private PointReservoir points;
	public GameObject recoverEffect;
	[SerializeField] WayPointManager manager;
	public GameObject canvas;
    [SerializeField] AbilityManager ability;
    /// <summary>
    /// Set once PermanentDestroy runs; after that Update never handles this car's wreck again.
    /// </summary>
    bool destroyed = false;
    Transform parent;
    [SerializeField]
    private bool respawn = true;
    public GameObject rektAudio;
    public GameObject cheatAudio;

    private void Start()
    {
        parent = transform.parent; //same every time so store this instead of searching

    }

    void Update()
    {
		// resetLock stops a new resetCar from starting every frame while points stay at zero
		// during the respawn delay, and destroyed stops a wreck from being handled again.
		if(points.points <= 0 && !resetLock && !destroyed)
		{
            if(manager && !wasCheating)
            {
                // Normal wreck: respawn at the current waypoint node. Without a manager, lastPoint
                // keeps its previous value.
                lastPoint = manager.nodes[manager.currentNode].node.position;

            }
			else if(manager)
			{
				manager.resetCheat = true;
                // Steps the crossed-gate count back by one when it is ahead of the whole laps of
                // progress, e.g. gateCross 3 with overallProgress 2.4 gives 3 > 2, so gateCross
                // becomes 2; when either value is negative, gateCross is zeroed instead.
                if (manager.gateCross > Mathf.Floor(manager.overallProgress) && manager.gateCross > 0)
                {
                    if (manager.gateCross > Mathf.Floor(manager.overallProgress))
                    {
                        manager.gateCross--;
                    }
                }
                else if (manager.gateCross < 0 || manager.overallProgress < 0)
                {
                    manager.gateCross = 0;
                    manager.overallProgress = 0;
                }
                // Cheat wreck: whatever the progress was, the car goes back to progress 0.975 on
                // the path spline and to node 0.
                manager.overallProgress = 0.975f;
                lastPoint = manager.path.GetComponent<BezierSpline>().GetPoint(manager.overallProgress);
				manager.currentNode = 0;
			}
			if(respawn)
            {
                // resetCar reads manager.splineWayPoint, so respawning expects a manager.
                StartCoroutine(resetCar());    
            } else if (!destroyed)
            {
                PermanentDestroy();
            }

		}
    }

    /// <summary>
    /// Freezes the car: it zeroes its motion, turns off gravity, engine audio and CarController,
    /// and hides direct children tagged CarPiece (grandchildren are not searched). resetCar passes
    /// the cached parent here.
    /// </summary>
    private void DeactivateBodyFromParent(Transform parent)
    {
        parent.GetComponent<Rigidbody>().velocity = Vector3.zero;
        parent.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        parent.GetComponent<Rigidbody>().useGravity = false;
        parent.GetComponent<AudioSource>().enabled = false;
        parent.GetComponent<CarController>().enabled = false;
        for (int t = 0; t < parent.childCount; ++t)
        {
            if (parent.GetChild(t).gameObject.tag == "CarPiece")
            {
                parent.GetChild(t).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Undoes DeactivateBodyFromParent; velocity is not restored, so the car starts again from
    /// rest.
    /// </summary>
    private void ActivateBodyFromParent(Transform parent)
    {
        parent.GetComponent<Rigidbody>().useGravity = true;
        for (int t = 0; t < parent.childCount; ++t)
        {
            if (parent.GetChild(t).gameObject.tag == "CarPiece")
            {
                parent.GetChild(t).gameObject.SetActive(true);
            }
        }
        parent.GetComponent<AudioSource>().enabled = true;
        if (parent.GetComponent<CarController>())
        {
            parent.GetComponent<CarController>().enabled = true;
        }
    }

    bool resetLock;
    Vector3 lastPoint;
    /// <summary>
    /// Set from outside this class. It selects the cheat respawn point, sound and UI, and resetCar
    /// clears it at the end.
    /// </summary>
    public bool wasCheating = false;
	IEnumerator resetCar()
	{
        resetLock = true;
        Transform rektUI = null;
		if(canvas)
		{
			rektUI = canvas.GetComponent<Transform>().Find("rekt");
		}
		
		((transform.parent.Find("DamageSmoke")).GetComponent<DamageFX>()).StartCoroutine((transform.parent.Find("DamageSmoke")).GetComponent<DamageFX>().StopAllParticleSystems(3.5f));
		// Cars with an InputManager are braked and frozen in place; other cars have every
		// descendant hidden except the parent and objects named Armor.
		if(parent.GetComponent<InputManager>())
        {
            WheelCollider[] wheels = parent.GetComponentsInChildren<WheelCollider>();
            parent.GetComponent<InputManager>().throttle = 0;
            parent.GetComponent<InputManager>().brake = true;

            DeactivateBodyFromParent(parent);

            foreach(WheelCollider w in wheels)
            {
                w.motorTorque = 0;
                w.brakeTorque = Mathf.Infinity;
            }
            if (parent.tag == "Player")
            {
                //audio
                if (!wasCheating)
                {
                    rektAudio.GetComponent<RandomRekt>().PlayRekt();
                }
                else
                {
                    cheatAudio.GetComponent<RandomCheat>().PlayCheat();
                }
            }
			parent.GetComponent<InputManager>().enabled = false;
		}
        else
        {
            foreach(Transform p in parent.GetComponentsInChildren<Transform>())
            {
                if(p.transform != transform.parent.transform && p.gameObject.name != "Armor")
                    p.gameObject.SetActive(false);
            }
        }



        // The explosion shows for 1 + 2.5 seconds, which matches the 3.5 second particle stop on
        // DamageSmoke.
        parent.Find("Explosion").gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
		if(parent.tag == "Player")
        {
			if(!wasCheating)
			{
				// rektUI is only set when canvas is assigned, so a player car needs canvas.
				rektUI.gameObject.SetActive(true);
			}
			else
			{
				canvas.GetComponent<Transform>().Find("cheatUI").gameObject.SetActive(true);
			}
        }

        if(parent.tag == "AI")
        {
            parent.GetComponent<CarEngine>().enabled = false;
        }
        yield return new WaitForSeconds(2.5f);
		parent.Find("Explosion").gameObject.SetActive(false);
		
		SplineWalker sw = manager.splineWayPoint;
		float progress = 0;

		// Finds the spline progress nearest lastPoint and puts the walker 0.01 further along, e.g.
		// nearest 0.40 puts it at 0.41. The car, placed at lastPoint, is then turned to face that
		// slightly advanced point.
		sw.spline.FindNearestPointTo(lastPoint, out progress, 100f);
		sw.progress = progress + 0.01f;
		sw.transform.position = sw.spline.GetPoint(sw.progress);

        parent.position = lastPoint;
		Vector3 direction = manager.splineWayPoint.transform.position - parent.position;
		parent.rotation = Quaternion.LookRotation(direction);

        // Spawned after the parent has moved, so the effect appears at the respawn point that this
        // child object now sits at.
        Instantiate(recoverEffect, this.transform.position, this.transform.rotation);
        if (parent.GetComponent<InputManager>())
        {
            WheelCollider[] wheels = parent.GetComponentsInChildren<WheelCollider>();
            foreach (WheelCollider w in wheels)
            {
                w.brakeTorque = 0;
            }
            parent.GetComponent<InputManager>().brake = false;
        }
		ActivateBodyFromParent(parent);
		points.points = points.maxPoints;
        ability.currentAmount = ability.maximum;
		if(parent.tag == "Player")
		{
			parent.GetComponent<CarController>().armorSlider.value = points.points;
			if(rektUI && !wasCheating)
			{
				rektUI.gameObject.SetActive(false);
			}
			else
			{
				canvas.GetComponent<Transform>().Find("cheatUI").gameObject.SetActive(false);
			}
			
		}

        if (parent.GetComponent<InputManager>())
        {
            parent.GetComponent<InputManager>().enabled = true;
        }
        if (parent.tag == "AI")
        {
            parent.GetComponent<CarEngine>().enabled = true;
            parent.GetComponent<CarEngine>().respawned = true;
        }
		// Clearing both flags last lets Update react to the next wreck.
		wasCheating = false;
		resetLock = false;
	}

    /// <summary>
    /// Hides every descendant except the parent and objects named Armor, then plays the explosion.
    /// Because destroyed stays true, Update ignores this car from now on.
    /// </summary>
    public void PermanentDestroy()
    {
        destroyed = true;
        foreach (Transform p in parent.GetComponentsInChildren<Transform>())
        {
            if (p.transform != transform.parent.transform && p.gameObject.name != "Armor")
                p.gameObject.SetActive(false);
        }
        StartCoroutine(DestroyEffect());
    }

    IEnumerator DestroyEffect()
    {
        parent.Find("Explosion").gameObject.SetActive(true);
        yield return new WaitForSeconds(2.5f);
        parent.Find("Explosion").gameObject.SetActive(false);
        // Non-player cars are destroyed outright; the player car stays in the scene with its
        // pieces hidden.
        if(parent.transform.tag != "Player")
        {
            Destroy(parent.gameObject);
        }
    }
    

    /// <summary>
    /// Only deducts; if this takes points to zero, the next Update handles it, not this method.
    /// </summary>
    public void TakeDamage(float damage)
    {
        points.takeDeduction(damage);
        if (parent.tag == "Player")
        {
            parent.GetComponent<CarController>().armorSlider.value = points.points;
        }
    }

    public void ReplenishArmor(float replenishRate)
    {
        points.takeAddition(replenishRate);
        if(parent.tag == "Player")
        {
            parent.GetComponent<CarController>().armorSlider.value = points.points;
        }
    }

    public float GetCurrentPoints()
    {
        return points.points;
    }

    public float GetMaxPoints()
    {
        return points.maxPoints;
    }
}
