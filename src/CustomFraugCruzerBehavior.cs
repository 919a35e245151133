using System;
using UnityEngine;

/// <summary>
/// AI driver for a grappler car: while a target is set and the custom mode is on, it overrides
/// throttle, steer, boost and the ability input every frame after the base behavior has run.
/// </summary>
public class CustomFraugCruzerBehavior : AIAbilityBehavior
{
    public GrapplerHook hookScript;

    protected override void Start()
    {
        base.Start();
        im = GetComponentInParent<InputManager>();
        armor = transform.root.GetComponentInChildren<ArmorManager>();
        // Boosting is allowed only while armor stays above 30% of its maximum; with 200 max points
        // the cutoff is 60.
        limit = armor.GetMaxPoints()*.30f;
    }

    // Update is called once per frame
    protected override void Update()
    {
        // Base logic runs first so that the values set below overwrite whatever it chose this
        // frame.
        base.Update();

        if (target && activateCustom)
        {
            Debug.Log("Fraug Cruzer: Executing custom behavior for Fraug");
            // 0. Set up variables for this section of the code
            var opponent = target.GetComponent<CarController>();
            var me = GetComponentInParent<CarController>();
            var distToTarget = Vector3.Distance(this.transform.position, target.transform.position);
            var displacement = target.transform.position-this.transform.position;

            // Boost is held only by the branches below that ask for it.
            boost = false;

            // Positive when the target lies ahead of this car, negative when it is behind.
            float placement = Vector3.Dot(displacement, transform.forward);

            // Signed lateral offset of the target: a negative value means it is to the left, so
            // the steering below turns toward its sign.
            var x = Vector3.Dot(displacement, transform.right);
            // The angle in degrees between this car's forward and the target, for the "< 8" and
            // ">= 5" tests below.
            var angleToTarget = Vector3.Angle(transform.forward, displacement);

            // If grappler is extended, pull the opponent in!
            if (hookScript.grappleActive)
            {
                if (hookScript.grappledOpponent) 
                {
                    // With the target almost dead ahead, a random hard steer is picked each frame
                    // while the hooked opponent is being pulled.
                    if (Mathf.Abs(x) < 1.0f)
                    {
                        if (UnityEngine.Random.Range(0, 2) == 0)
                        {
                        steer = 1.0f;
                        }
                        else
                        {
                        steer = -1.0f;
                        }
                        boost = true;
                        throttle = 1.0f;
                    }
                    else
                    {
                        throttle = 1.0f;
                        boost = true;
                    }
                }
                else
                {
                    throttle = 1.0f;
                }
            }
            // If the grappler is not active, initiate grappling logic
            else
            {
                // 1. If AI car is within this distance, shoot the grappler and drive
                if (placement > 0 && Mathf.Abs(angleToTarget) < 8.0f && distToTarget > 10.0f && me.currSpeed > 10.0f)
                {
                    Debug.Log("Fraug Cruzer: Attempting to grapple");
                    // Matching speed keeps the hook in line: throttle only while not faster than
                    // the opponent, and coast otherwise.
                    if (me.currSpeed <= opponent.currSpeed)
                    {
                        throttle = 1.0f;
                    }
                    else
                    {
                        throttle = 0.0f;
                    }
                
                    // Holding the ability input fires the hook; the branches below release it.
                    im.ability = true;
                    if (x < 0)
                    {
                        steer = -1.0f;
                    }
                    else
                    {
                        steer = 1.0f;
                    }
                }
                // 2. If AI car is within this distance, turn off the grappler and drive
                else if (placement > 0 && Mathf.Abs(angleToTarget) >= 5.0f && distToTarget < 50.0f && me.currSpeed > 10.0f)
                {
                    im.ability = false;
                    // If AI has enough armor left and is slower than opponent, boost
                    if (armor.GetCurrentPoints() > limit && me.currSpeed < opponent.currSpeed)
                    {
                        throttle = 1.0f;
                        boost = true;
                    }
                    // If AI is not as fast as opponent, throttle without boosting
                    else if (me.currSpeed < opponent.currSpeed)
                    {
                        throttle = 1.0f;
                        boost = false;
                    }
                    // If AI is the same speed or faster than opponent, keep throttle at 0
                    else
                    {
                        throttle = 0.0f;
                    }
                
                    if (x < 0)
                    {
                        steer = -1.0f;
                    }
                    else
                    {
                        steer = 1.0f;
                    }
                }
                // 3. If AI car is out of these distances, attempt to reach target using original mechanics
                else
                {
                    im.ability = false;
                    // If AI is slower than target car, speed up
                    if (me.currSpeed < opponent.currSpeed)
                    {
                        // If your health is above a given threshold, boost to your top speed
                        if (armor.GetCurrentPoints() > limit)
                        {
                            // At top speed, or when the opponent accelerates harder, throttle
                            // alone cannot close the gap, so boost is spent.
                            if (me.currSpeed == me.topSpeed || me.acceleration < opponent.acceleration)
                            {
                                throttle = 1.0f;
                                boost = true;
                            }
                            else
                            {
                                throttle = 1.0f;
                                boost = false;
                            }
                        }
                        // If your health is below a given threshold, throttle your way out
                        else
                        {
                            throttle = 1.0f;
                            boost = false;
                        }
                    }
                    else if (me.currSpeed > opponent.currSpeed)
                    {
                        throttle = 0.0f;
                        boost = false;
                    }
                }
            }
        }
    }
}
