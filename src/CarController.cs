using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Linq;

[RequireComponent(typeof(InputManager))]
[RequireComponent(typeof(Rigidbody))]
public class CarController : MonoBehaviour
{
	InputManager im;

	public List<WheelBank> throttleWheels;
	public List<WheelCollider> steeringWheels;
	public List<GameObject> meshes;
    public float strengthCoefficient = 10000;
    public float maxForwardTorque = 2500;
    public float acceleration = 1;
    public float bAcceleration = 1;
    public float accelCeiling = 20f;
    public float rechargeFactor = 1.5f;
    public float maxTurn = 20;
    public float topSpeed = 200;
    private float currentTorque;

	public float currSpeed;
    public Slider armorSlider;

    private List<WheelBank> frontWheels;
    private List<WheelBank> rearWheels;

	[Header("Front Drift Forward Friction")]
	public float frontForExtremumSlip = 0.4f;
	public float frontForExtremumValue = 1f;
	public float frontForAsymptoteSlip = 0.8f;
	public float frontForAsymptoteValue = 0.5f;
	public float frontForStiffness = 0.5f;

	[Header("Front Drift Sideways Friction")]
	public float frontSideExtremumSlip = 0.4f;
	public float frontSideExtremumValue = 1f;
	public float frontSideAsymptoteSlip = 0.8f;
	public float frontSideAsymptoteValue = 0.5f;
	public float frontSideStiffness = 0.5f;

	private WheelFrictionCurve frontDriftForwardFriction;
	private WheelFrictionCurve frontDriftSidewaysFriction;

	[Header("Rear Drift Forward Friction")]
	public float rearForExtremumSlip = 0.4f;
	public float rearForExtremumValue = 1f;
	public float rearForAsymptoteSlip = 0.8f;
	public float rearForAsymptoteValue = 0.5f;
	public float rearForStiffness = 0.5f;

	[Header("Rear Drift Sideways Friction")]
	public float rearSideExtremumSlip = 0.4f;
	public float rearSideExtremumValue = 1f;
	public float rearSideAsymptoteSlip = 0.8f;
	public float rearSideAsymptoteValue = 0.5f;
	public float rearSideStiffness = 0.5f;

	private WheelFrictionCurve rearDriftForwardFriction;
	private WheelFrictionCurve rearDriftSidewaysFriction;

	private WheelFrictionCurve frontNormalForwardFriction;
	private WheelFrictionCurve frontNormalSidewaysFriction;
	private WheelFrictionCurve rearNormalForwardFriction;
	private WheelFrictionCurve rearNormalSidewaysFriction;

	public Transform driftParticles;
    private Transform[] childDriftParticles;
    
	private List<ParticleSystem> leftDriftParticles;
	private List<ParticleSystem> rightDriftParticles;
    private PointReservoir armor;

    [Space(20)]
	public float boosterThrust = 20;
    public float boosterUsage = 0.5f;
    public GameObject ability;

	[SerializeField]
	private float m_DownForce = 100f;
    public GameObject crashImpact;

    public AudioSource Engine;
    public int[] gearRatio;

    [Range(0, 1)]
    [SerializeField]
    private float m_SteerHelper;

    [Range(0, 1)]
    [SerializeField]
    private float m_TractionControl;

    [SerializeField]
    private float m_SlipLimit;

    public Transform CM;
    private Vector3 CoM;

	public GameObject tailLight;
	private Rigidbody rb;

	private Renderer tailLightRenderer;
    public Material tailLightInactive;
    public Material tailLightActive;

	public float brakeStrength;

    private float m_OldRotation;

    private bool angularResetLock = false;

    [HideInInspector]
    public bool tcActive;
    [HideInInspector]
    public bool completelyGround = true;

    private bool wasDrifting = false;
    private bool previouslyDrifting = false;

    private Vector3 previousVelocity = Vector3.zero;

    void OnEnable()
    {
        foreach(WheelBank wb in throttleWheels)
        {
            // Substeps are set on one collider because Unity applies this setting to every wheel
            // on the same rigidbody.
            wb.throttleWheel.ConfigureVehicleSubsteps(5, 12, 15);
        }
    }

    void Start()
	{
		//Generically grabs the reference from itself
		im = GetComponent<InputManager>();
        //Gets the reference to its rigidbody
        rb = GetComponent<Rigidbody>();
        //Sets the current speed as the magnitude of its velocity
        currSpeed = rb.velocity.magnitude;

        //Sets up the front wheel drift friction values
        frontDriftForwardFriction = new WheelFrictionCurve
		{
			extremumSlip = frontForExtremumSlip,
			extremumValue = frontForExtremumValue,
			asymptoteSlip = frontForAsymptoteSlip,
			asymptoteValue = frontForAsymptoteValue,
			stiffness = frontForStiffness
		};

		frontDriftSidewaysFriction = new WheelFrictionCurve
		{
			extremumSlip = frontSideExtremumSlip,
			extremumValue = frontSideExtremumValue,
			asymptoteSlip = frontSideAsymptoteSlip,
			asymptoteValue = frontSideAsymptoteValue,
			stiffness = frontSideStiffness
		};

		//Sets up the rear wheel drift friction values
		rearDriftForwardFriction = new WheelFrictionCurve
		{
			extremumSlip = rearForExtremumSlip,
			extremumValue = rearForExtremumValue,
			asymptoteSlip = rearForAsymptoteSlip,
			asymptoteValue = rearForAsymptoteValue,
			stiffness = rearForStiffness
		};

		rearDriftSidewaysFriction = new WheelFrictionCurve
		{
			extremumSlip = rearSideExtremumSlip,
			extremumValue = rearSideExtremumValue,
			asymptoteSlip = rearSideAsymptoteSlip,
			asymptoteValue = rearSideAsymptoteValue,
			stiffness = rearSideStiffness
		};

        //Sets up the torque to have the amount of max torque remaining after traction control is taken into account
        currentTorque = maxForwardTorque - (m_TractionControl * maxForwardTorque);

        //Grabs the tail light renderer for updating the materials
		tailLightRenderer = tailLight.GetComponent<Renderer>();

		//Enables drifting on every wheel and gives it its index
        for (int i = 0; i < throttleWheels.Count; i++)
        {
            WheelBank wb = throttleWheels[i];
            wb.driftEnabled = true;
            //Sets up the index by sequentially adding to i for every wheel
            wb.idx = i;

            // WheelBank is a struct, so the loop works on a copy; writing it back is what makes
            // driftEnabled and idx stick in the list.
            throttleWheels[i] = wb;
        }

		//Setup the front/rear wheel lists to ensure they are proper
		frontWheels = throttleWheels.FindAll(a => 
			a.throttleWheel.name.Contains("FL") ||
			a.throttleWheel.name.Contains("FR")
		);

		rearWheels = throttleWheels.FindAll(a => 
			a.throttleWheel.name.Contains("BL") ||
			a.throttleWheel.name.Contains("BR")
		);

        //Takes the normal friction curves from the first front and the first rear wheel
        frontNormalForwardFriction = frontWheels.Find(a => 
            a.throttleWheel.name.Contains("FL") || a.throttleWheel.name.Contains("FR")
        ).throttleWheel.forwardFriction;
        frontNormalSidewaysFriction = frontWheels.Find(a => 
            a.throttleWheel.name.Contains("FL") || a.throttleWheel.name.Contains("FR")
        ).throttleWheel.sidewaysFriction;

        rearNormalForwardFriction = rearWheels.Find(a => 
            a.throttleWheel.name.Contains("BL") || a.throttleWheel.name.Contains("BR")
        ).throttleWheel.forwardFriction;
        rearNormalSidewaysFriction = rearWheels.Find(a => 
            a.throttleWheel.name.Contains("BL") || a.throttleWheel.name.Contains("BR")
        ).throttleWheel.sidewaysFriction;

        //Reference to the armor pointreservoir
        armor = transform.Find("Armor").GetComponent<PointReservoir>();

        if(CM)
        { //If center of mass isn't null, initialize all centers of mass to it and set its rigidbody's center of mass to it
            rb.centerOfMass = CM.localPosition;

			foreach(var wb in throttleWheels)
			{
				// All wheels share the car's rigidbody, so this rewrites the same center of mass.
				wb.throttleWheel.attachedRigidbody.centerOfMass = CM.localPosition;
			}

            CoM = rb.centerOfMass;
        }
        else
        { //Otherwise, just initialize everything to its own center of mass
			foreach (var wb in throttleWheels)
			{
				wb.throttleWheel.attachedRigidbody.centerOfMass = rb.centerOfMass;
			}

            CoM = rb.centerOfMass;
		}

        if(armorSlider)
        {
            if(transform.tag == "Player")
            {
                StartCoroutine(SetArmorSlider());
            }
        }

        throttleWheels[0].throttleWheel.ConfigureVehicleSubsteps(5, 12, 15);
    }

    private IEnumerator SetArmorSlider()
    {
        // Waits a frame so PointReservoir has set its points before the slider range is read.
        yield return new WaitForEndOfFrame();

        armorSlider.maxValue = transform.Find("Armor").GetComponent<PointReservoir>().points;
        armorSlider.value = transform.Find("Armor").GetComponent<PointReservoir>().points;
    }

	//All physic calculations are done in the fixed update.
	//Specifically, all moving or physics calculations
	void FixedUpdate()
	{
        //Sets the current speed to the magnitude of its velocity
		currSpeed = rb.velocity.magnitude;

        AddDownForce();

        //Traction control is one thing
        TractionControl();
        SteerHelper();
        
        //If they want to boost, add some force to its own transform if it can
        if(im.boost)
        {
            // Boost requires full throttle exactly, not merely positive throttle.
            if(im.throttle == 1)
            {
                Boost();
            }
        }

        DriftTurn(im.drift);

        if(im.brake)
        {
			tailLightRenderer.material = tailLightActive;
        }
        else
        {
			tailLightRenderer.material = tailLightInactive;
		}
        //Constraints throttle to -1f <= ... <= 1f
        float throttle = Mathf.Clamp(im.throttle, -1f, 1f);
        
        //For every wheel, move the meshes in the right position to the position of the collider
        for(int i = 0; i < throttleWheels.Count; i++)
		{
			Quaternion quat;
			Vector3 pos;

			throttleWheels[i].throttleWheel.GetWorldPose(out pos, out quat);

			// meshes must be ordered to match throttleWheels index for index and hold at least as
			// many entries.
			meshes[i].transform.position = pos;
			meshes[i].transform.rotation = quat;
		}

        //Configures the physics for each wheel
        foreach(WheelBank wb in throttleWheels)
        {
            WheelCollider wcoll = wb.throttleWheel;
            WheelHit wh;
            wcoll.GetGroundHit(out wh);        //Gets the ground hit the wheel has experienced

            //Accelerating forward
            if(im.throttle > 0)
            {
                // Boost lets throttle torque continue past topSpeed.
                if(currSpeed <= topSpeed || im.boost)
                {
                    //If we aren't braking and traction control isn't on
                    if(!im.brake && !tcActive)
                    {
                        //Set the wheel's motor torque to the maximum forward torque and release the brake
                        wcoll.motorTorque = maxForwardTorque * Mathf.Clamp(im.throttle, 0f, 1f);
                        if(!im.brake)
                        {
                            wcoll.brakeTorque = 0;
                        }
                    }
                    else
                    {
                        //Otherwise, if we are braking, don't set the brake torque to 0
                        wcoll.motorTorque = 0;
                    }
                }
                else
                {
                    //Otherwise, set the wheel's motor torque to 0
                    wcoll.motorTorque = 0;
                }
            }
            else if(im.brake)
            {
                wcoll.motorTorque = 0f;
                // Brake torque here applies only when throttle is not positive; with throttle
                // forward, braking just withholds motor torque.
                wcoll.brakeTorque = brakeStrength * bAcceleration;
            } else
            {
                wcoll.motorTorque = 0f;
                // With no throttle and no brake, half brake torque acts as engine braking so the
                // car coasts down.
                wcoll.brakeTorque = brakeStrength / 2f * bAcceleration;
            }

            //Reversing, limited by speed and rpm
            if(im.throttle < 0)
            {
                // Reverse gets 40% of forward torque and is cut once the wheel passes 3000 rpm
                // either way.
                if(currSpeed < topSpeed && Mathf.Abs(wcoll.rpm) < 3000)
                {
                    wcoll.motorTorque = maxForwardTorque * throttle * 0.4f;
                    if(!im.brake)
                    {
                        wcoll.brakeTorque = 0;
                    }
                }
                else
                {
                    wcoll.motorTorque = 0;
                }
            }

            // The throttle wheel's collider must be the same instance listed in steeringWheels for
            // it to steer.
            if(steeringWheels.Contains(wcoll))
            {
                float targetSteer = maxTurn;

                targetSteer *= im.steer;
                wcoll.steerAngle = targetSteer;
            }
        }
    }

    void LateUpdate()
    {
        // Keeps the center of mass pinned, since Unity recalculates it when colliders change.
        if(rb.centerOfMass != CoM)
        {
		    GetComponent<Rigidbody>().centerOfMass = CoM;
        }
    }

    void AddDownForce()
    {
        foreach (WheelBank wb in throttleWheels)
        {
            //Adds downforce based on the car's velocity for every grounded wheel
            if (wb.throttleWheel.isGrounded)
            {
                // Applied once per grounded wheel, so downforce scales with both speed and contact
                // count: four grounded wheels at 10 m/s and m_DownForce 100 push down with 4 × 100
                // × 10 × 10 = 40000 N.
                rb.AddForce(-transform.up * m_DownForce * rb.velocity.magnitude * 10f);
            }
        }
    }

     void Update()
	{
        EngineSound();        

		ActivateAbility(im.ability);
	}
    
    void SteerHelper()
    {
        // Any airborne wheel (zero ground normal) aborts the helper without updating
        // m_OldRotation.
        for (int i = 0; i < 4; i++)
        {
            WheelHit wheelhit;
            throttleWheels[i].throttleWheel.GetGroundHit(out wheelhit);
            if (wheelhit.normal == Vector3.zero)
            {
                return;
            }
        }

        // Skips frames where yaw changed by 10 degrees or more, which also covers the wrap from
        // 359 to 0.
        if (Mathf.Abs(m_OldRotation - transform.eulerAngles.y) < 10f)
        {
            // Rotates velocity by a fraction of the yaw change so the car's motion follows its
            // heading; m_SteerHelper 1 turns velocity fully with the body, 0 not at all.
            var turnadjust = (transform.eulerAngles.y - m_OldRotation) * (m_SteerHelper);
            Quaternion velRotation = Quaternion.AngleAxis(turnadjust, Vector3.up);
            rb.velocity = velRotation * rb.velocity;
        }

        m_OldRotation = transform.eulerAngles.y;
    }

    public void LerpToSteerAngle(float targetSteer)
    {
        foreach (WheelCollider steer in steeringWheels)
        {
            // Lerping by deltaTime moves only a fraction of the gap each frame, so the angle eases
            // toward the target without reaching it at once.
            float currSteerAngle = Mathf.Lerp(steer.GetComponent<WheelCollider>().steerAngle, targetSteer, Time.deltaTime);
            steer.GetComponent<WheelCollider>().steerAngle = currSteerAngle;
            // Mesh yaw follows raw steer input with a -90 degree offset, not the lerped collider
            // angle.
            steer.transform.localEulerAngles = new Vector3(0f, (im.steer * maxTurn) -90 , 0f);
        }
    }

    void TractionControl()
    {
        {
            WheelHit wheelHit;
            tcActive = false;
            // Assumes at least four entries in throttleWheels; fewer throws an index error.
            for (int i = 0; i < 4; i++)
            {
                throttleWheels[i].throttleWheel.GetGroundHit(out wheelHit);

                AdjustTorque(wheelHit.forwardSlip, wheelHit.sidewaysSlip, throttleWheels[i].throttleWheel);
            }
        }
    }

    void AdjustTorque(float forwardSlip, float sidewaysSlip, WheelCollider wheel)
    {
        // Traction control only cuts in outside drifts and for 3 seconds after wasDrifting is set,
        // so drift slip is not treated as loss of grip.
        if(sidewaysSlip >= m_SlipLimit && Mathf.Abs(currSpeed) > 1f && !im.drift && !wasDrifting)
        {
            // tcActive stays set for the step once any wheel slips.
            tcActive = true;
            wheel.motorTorque = 0;
            // Brake grows with sideways slip; the + 1 keeps a small brake even at the threshold.
            wheel.brakeTorque = brakeStrength * 0.75f * Mathf.Abs(sidewaysSlip) + 1f;
        }
    }

    //Sets the values of all wheel frictions based on its drifting state
    //If its drifting, sets the friction to the set drift friction values
    //Otherwise, sets friction back to the wheels' normal friction
    void DriftTurn(bool drifting)
    {
        // Other scripts set the wheel flags in throttleWheels, so the side lists are read from it.
        frontWheels = throttleWheels.FindAll(a => frontWheels.Exists(f => f.idx == a.idx));
        rearWheels = throttleWheels.FindAll(a => rearWheels.Exists(r => r.idx == a.idx));
        if(drifting)
        {
			// Counts only drift-enabled wheels per side; a side with none shows no smoke.
			var ctLeftWheels = throttleWheels.FindAll(a =>
				(a.throttleWheel.name.Contains("FL") || a.throttleWheel.name.Contains("BL")) && a.driftEnabled
			).Count;
			var ctRightWheels = throttleWheels.FindAll(a =>
				(a.throttleWheel.name.Contains("FR") || a.throttleWheel.name.Contains("BR")) && a.driftEnabled
			).Count;

            // Positive steer shows the _L smoke and hides the rest; below 20 speed the current
            // effects are left as they were.
            if(im.steer > 0 && ctLeftWheels > 0)
            {
                foreach(Transform dp in driftParticles)
                {
                    // Only direct children are toggled, so nested particle objects keep their
                    // state.
                    if(dp.parent == driftParticles.transform && currSpeed > 20f)
                    {
                        if(dp.name.Contains("_L"))
                        {
                            dp.gameObject.SetActive(true);
                        }
                        else
                        {                            
                            dp.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else if(im.steer < 0 && ctRightWheels > 0)
            {
                foreach(Transform dp in driftParticles)
                {
                    if(dp.parent == driftParticles.transform && currSpeed > 20f)
                    {
                        if(dp.name.Contains("_R"))
                        {
                            dp.gameObject.SetActive(true);
                        }
                        else
                        {
                            dp.gameObject.SetActive(false);
                        }
                    }
                }
            }

            foreach(var wb in frontWheels)
            {
				// Wheels flagged customCurve or driftCustom keep their own curves while drifting.
				if (wb.driftEnabled && !wb.driftCustom && !wb.customCurve)
				{
					wb.throttleWheel.sidewaysFriction = frontDriftSidewaysFriction;
					wb.throttleWheel.forwardFriction = frontDriftForwardFriction;
				}
			}

			foreach (var wb in rearWheels)
			{
                if(wb.driftEnabled && !wb.driftCustom && !wb.customCurve)
                {
					wb.throttleWheel.sidewaysFriction = rearDriftSidewaysFriction;
					wb.throttleWheel.forwardFriction = rearDriftForwardFriction;
                }
			}

            previousVelocity = rb.velocity;
            // Heavy angular drag while drifting keeps the slide from spinning out.
            rb.angularDrag = 1.6f;

			previouslyDrifting = true;
        }
        else
        {
            // After a drift, drag eases back toward 0.1 over several seconds rather than snapping.
            rb.angularDrag = Mathf.Lerp(rb.angularDrag, 0.1f, Time.fixedDeltaTime / 3f);
            if(previouslyDrifting && !angularResetLock)
            {
                StartCoroutine(ResetAngularVelocity());
                previouslyDrifting = false;
            }

            foreach (Transform dp in driftParticles)
			{
				if (dp.parent == driftParticles.transform)
				{
                    dp.gameObject.SetActive(false);
                }
            }

			foreach (var wb in frontWheels)
			{
                // nonNormalCurve wheels keep their drift or custom curve when the drift ends.
                if(!wb.customCurve && !wb.nonNormalCurve)
                {
					wb.throttleWheel.sidewaysFriction = frontNormalSidewaysFriction;
					wb.throttleWheel.forwardFriction = frontNormalForwardFriction;
                }
			}

			foreach (var wb in rearWheels)
			{
                if(!wb.customCurve && !wb.nonNormalCurve)
                {
					wb.throttleWheel.sidewaysFriction = rearNormalSidewaysFriction;
					wb.throttleWheel.forwardFriction = rearNormalForwardFriction;
                }
			}
        }
    }

	IEnumerator ResetAngularVelocity()
	{
        // angularResetLock and wasDrifting stay true for 3 seconds, keeping traction control off
        // during that time.
        angularResetLock = true;
        Debug.Log("Resetting Angular Velocity");
		wasDrifting = true;
        yield return new WaitForSeconds(3f);

		wasDrifting = false;
        Debug.Log("Done Resetting");
        angularResetLock = false;
    }

    void EngineSound()
    {
        // If no gear threshold exceeds currSpeed, gearNum stays at the last gear, so a speed above
        // it (but not above topSpeed) is measured against the last band.
        int gearNum = gearRatio.Length - 1;
        for(int  i = 0; i < gearRatio.Length; i++)
        {
            if(gearRatio[i] > currSpeed)
            {
                gearNum = i;
                break;
            }
        }

        float gearMinSpeed;
        float gearMaxSpeed;

        gearMinSpeed = 0f;
        gearMaxSpeed = 0f;

        if(gearNum == 0)
        {
            gearMinSpeed = 0f;
            gearMaxSpeed = gearRatio[gearNum];
        }
        else
        {
            gearMinSpeed = gearRatio[gearNum-1];
            gearMaxSpeed = gearRatio[gearNum];
        }

        float enginePitch = 0;

        // Above topSpeed the pitch is pinned at 2, the top of the normal 1..2 range.
        if(currSpeed > topSpeed)
        {
            enginePitch = 2;
        }
        else
        {
            // Maps speed within the current gear band to a pitch from 1 to 2. With gearRatio {20,
            // 40, 60} and currSpeed 30, the band is 20..40 and pitch is (30 - 20) / 20 + 1 = 1.5.
            enginePitch = (currSpeed - gearMinSpeed) / (gearMaxSpeed - gearMinSpeed) + 1;
        }

        Engine.pitch = enginePitch;
    }

    void Boost()
    {
        // Boosting needs more than 20 armor points; below that the boost request is cleared so it
        // must be pressed again.
        if(transform.Find("Armor").GetComponent<PointReservoir>().points > 20)
        {
            rb.AddRelativeForce(Vector3.forward * boosterThrust);
            
            // Boost burns armor at boosterUsage per physics step, so cost depends on the fixed
            // timestep.
            transform.Find("Armor").GetComponent<PointReservoir>().takeDeduction(boosterUsage);

            if(armorSlider)
            {
                if(transform.tag == "Player")
                {
                    armorSlider.value = transform.Find("Armor").GetComponent<PointReservoir>().points;                    
                }
            }
        }
        else
        {
            im.boost = false;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.transform.GetComponentInChildren<ArmorManager>())
        {
            //The car being collided with
            PointReservoir armorPointReservoir = collision.transform.Find("Armor").GetComponent<PointReservoir>();
            //The amount of energy the collision carries
            float collisionAmt;

            // Damage uses only this car's own mass and speed, so the faster car deals more
            // regardless of the other car's motion; each car in a crash runs this handler against
            // the other.
            collisionAmt = KineticEnergy(GetComponent<Rigidbody>());

            //Takes the collision's toll on the other car
            armorPointReservoir.takeDeduction(collisionAmt/1000f);

            //If this is meant to have the slider, update the slider
            if(armorSlider)
            {
				if (transform.tag == "Player")
				{
					armorSlider.value = armor.points;
				}
			}

            ContactPoint[] contactArray = collision.contacts;
            foreach(ContactPoint cp in contactArray)
            {
                Quaternion rot = Quaternion.LookRotation(cp.normal);
                GameObject particle = Instantiate(crashImpact, cp.point, rot);
                Debug.Log("Deduction is currently " + collisionAmt);
                // Since collisionAmt cancels, volume is 0.1 for any nonzero energy, and 0 at zero
                // energy.
                particle.GetComponent<AudioSource>().volume = collisionAmt > 0f ? collisionAmt/(collisionAmt*10) : 0f;
            }
        }
        else if(collision.gameObject.tag == "Energy")
		{
			// Touching the solid part of an energy object stops the charge sound.
			transform.Find("ChargeSound").gameObject.SetActive(false);
		}
    }

	void OnTriggerStay(Collider other)
    {
        //If it collides with an area tagged "Energy", increase its energy a little bit
		if(other.transform.tag == "Energy")
        {
            transform.Find("ChargeSound").gameObject.SetActive(true);
            // Charge pitch rises from 1 at empty to 2 at full armor.
            transform.Find("ChargeSound").GetComponent<AudioSource>().pitch = armor.points / armor.maxPoints + 1f;
			// Recharge runs every physics step inside the zone, so the amount per second depends
			// on the fixed timestep.
			armor.takeAddition(rechargeFactor);
            if(armorSlider)
            {
				if (transform.tag == "Player")
				{
					armorSlider.value = armor.points;
				}
			}
        }
    }

	void OnTriggerExit(Collider other)
	{
        if (other.transform.tag == "Energy")
		{
			transform.Find("ChargeSound").gameObject.SetActive(false);
		}
	}

    //Energy of a collision, used for the damage it deals
    float KineticEnergy(Rigidbody rb)
    {
        // This is half mass times speed, not speed squared, so damage grows linearly with speed: a
        // 1000 kg car at 20 m/s gives 10000, which the collision handler divides by 1000 for 10
        // armor points.
        return .5f * rb.mass * rb.velocity.magnitude;
    }
    
    //Whether or not the ability is enabled
    void ActivateAbility(bool ability)
    {
        //If the ability isn't null,
        if(this.ability)
        {
            //Get its ability manager
            AbilityManager am = this.ability.GetComponent<AbilityManager>();
            //If it is enabled,
            if(ability)
            {
                //Activate the ability
                am.abilityEnabled = true;
            }
            else
            {
                //Otherwise, deactivate it
                am.abilityEnabled = false;
            }
        }
    }

    //For drawing debug info
    void OnDrawGizmos()
    {
		//Display the optionally given center of mass
		Gizmos.color = Color.cyan;
		// CoM is in local space but is added to world position without rotation, so the sphere is
		// off when the car is turned.
		Gizmos.DrawWireSphere(transform.position + CoM, .25f);
    }

    [System.Serializable]
    public struct WheelBank
    {
        public int idx;
        public bool customCurve;
        public bool nonNormalCurve;
        public bool driftEnabled;
        public bool driftCustom;
        [SerializeField]
        public WheelCollider throttleWheel;
    }
}
