/*
 * Drives an AI car's ability use each frame from where a target transform lies relative to it.
 * Update picks a routine by the ability type. Each routine compares distance, direction and speed
 * with the target's CarController, then writes the throttle, steer and boost fields and the
 * InputManager's ability flag. Without a target, the ability flag is cleared, the custom flag is
 * reset for the Custom type and the child generator's abilityLock is released. ArmorBump is a
 * coroutine that swerves off the path and back, using CalculateDistFromPath to measure the
 * distance to the nearest spline point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIAbilityBehavior : MonoBehaviour
{

    /// <summary>
    /// When customBehavior is assigned, Update copies this value onto that component every frame.
    /// </summary>
    public Transform target;
    protected ArmorManager armor;

    /// <summary>
    /// Start overwrites any serialized value with the InputManager found on this object.
    /// </summary>
    [SerializeField] protected InputManager im;
    public AbilityManager manager;
    public AIAbilityBehavior customBehavior;

    /// <summary>
    /// Distance window for the AOE and Melee routines; distances are never negative, so the default
    /// minimum of -20 never excludes a target.
    /// </summary>
    public float minRange = -20f;
    public float maxRange = 20f;
    /// <summary>
    /// Selects the routine Update runs; Evading does nothing and any type not listed falls to
    /// PassiveBehavior.
    /// </summary>
    public AbilityType type;
    public bool brake;
    public bool boost;
    /// <summary>
    /// Throttle and steer are not reset each frame, so a value persists until some branch
    /// overwrites it.
    /// </summary>
    public float throttle = 1f;
    public float steer = 0f;
    bool bumpLock;
    /// <summary>
    /// True whenever Update sees a target, false otherwise.
    /// </summary>
    public bool driven2Target;
    protected bool activateCustom;
    Animator wrapper;
    /// <summary>
    /// Armor threshold for boosting, set once in Start to 30 percent of the maximum; with 100 max
    /// points it is 30.
    /// </summary>
    protected float limit;
    AbilityGenerator generator;

    // Start is called before the first frame update
    protected virtual void Start()
    {
        im = GetComponent<InputManager>();
        armor = GetComponentInChildren<ArmorManager>();
        limit = armor.GetMaxPoints() * 0.3f;
        activateCustom = false;
        // Update's no-target branch reads abilityLock from this without a null check, so a child
        // AbilityGenerator must exist.
        generator = GetComponentInChildren<AbilityGenerator>();

        // The wrapper Animator is only cached when the manager has one.
        if (manager && manager.wrapperAnimation)
        {
            wrapper = manager.wrapperAnimation;
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        int randomCheck = Random.Range(0, 2);

        // Hands this car's target to the custom component so both act on the same target.
        if(customBehavior)
        {
            customBehavior.GetComponent<AIAbilityBehavior>().target = target;
        }

        if (target)
        {
            driven2Target = true;

            float distance = Vector3.Distance(transform.position, target.transform.position);

            switch (type)
            {
                case AbilityType.Evading:
                    break;

                case AbilityType.AOE:
                    AOEMeleeBehavior();
                    break;

                // Melee shares the AOE routine.
                case AbilityType.Melee:
                    AOEMeleeBehavior();
                    break;

                case AbilityType.Ranged:
                    RangedBehavior();
                    break;

                case AbilityType.Leading:
                    LeadingBehavior();
                    break;

                case AbilityType.Custom:
                     // Custom only raises activateCustom, which derived classes read through
                     // ReadCustomFlag.
                     CustomBehavior(true);
                    break;
                
                default:
                    PassiveBehavior();
                    break;
                
            }
        }
        else
        {
            driven2Target = false;
            im.ability = false;
            if(type == AbilityType.Custom)
            {
                activateCustom = false;
            }
            // Releases the generator's lock so AbilityManager can close its wrapper once the
            // target is gone.
            if(generator.abilityLock)
            {
                generator.abilityLock = false;
            }
        }

    }

    /// <summary>
    /// Uses the ability while the target is inside the min/max window and own speed is above 10;
    /// otherwise it chases, boosting only when armor and speed conditions allow.
    /// </summary>
    private void AOEMeleeBehavior()
    {
        if (target)
        {
            // Boost is held only by the branches below that ask for it.
            boost = false;
            CarController targetCar = target.GetComponent<CarController>();
            CarController self = this.GetComponent<CarController>();
            Vector3 ownCarDir = transform.forward;
            float distToTarget = Vector3.Distance(transform.position, target.transform.position);
            Vector3 relativePos = target.transform.position - transform.position;
            float dotProduct = Vector3.Dot(target.transform.position - transform.position, transform.forward);

            // With the defaults of -20 and 20 and own speed 30, a target 15 units away passes and
            // one 25 units away fails.
            if (distToTarget < maxRange && distToTarget > minRange && self.currSpeed > 10f)
            {
                // Full throttle while no faster than the target and none once faster, so the car
                // keeps pace rather than overtaking.
                if (self.currSpeed <= targetCar.currSpeed)
                {
                    throttle = 1;
                }
                else
                {
                    throttle = 0f;
                }

                Debug.Log("Enabling ability");
                im.ability = true;
            }
            else
            {
                im.ability = false;
                // When this car is already as fast or faster, throttle keeps its earlier value and
                // boost stays false.
                if (self.currSpeed < targetCar.currSpeed)
                {
                    // Example: with limit 30 and armor 40, the car boosts if it is exactly at
                    // topSpeed or accelerates worse than the target; with armor 25 it only
                    // throttles.
                    if (armor.GetCurrentPoints() > limit && (self.currSpeed == self.topSpeed || self.acceleration < targetCar.acceleration))
                    {
                        throttle = 1f;
                        boost = true;
                    }
                    else
                    {
                        throttle = 1f;
                        boost = false;
                    }
                }
                

            }
        }
    }

    /// <summary>
    /// Uses the ability when the target is behind this car, close to its centre line and far enough
    /// back; otherwise it chases like the AOE routine.
    /// </summary>
    private void LeadingBehavior()
    {
        if (target)
        {
            // Boost is held only by the branches below that ask for it.
            boost = false;
            CarController targetCar = target.GetComponent<CarController>();
            CarController self = this.GetComponent<CarController>();
            Vector3 ownCarDir = transform.forward;
            float distToTarget = Vector3.Distance(transform.position, target.transform.position);
            Vector3 relativePos = target.transform.position - transform.position;
            float dotProduct = Vector3.Dot(relativePos, transform.forward);
            float dotProductRight = Vector3.Dot(relativePos, transform.right);

            // Behind means a negative forward dot. A target 20 units back and 5 to the side, about
            // 20.6 away, passes at speed above 10; one 10 to the side fails.
            if (dotProduct < 0 &&  Mathf.Abs(dotProductRight) < 8 && distToTarget > 15f && self.currSpeed > 10f)
            {
                if (self.currSpeed <= targetCar.currSpeed)
                {
                    throttle = 1;
                }
                else
                {
                    throttle = 0f;
                }

                im.ability = true;
            }
            else
            {
                im.ability = false;
                if (self.currSpeed < targetCar.currSpeed)
                {
                    if (armor.GetCurrentPoints() > limit && (self.currSpeed == self.topSpeed || self.acceleration < targetCar.acceleration))
                    {
                        throttle = 1f;
                        boost = true;
                    }
                    else
                    {
                        throttle = 1f;
                        boost = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fires when the target is closely lined up ahead, steers toward it when ahead but off-line,
    /// and otherwise chases or backs off by comparing speeds.
    /// </summary>
    private void RangedBehavior()
    {
        if (target)
        {
            // Boost is held only by the branches below that ask for it.
            boost = false;
            CarController targetCar = target.GetComponent<CarController>();
            CarController self = this.GetComponent<CarController>();
            Vector3 ownCarDir = transform.forward;
            float distToTarget = Vector3.Distance(transform.position, target.transform.position);
            Vector3 relativePos = target.transform.position - transform.position;
            float dotProduct = Vector3.Dot(relativePos, transform.forward);
            float dotProductRight = Vector3.Dot(relativePos, transform.right);
            // The angle in degrees between the car's forward and the target.
            float angleToTarget = Vector3.Angle(transform.forward, relativePos);

            // The ranged ability fires when the target is ahead within 5 degrees, 10 to 50 units
            // away, and the car is moving faster than 10.
            if (dotProduct > 0 && Mathf.Abs(angleToTarget) < 5 && distToTarget < 50f && distToTarget > 10f && self.currSpeed > 10)
            {
                // Unlike the second branch below, equal speeds still give full throttle here.
                if (self.currSpeed <= targetCar.currSpeed)
                {
                    throttle = 1;
                }
                else
                {
                    throttle = 0f;
                }

                im.ability = true;

                // Steer takes the sign of the target's sideways offset: -1 when it lies to the
                // car's left, 1 otherwise, including dead ahead.
                if (dotProductRight < 0)
                {
                    steer = -1f;
                }
                else
                {
                    steer = 1f;
                }

            }
            else if (dotProduct > 0 && Mathf.Abs(angleToTarget) >= 5 && distToTarget < 50f && self.currSpeed > 10)
            {
                im.ability = false;

                if (self.currSpeed < targetCar.currSpeed)
                {
                    throttle = 1;
                }
                else
                {
                    throttle = 0f;
                }

                if (dotProductRight < 0)
                {
                    steer = -1f;
                }
                else
                {
                    steer = 1f;
                }
            }
            else
            {
                im.ability = false;
                if (self.currSpeed < targetCar.currSpeed)
                {
                    if (armor.GetCurrentPoints() > limit && (self.currSpeed == self.topSpeed || self.acceleration < targetCar.acceleration))
                    {
                        throttle = 1f;
                        boost = true;
                    }
                    else
                    {
                        throttle = 1f;
                        boost = false;
                    }
                }
                else if (self.currSpeed > targetCar.currSpeed)
                {
                    throttle = 0f;
                    boost = false;
                }
            }
        }
    }

    /// <summary>
    /// With a target present, the ability stays on every frame.
    /// </summary>
    private void PassiveBehavior()
    {
        im.ability = true;
    }

    /// <summary>
    /// Sets the flag ReadCustomFlag reports; Update clears it again when the target is lost.
    /// </summary>
    protected void CustomBehavior(bool custom)
    {
        activateCustom = true;
    }

    protected bool ReadCustomFlag()
    {
        return activateCustom;
    }

   /// <summary>
   /// Steers away from the target's side until the path distance reaches the threshold, then steers
   /// back, and holds bumpLock until it is within 3 units of the path.
   /// </summary>
   IEnumerator ArmorBump()
    {
        bumpLock = true;
        CarController targetCar = target.GetComponent<CarController>();
        CarController self = this.GetComponent<CarController>();
        WayPointManager wpm = this.GetComponent<WayPointManager>();
        float distToTarget = Vector3.Distance(transform.position, target.transform.position);
        Vector3 relativePos = target.transform.position - transform.position;
        // The sign decides the swerve: a target on the left steers with 1, on the right with -1,
        // and one exactly ahead skips the swerve.
        float dotProductRight = Vector3.Dot(relativePos, transform.right);

        // The swerve only starts while the car is nearer the path than pathThreshold; otherwise
        // the coroutine goes straight to the final wait.
        if(dotProductRight < 0 && CalculateDistFromPath() < wpm.pathThreshold)
            {
                steer = 1f;
                yield return new WaitUntil(()=>CalculateDistFromPath() >= wpm.pathThreshold);
                steer = -1;
            } else if(dotProductRight > 0 && CalculateDistFromPath() < wpm.pathThreshold)
            {
                steer = -1f;
                yield return new WaitUntil(()=>CalculateDistFromPath() >= wpm.pathThreshold);
                steer = 1;
            }
        yield return new WaitUntil(()=>CalculateDistFromPath() < 3f);
        bumpLock = false;
    }

    /// <summary>
    /// Returns the straight-line distance from this car to the nearest point on the spline of the
    /// WayPointManager's path object; the out value f is discarded.
    /// </summary>
    public float CalculateDistFromPath()
    {
        WayPointManager wpm = GetComponent<WayPointManager>();


        float f = 0;

        //closest point from this point
        Vector3 closestPoint = wpm.path.GetComponent<Path>().spline.FindNearestPointTo(transform.position, out f, 100f);
        return Vector3.Distance(transform.position, closestPoint);
    }
}
