/*
 * Turns the ability into an area shock that damages and destabilises other cars its particles
 * touch. Update mirrors the inherited active flag onto the glow material and the emitter, so
 * particles fly only while the ability is on. Each particle collision with another car damages it
 * once per collision event. It also starts or restarts a shockSystem coroutine for that car,
 * tracked by one TargetBank entry per car in currentTargets. The coroutine swaps the car's wheel
 * friction for the curves built in Start, waits EMPContactWait seconds, then restores the wheels
 * and removes the entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class EMPEmitter : AbilityGenerator {
    public GameObject EMPInside;
    public Material EMPActive;
    public Material EMPInactive;
    public AudioSource EMPEmitSound;
    public ParticleSystem EMPEmitterSystem;
    public GameObject EMPShock;
    /// <summary>
    /// Root of the last car hit by a particle; overwritten on each qualifying collision.
    /// </summary>
    private GameObject target;

    /// <summary>
    /// Holds at most one entry per car: OnParticleCollision checks for an existing entry before
    /// adding, and shockSystem removes every entry for its car when it ends. Entries are structs,
    /// so changes are made on a copy and written back by index.
    /// </summary>
    public List<TargetBank> currentTargets = new List<TargetBank>();

    public bool shocking;
    
    /// <summary>
    /// Seconds a car keeps the swapped friction after its latest hit; each new hit restarts the
    /// full wait rather than adding to what is left.
    /// </summary>
    public float EMPContactWait = 2.50f;
    /// <summary>
    /// Count of collision events from the most recent OnParticleCollision call, copied into the new
    /// TargetBank.
    /// </summary>
    private int numCollisions;
    /// <summary>
    /// Armor removed per collision event, so a call reporting 5 events on one car removes 0.05 with
    /// the default.
    /// </summary>
    public float damageParticle = 0.01f;

    // Struct of target, for on demand updating
    [System.Serializable]
    public struct TargetBank {
        public int idx;
        public bool shocking;
        public bool shockLock;
        public GameObject target;
        public int numCollisions;
        public IEnumerator EMPCycle;
    }

    private bool shockLock;

    [Header("Front Opponent Forward Friction")]
    public float frontForExtremumSlip;
    public float frontForExtremumValue;
    public float frontForAsymptoteSlip;
    public float frontForAsymptoteValue;
    public float frontForStiffness;

    [Header("Front Opponent Sideways Friction")]
    public float frontSideExtremumSlip;
    public float frontSideExtremumValue;
    public float frontSideAsymptoteSlip;
    public float frontSideAsymptoteValue;
    public float frontSideStiffness;

    [Header("Rear Opponent Forward Friction")]
    public float rearForExtremumSlip;
    public float rearForExtremumValue;
    public float rearForAsymptoteSlip;
    public float rearForAsymptoteValue;
    public float rearForStiffness;

    [Header("Rear Opponent Sideways Friction")]
    public float rearSideExtremumSlip;
    public float rearSideExtremumValue;
    public float rearSideAsymptoteSlip;
    public float rearSideAsymptoteValue;
    public float rearSideStiffness;


    /// <summary>
    /// Built in Start from the inspector values above and assigned to opponents' wheels by
    /// shockSystem.
    /// </summary>
    WheelFrictionCurve frontOpponentForwardFriction;
    WheelFrictionCurve frontOpponentSidewaysFriction;
    WheelFrictionCurve rearOpponentForwardFriction;
    WheelFrictionCurve rearOpponentSidewaysFriction;

    // Start is called before the first frame update
    void Start()
    {
        // Starts with the emitter stopped and the inactive look until Update sees the ability
        // active.
        EMPEmitterSystem.Stop();
        EMPInside.GetComponent<Renderer>().material = EMPInactive;

        frontOpponentForwardFriction = new WheelFrictionCurve
        {
            extremumSlip = frontForExtremumSlip,
            extremumValue = frontForExtremumValue,
            asymptoteSlip = frontForAsymptoteSlip,
            asymptoteValue = frontForAsymptoteValue,
            stiffness = frontForStiffness
        };
        frontOpponentSidewaysFriction = new WheelFrictionCurve
        {
            extremumSlip = frontSideExtremumSlip,
            extremumValue = frontSideExtremumValue,
            asymptoteSlip = frontSideAsymptoteSlip,
            asymptoteValue = frontSideAsymptoteValue,
            stiffness = frontSideStiffness
        };
        rearOpponentForwardFriction = new WheelFrictionCurve
        {
            extremumSlip = rearForExtremumSlip,
            extremumValue = rearForExtremumValue,
            asymptoteSlip = rearForAsymptoteSlip,
            asymptoteValue = rearForAsymptoteValue,
            stiffness = rearForStiffness
        };
        rearOpponentSidewaysFriction = new WheelFrictionCurve
        {
            extremumSlip = rearSideExtremumSlip,
            extremumValue = rearSideExtremumValue,
            asymptoteSlip = rearSideAsymptoteSlip,
            asymptoteValue = rearSideAsymptoteValue,
            stiffness = rearSideStiffness
        };

    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame, so the glow material and emitter always follow the active flag
        // inherited from AbilityGenerator.
        if (active)
        {
            EMPInside.GetComponent<Renderer>().material = EMPActive;
            EMPEmitterSystem.Play();
        }
        else
        {
            EMPInside.GetComponent<Renderer>().material = EMPInactive;
            EMPEmitterSystem.Stop();
        }
    }

    void OnParticleCollision(GameObject other)
    {
        List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
        // Fills collisionEvents with the contacts against other and returns how many there are;
        // that count drives both the damage loop and numCollisions.
        int safeLength = GetComponent<ParticleSystem>().GetCollisionEvents(other, collisionEvents);
        numCollisions = safeLength;
        int i = 0;

        // Make sure that only Car GameObjects are being hit by this emitter and 
        // that the emitter does not collide with itself
        if(other.transform.root.GetComponentInChildren<ArmorManager>() && other.transform.root != this.transform.root)
        {
            // Only roots with an ArmorManager below them, other than this car's own root, count as
            // targets. The root object is what gets tracked, so hits on different colliders of one
            // car share one entry.
            target = other.transform.root.gameObject;
            Debug.Log("Target is now " + target.name);

            // idx records the list size when the entry is created; it is not updated when other
            // entries are removed.
            TargetBank newTarget = new TargetBank
            {
                target = target,
                idx = currentTargets.Count,
                numCollisions = numCollisions
            };

             

            // If the current target has not already been hit by an EMP
            if (!currentTargets.Exists(a=>a.target==newTarget.target))
            {
                // First hit on this car: spawn the shock effect and apply friction in a new
                // coroutine, stored in the entry so later hits can stop it.
                newTarget.EMPCycle = shockSystem(EMPContactWait, newTarget, true);
                currentTargets.Add(newTarget);
                StartCoroutine(newTarget.EMPCycle);
   
            }
            // If the current target has been hit before
            else
            {
                // Extend the shock on underlying target
                TargetBank currTarget = currentTargets.Find(a => a.target == newTarget.target);
                // Stopping the running coroutine skips its restore and removal steps. The new one
                // passes false, so no second shock effect is spawned; it reapplies the friction
                // and starts the wait again from zero.
                StopCoroutine(currTarget.EMPCycle);
                currTarget.EMPCycle = shockSystem(EMPContactWait, currTarget, false);
                StartCoroutine(currTarget.EMPCycle);
                // Written back because currTarget is a copy of the list entry; without this the
                // list would keep the stopped coroutine.
                currentTargets[currentTargets.FindIndex(a => a.target == newTarget.target)] = currTarget;
            }
        }

        // Damage is applied once per collision event, so one call can hurt a car several times;
        // the same owner check keeps the emitter from damaging its own car.
        while (i < safeLength)
        {
            //Collision receiver's health will take damage
            if (other.transform.root.GetComponentInChildren<ArmorManager>() && other.transform.root != this.transform.root)
            {
                Debug.Log("EMP collision detected");
                other.transform.root.GetComponentInChildren<ArmorManager>().TakeDamage(damageParticle);
            }               

            i++;
        }

        // Refresh numCollision to 0
        TargetBank checkBank = currentTargets.Find(a => a.target.gameObject == other.transform.root.gameObject);
        checkBank.numCollisions = 0;
    }

    #region Coroutines
    /// <summary>
    /// Puts the car into the shocked state for a set time. With shockSpawn true it attaches an EMP
    /// shock effect whose particle shape uses the car's Body mesh, so the effect follows the car's
    /// outline.
    /// </summary>
    IEnumerator shockSystem(float seconds, TargetBank target, bool shockSpawn)
    {
        if (shockSpawn == true)
        {
            GameObject shock = Instantiate(this.EMPShock, target.target.transform);
            ParticleSystem.ShapeModule shapeModule = shock.GetComponent<ParticleSystem>().shape;

            Mesh mesh = target.target.transform.Find("Body").GetComponent<MeshFilter>().mesh;
            shapeModule.mesh = mesh;
            Debug.Log("Mesh of our target is " + target.target.transform.root.Find("Body").name);
        }

 
        // Read from the target root itself, the object stored in TargetBank.
        CarController controller = target.target.transform.GetComponent<CarController>();

        //Set wheels we access to have custom friction curves
        for (int cnt = 0; cnt < controller.throttleWheels.Count; cnt++)
        {
            // Each wheel entry is read, changed and stored back into the list. Wheels named FL and
            // FR get the front curves and BL and BR the rear ones; a wheel with any other name
            // only has its flags changed.
            var wheel = controller.throttleWheels[cnt];
            wheel.customCurve = true;
            wheel.driftEnabled = false;

            if (wheel.throttleWheel.name == "FL" || wheel.throttleWheel.name == "FR")
            {
                wheel.throttleWheel.forwardFriction = frontOpponentForwardFriction;
                wheel.throttleWheel.sidewaysFriction = frontOpponentSidewaysFriction;
            }
            else if (wheel.throttleWheel.name == "BL" || wheel.throttleWheel.name == "BR")
            {
                wheel.throttleWheel.forwardFriction = rearOpponentForwardFriction;
                wheel.throttleWheel.sidewaysFriction = rearOpponentSidewaysFriction;
            }
            controller.throttleWheels[cnt] = wheel;
        }

        //Wait for wheel friction
        yield return new WaitForEndOfFrame();
        // The wait starts after the end of the current frame; with the default of 2.5 the car
        // stays shocked about 2.5 seconds after its latest hit.
        yield return new WaitForSeconds(seconds);

        //Update the struct with new values
        for (int cnt = 0; cnt < controller.throttleWheels.Count; cnt++)
        {
            var wheel = controller.throttleWheels[cnt];
            // Clearing customCurve and re-enabling drift is the only restore step; the friction
            // curve values assigned above stay on the wheels.
            wheel.customCurve = false;
            wheel.driftEnabled = true;
            controller.throttleWheels[cnt] = wheel;
        }

        // Destroy EMP Shock
        if (target.target.transform.Find("EMP Shock(Clone)"))
        {
            // Removes the effect spawned by the first hit, found by its instance name under the
            // car.
            Destroy(target.target.transform.Find("EMP Shock(Clone)").gameObject);
        }


        // Ends tracking, so the car's next hit is treated as a first hit and spawns a new effect.
        currentTargets.RemoveAll(a => a.target == target.target);
    }

    /// <summary>
    /// Spawns the shock effect on the car and waits the given time. It then clears shockLock on a
    /// copy of the entry and writes that copy over the car's current list entry.
    /// </summary>
    IEnumerator checkEMPContact(float seconds, TargetBank target)
    {
        GameObject shock = Instantiate(this.EMPShock, target.target.transform);
        ParticleSystem.ShapeModule shapeModule = shock.GetComponent<ParticleSystem>().shape;

        Mesh mesh = target.target.transform.Find("Body").GetComponent<MeshFilter>().mesh;
        shapeModule.mesh = mesh;
        Debug.Log("Mesh of our target is " + target.target.transform.root.Find("Body").name);

        //Wait for wheel friction
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(seconds);


        // Set shockLock to false
        target.shockLock = false;
        int index = currentTargets.FindIndex(a => a.target == target.target);
        currentTargets[index] = target;
    }

    /// <summary>
    /// Same timed shockLock reset as checkEMPContact, without spawning an effect.
    /// </summary>
    IEnumerator checkEMPContactNoSpawn(float seconds, TargetBank target)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(seconds);
        target.shockLock = false;

        int index = currentTargets.FindIndex(a => a.target == target.target);
        currentTargets[index] = target;
    }

    #endregion
}
