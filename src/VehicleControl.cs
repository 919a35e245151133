/*
 * Drives a Rigidbody car through its WheelColliders. HandleMotor takes one set of driver inputs,
 * stores throttle and steering, sets motor torque and steer angle per wheel, and then calls
 * Braking, Boosting and GearShifting in that order. FixedUpdate derives speed in mph and engine
 * RPM, then runs traction control, dirt drag, downforce, spinout and drift friction changes, wheel
 * visuals, audio and brake lights. Start must run first: it builds the gear speed thresholds,
 * creates the audio sources and calls SetupWheels, which stores each wheel's baseline friction in
 * m_wheelDatas so later steps can restore it. The paths share state through fields rather than
 * arguments, so throttle, handBraking, inDrift, inSpinout, reversing, tcActive and m_currentGear
 * written in one are read by the others on later calls.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("SPB Vehicle Physics 2.0/Vehicle Movement/VehicleControl")]
[RequireComponent(typeof(Rigidbody))]
// Please read the script reference for documentation as well as the read me. This vehicle physics script is designed to be highly moddable. You can change it up as much as you like and/or add new features
public class VehicleControl : MonoBehaviour
{
    /// <summary>
    /// A local-space offset that LateUpdate copies onto the Rigidbody whenever the two differ.
    /// OnDrawGizmos also marks it in the scene view.
    /// </summary>
    public Vector3 centerOfMass;
    /// <summary>
    /// With Auto, GearShifting picks gears from speed and engine RPM. With Manual, it changes gear
    /// only when the shift-up or shift-down inputs are true.
    /// </summary>
    public GearBox Transmission;
    /// <summary>
    /// SetupWheels reads this once, from Start. BestSetup, Drift and Grip overwrite both friction
    /// curves on every collider, while Custom keeps the curves as authored on the colliders.
    /// </summary>
    [Tooltip("If you're too lazy to configure the wheel colliders yourself, choose one of the wheel collider setups I've made in the script. Types are: Drift: Low friction, Grip: high friction, Best Setup: the best results a wheel collider can give you.")]
    public Handling CarHandlingType = Handling.BestSetup;
    // array full of wheel objects. You create them in the inspector by clicking on the arrow next to the array and entering a number for the array size
    public CarWheel[] wheels = new CarWheel[0];
    /// <summary>
    /// HandleMotor lerps from this angle toward lowestSteer as the Rigidbody's speed rises, then
    /// scales the result by the steer input.
    /// </summary>
    [Range(0f, 90f)]
    [Tooltip("the highest steer angle at low speeds")]
    public float maxSteer = 25;
    /// <summary>
    /// When on, TractionControl cuts drive on slipping wheels each physics step, and Spinouts does
    /// nothing at all.
    /// </summary>
    [Tooltip("if you dont wan't spinouts, this options disables it")]
    public bool tractionControl;
    /// <summary>
    /// Applies yaw, pitch or roll torque in HandleMotor while wheels are off the ground and the car
    /// is above 5 mph.
    /// </summary>
    [Tooltip("spin and flip car in air")]
    public bool stuntAssist;
    [Range(0f, 90f)]
    [Tooltip("the highest steer angle at high speeds")]
    public float lowestSteer = 10;
    /// <summary>
    /// throttle is the raw accel argument and may be negative, which means braking or reversing.
    /// Braking overwrites brake with 0 or 1 on every wheel pass.
    /// </summary>
    [HideInInspector]
    public float throttle, brake;
    /// <summary>
    /// speedSteerFactor is the velocity in m/s (not mph) divided by this value. With 100, the steer
    /// angle reaches lowestSteer at 100 m/s, about 224 mph, because Lerp clamps the factor at 1.
    /// </summary>
    [Tooltip("the number that determines how fast the steering subsides")]
    public float speedSteerRate = 100f;
    /// <summary>
    /// Spinouts compares its timer against this many seconds of hard steering and throttle before
    /// it drops sideways grip on powered wheels.
    /// </summary>
    [Range(0f, 6f)]
    [Tooltip("time until the car starts to lose traction and does burnouts and donuts and other cool stuff. Physically speaking, kind of unrealistic. But we're dealing with an arcade racer here. This option is disabled with the use of Traction Control")]
    public float slipTime = 2.5f;
    /// <summary>
    /// A copy of the steer argument clamped to -1..1. Spinouts and DriftAssist read it to decide
    /// whether steering is held.
    /// </summary>
    [Range(-1, 1)]
    private float steerInput;
    /// <summary>
    /// AddDownForce pushes along the car's down axis once per grounded wheel, with speed ×
    /// downForce × 10. For example, 20 m/s with the default 5 and four grounded wheels gives 1000 N
    /// each, 4000 N in total.
    /// </summary>
    [Header("Driving")] [Space(2)]
    [Tooltip("the downward push on the car as it speeds up. Adds grip")]
    [Range(0f, 10f)]
    public float downForce = 5;
    /// <summary>
    /// Compared in mph with m_currentSpeed. Motor torque is cut above it, it sets the gear
    /// thresholds in Start, and it is the RPM divisor in the top gear.
    /// </summary>
    [Tooltip("top speed in gear D")]
    public float topSpeed = 150;
    /// <summary>
    /// In mph. Reverse torque is applied only below this speed.
    /// </summary>
    [Tooltip("top speed in gear R")]
    public float topReverseSpeed = 50;
    /// <summary>
    /// Also sets revRate (maxTorque / 1000), the rate at which engine pitch follows RPM. Reverse
    /// drive uses 40% of it.
    /// </summary>
    [Tooltip("AKA acceleration")]
    public float maxTorque = 2500;
    /// <summary>
    /// Sizes privateGearRatio. Gear indices run from 0 to Gears - 1, and there is no separate
    /// reverse index.
    /// </summary>
    [Tooltip("number of drive gears the car has excluding the reverse gear.")]
    public int Gears = 6;
    /// <summary>
    /// ShiftToAppropriateGear holds Shifting true for this many seconds before it writes the new
    /// gear.
    /// </summary>
    [Tooltip("The time it takes for the car to change into the approprite gear")]
    public float gearShiftDelay = 0.1f;
    /// <summary>
    /// FixedUpdate adds 1 - dirtResistance to the Rigidbody drag while a grounded wheel stands on a
    /// collider tagged "Dirt", so 1 adds no drag and 0 adds a full 1.
    /// </summary>
    [Range(0, 1f)]
    [Tooltip("The higher the value, the easier your car can travel over mud and dirt without slowing down too much. And vice versa. In an ideal situation, sports cars would have a low dirt resistance, while trucks and buggies would have a higher resistance")]
    public float dirtResistance = 0.5f;
    /// <summary>
    /// When true, HandleMotor and Braking zero motor and brake torque on every wheel instead of
    /// reading the inputs.
    /// </summary>
    public bool DisableControls;
    // Other crap
    private Rigidbody m_Rigidbody;
    /// <summary>
    /// One entry per wheel, in the same order as wheels. Each holds the friction curves captured in
    /// SetupWheels after any preset, and Spinouts, DriftAssist and Braking ease or reset toward
    /// these.
    /// </summary>
    private WheelData[] m_wheelDatas;
    [HideInInspector]
    public int m_currentGear;
    [HideInInspector]
    public float m_engineRPM, m_currentSpeed;
    [HideInInspector]
    public float[] privateGearRatio;
    [HideInInspector]
    public AnimationCurve[] powerCurves;
    /// <summary>
    /// Each is a child AudioSource made by SetupSound in Start. turboSound and boostSound exist
    /// only when their clips are set, and the code that uses them checks the same clips first.
    /// </summary>
    private AudioSource gearSound, engineSound, crashSound, boostSound, turboSound;
    [Header("Braking")] [Space(2)]
    public float maxBrakeTorque = 2000f;
    [Tooltip("how much strength the handbraking slip has has based on this slider")]
    [Range(0.02f, 0.1f)]
    public float handBrakeSlipStrength = 1;
    [Header("Driving Assists")]
    [Tooltip("Increases wheel slip when sliding to give more control of a skid")]
    public bool DriftHelper = true;
    [Tooltip("wheel slip threshold at wheich the assist will activate")]
    public float tractionControlSlipLimit = 0.3f, driftAssistSlipLimit = 0.1f;
    /// <summary>
    /// True while a shift coroutine waits. It blocks new automatic upshifts, manual upshifts and
    /// automatic downshifts not caused by the handbrake, and it mutes the turbo whistle.
    /// </summary>
    [HideInInspector] public bool Shifting;
    /// <summary>
    /// FixedUpdate sets this when throttle is at or below 0 and the first wheel turns under 20 rpm,
    /// so standing still with no throttle also counts as reversing.
    /// </summary>
    bool reversing;
    /// <summary>
    /// 0.8 while boosting, 0 otherwise. Motor torque is multiplied by 1 + boostValue, so a boost
    /// gives 1.8 times the torque.
    /// </summary>
    float boostValue;
    [HideInInspector] public bool boosting;
    /// <summary>
    /// The lerp rate for engine pitch, fixed in Start from maxTorque.
    /// </summary>
    float revRate;
    /// <summary>
    /// initialDrag is the Rigidbody drag read in Start, which the dirt check returns to off dirt.
    /// </summary>
    float initialDrag, clutchBoost;
    public Engine EngineOptions = new Engine();
    public CollisionFX CrashEffects = new CollisionFX();
    public Nitro BoostControl = new Nitro();
    /// <summary>
    /// A 0–100 budget. Boosting drains 20 per second while active and clamps it into range.
    /// </summary>
    [HideInInspector]
    public float boostLeft = 100;
    /// <summary>
    /// A single particle instance, created in Start only when collision effects are enabled and a
    /// prefab is set. The collision handlers move it to each contact point.
    /// </summary>
    private GameObject sparkObject;
    /// <summary>
    /// Reset at the start of every TractionControl pass and set if any wheel slips past the limit.
    /// HandleMotor then holds motor torque at 0.
    /// </summary>
    bool tcActive;
    /// <summary>
    /// Seconds of qualifying spinout input, accumulated in Spinouts and reset to 0 when the input
    /// stops.
    /// </summary>
    float timer;
    [HideInInspector]
    public bool inSpinout, inDrift;
    /// <summary>
    /// Written by Braking from its last argument, and read by FixedUpdate steps and HandleMotor on
    /// later calls.
    /// </summary>
    private bool handBraking;
    /// <summary>
    /// Counts up after throttle and steer are released, so DriftAssist can treat them as still held
    /// for 2 seconds.
    /// </summary>
    private float throttlePressTimer;
    private float steerPressTimer;
    bool throttlePressed, steerPressed;

    /// <summary>
    /// Selects the friction preset that SetupWheels applies. Custom applies none.
    /// </summary>
    [HideInInspector]
    public enum Handling
    {
        BestSetup, Drift, Grip, Custom
    }
    [HideInInspector]
    public enum GearBox
    {
        Auto, Manual
    }

    /// <summary>
    /// Each rate is multiplied by mass, deltaTime and the input, then divided by the wheel count,
    /// once per airborne wheel in HandleMotor.
    /// </summary>
    public float yawSpeed = 50.0f;
    public float pitchSpeed = 50.0f;
    public float rollSpeed = 50.0f;

    void Start()
    {
        // The exhaust and boost flames start stopped, so they show only when a shift or a boost
        // plays them.
        foreach (var flame in EngineOptions.exhaustFlames)
        {
            flame.Stop();
        }
        foreach (var boostFlame in BoostControl.boostFlames)
        {
            boostFlame.Stop();
        }

        boostLeft = 100;
        // With the default maxTorque of 2500 this is 2.5, so engine pitch closes 2.5 × deltaTime
        // of its gap each step.
        revRate = maxTorque / 1000;
        // Each gear starts at an even share of topSpeed (mph), the thresholds GearShifting reads.
        privateGearRatio = new float[Gears];
        // With 6 gears and topSpeed 150, the thresholds are 0, 25, 50, 75, 100 and 125 mph. Index
        // 0 is always 0.
        for (int i = 0; i < Gears; i++) privateGearRatio[i] = topSpeed * i / Gears;

        // Disabling here stops the physics and update loops before the Rigidbody or audio sources
        // are set up.
        if (wheels.Length == 0)
        {
            Debug.LogError("no wheels found on the car. try entering a number for how many wheels you like. For now, the script will be disabled");
            enabled = false;
            return;
        }

        // Must come before any step that reads m_wheelDatas, and after the empty-array check,
        // because it indexes wheels.
        SetupWheels();

        // The crash and gear sources play one-shots on demand. The engine source loops and is
        // started here.
        crashSound = SetupSound("crashSound", 5f, false, false, 0.1f); engineSound = SetupSound("engineSound", 5f, true, true, 0.1f);
        engineSound.clip = EngineOptions.EngineClip;
        if (EngineOptions.turboWhistle) { turboSound = SetupSound("turboSource", 5f, true, true, 0.1f); turboSound.clip = EngineOptions.turboWhistle; }
        gearSound = SetupSound("gearshiftSound", 5f, false, false, 0.1f);
        gearSound.clip = EngineOptions.gearShiftClip; engineSound.Play();

        // Instantiated once and stopped, then reused for every collision spark.
        if (CrashEffects.collisionParticles != null && CrashEffects.useCollisionEffects)
        {
            GameObject spark = Instantiate(CrashEffects.collisionParticles, transform.position, transform.rotation);
            spark.GetComponent<ParticleSystem>().Stop();
            sparkObject = spark;
        }

        // Spinouts uses this count to choose between the partial-drive and all-wheel-drive spinout
        // stiffness.
        foreach (CarWheel wheel in wheels)
            if (wheel.motor) poweredWheels++;

        if (BoostControl.boostClip)
        {
            boostSound = SetupSound("BoostAudio", 6f, true, false, 0); boostSound.clip = BoostControl.boostClip;
        }

        m_Rigidbody = GetComponent<Rigidbody>();
        Debug.Log("m_Rigidbody is ");
        initialDrag = m_Rigidbody.drag;

        // 0.1 is the baseline angular drag that DriftAssist eases back to after a drift.
        m_Rigidbody.angularDrag = 0.1f;
    }

    // Setting up the audio sources
    public AudioSource SetupSound(string name, float dist, bool loop, bool playOnAwake, float doppler)
    {
        // The new object copies the car's pose and is parented to it, so the sound follows the
        // car. spatialBlend 1 makes it fully 3D, with minDistance taken from the dist argument.
        GameObject soundObject = new GameObject(name)
        {
            transform =
            {
                position = transform.position,
                rotation = transform.rotation,
                parent = transform
            }
        };
        soundObject.AddComponent<AudioSource>();
        soundObject.GetComponent<AudioSource>().playOnAwake = playOnAwake;
        soundObject.GetComponent<AudioSource>().minDistance = dist;
        soundObject.GetComponent<AudioSource>().loop = loop;
        soundObject.GetComponent<AudioSource>().spatialBlend = 1;
        soundObject.GetComponent<AudioSource>().dopplerLevel = doppler;

        return soundObject.GetComponent<AudioSource>();
    }

    void LateUpdate()
    {
        // The offset is re-applied every frame it differs, so runtime edits to centerOfMass take
        // effect.
        if (m_Rigidbody.centerOfMass != centerOfMass)
            GetComponent<Rigidbody>().centerOfMass = centerOfMass;
    }

    //brakelights
    void BrakeLights()
    {
        // Braking means negative throttle while not reversing, or the handbrake. Inside
        // FixedUpdate, Time.deltaTime is the fixed step, so at 0.02 s each step closes 6% of the
        // gap to the target.
        if (EngineOptions.brakeMat)
        {
            if ((throttle < 0 && !reversing) || handBraking)
                EngineOptions.brakeMat.SetFloat("_Emission", Mathf.Lerp(EngineOptions.brakeMat.GetFloat("_Emission"), 1f, Time.deltaTime * 3));
            else
                EngineOptions.brakeMat.SetFloat("_Emission", Mathf.Lerp(EngineOptions.brakeMat.GetFloat("_Emission"), 0f, Time.deltaTime * 3));
        }

        // The brake lights ease toward intensity 8 when braking and toward 0 otherwise, at the
        // same rate as the emission.
        if (EngineOptions.BrakeLights.Length > 0)
        {
            foreach (Light light in EngineOptions.BrakeLights)
            {
                if ((throttle < 0 && !reversing) || handBraking)
                    light.intensity = Mathf.Lerp(light.intensity, 8f, Time.deltaTime * 3);
                else
                    light.intensity = Mathf.Lerp(light.intensity, 0f, Time.deltaTime * 3);
            }
        }
    }

    /// <summary>
    /// Does nothing without a boost clip. Boost needs the button held, boost left, and more than 5
    /// m/s of Rigidbody velocity. At 20 units per second, a full 100 lasts 5 seconds of held boost.
    /// </summary>
    public void Boosting(bool boostButton)
    {
        if (BoostControl.boostClip)
        {
            if ((boostButton == true) && (boostLeft > 0))
            {
                Vector3 velocity = m_Rigidbody.velocity;
                // This threshold is in m/s, unlike the mph speed used elsewhere.
                if (velocity.magnitude > 5.0f)
                {
                    boosting = true;
                    boostValue = 0.8f;
                    boostLeft -= (Time.deltaTime * 20f);
                    foreach (ParticleSystem flame in BoostControl.boostFlames)
                    {
                        flame.Play();
                    }

                    if (!boostSound.isPlaying)
                    {
                        boostSound.loop = true;
                        boostSound.volume = BoostControl.boostClipVolume;
                        boostSound.Play();
                    }
                }
                else
                {
                    boosting = false;
                    boostValue = 0.0f;
                    // The flames are stopped only once some boost has been used, that is, when
                    // boostLeft is below 100.
                    if (boostLeft < 100f)
                    {
                        foreach (ParticleSystem flame in BoostControl.boostFlames)
                        {
                            flame.Stop();
                        }
                    }
                    if (boostSound.isPlaying)
                    {
                        boostSound.volume = Mathf.Lerp(boostSound.volume, 0, Time.deltaTime);
                        boostSound.Stop();
                        boostSound.loop = false;
                    }
                }
            }
            else
            {
                boosting = false;
                boostValue = 0f;

                if (boostLeft < 100f)
                {
                    foreach (ParticleSystem flame in BoostControl.boostFlames)
                    {
                        flame.Stop();
                    }
                }
                if (boostSound.isPlaying)
                {
                    boostSound.volume = Mathf.Lerp(boostSound.volume, 0, Time.deltaTime);
                    boostSound.Stop();
                    boostSound.loop = false;
                }
            }
            // Clamps the budget to 0..100 after this call's drain.
            if (boostLeft < 0)
            {
                boostLeft = 0;
            }
            if (boostLeft > 100)
            {
                boostLeft = 100;
            }
            else
            {
                // When not boosting, a boost sound that is still playing loses 5 volume per second
                // and stops looping.
                if ((!boosting) && (boostSound.isPlaying))
                {
                    boostSound.volume -= Time.deltaTime * 5.0f;
                    boostSound.loop = false;
                }
            }
        }
    }
    /// <summary>
    /// The number of wheels flagged motor, counted in Start.
    /// </summary>
    int poweredWheels;

    /// <summary>
    /// TractionControl runs first, so the rest of the step sees this step's tcActive. The friction
    /// steps run in the order Spinouts and then DriftAssist, so the drift settings are applied last
    /// within a step.
    /// </summary>
    void FixedUpdate()
    {
        TractionControl();

        foreach (CarWheel wheel in wheels)
        {
            // Airborne wheels reset the drag too, so the drag left after the loop comes from the
            // last wheel checked.
            if (wheel.collider.isGrounded == true)
            {
                WheelHit hit = new WheelHit();
                wheel.collider.GetGroundHit(out hit);

                //sand/dirt drag
                if (hit.collider.transform.tag == "Dirt")
                {
                    // Drag is rewritten for each wheel, so only the last wheel's surface counts.
                    // With dirtResistance at 0.5, drag on dirt is initialDrag + 0.5.
                    m_Rigidbody.drag = (initialDrag) + (1 - dirtResistance);
                }
                else
                {
                    m_Rigidbody.drag = (initialDrag);
                }
            }
            else
            {
                m_Rigidbody.drag = (initialDrag);
            }
        }

        // 2.2369363 converts m/s to mph, so 20 m/s reads as about 44.7 mph.
        m_currentSpeed = GetComponent<Rigidbody>().velocity.magnitude * 2.2369363f;
        // The engine turns from idle up to MaxRPM as the speed reaches the top of the current gear.
        m_engineRPM = Mathf.Max(EngineOptions.IdleRPM, EngineOptions.MaxRPM * m_currentSpeed / (m_currentGear < Gears - 1 ? privateGearRatio[m_currentGear + 1] : topSpeed));

        // Once set, HandleMotor applies reverse torque and Braking stops treating negative
        // throttle as a brake.
        if ((throttle <= 0) && (wheels[0].collider.rpm < 20f))
        {
            reversing = true;
        }
        else
        {
            reversing = false;
        }

        // All of these read the speed and reversing values just computed.
        AddDownForce(); Spinouts(); DriftAssist();
        AllignWheels(); HandleAudio(); BrakeLights();
    }

    public void TractionControl()
    {
        // Slip is compared signed, so only positive forward or sideways slip can exceed the limit.
        if (tractionControl)
        {
            tcActive = false;
            foreach (CarWheel wheel in wheels)
            {
                WheelHit hit;
                wheel.collider.GetGroundHit(out hit);

                // tcActive is set when any wheel slips. A slipping wheel has its drive cut and a
                // brake of 0.75 × maxBrakeTorque × |sideways slip| + 1 applied.
                if (hit.sidewaysSlip > tractionControlSlipLimit || hit.forwardSlip > tractionControlSlipLimit)
                {
                    tcActive = true;
                    wheel.collider.motorTorque = 0;
                    // For example, with sideways slip 0.5 and maxBrakeTorque 2000, the brake
                    // torque is 2000 × 0.75 × 0.5 + 1 = 751.
                    wheel.collider.brakeTorque = maxBrakeTorque * 0.75f * Mathf.Abs(hit.sidewaysSlip) + 1;
                }
            }
        }
    }


    public void Spinouts()
    {
        // The qualifying input is steer above 0.5, throttle above 0.8, speed under 35 mph and no
        // drift. Without it, baseline friction is restored (outside a drift) and the timer and
        // spinout flag clear.
        if (tractionControl == false && handBraking == false)
        {
            foreach (WheelData wheelData in m_wheelDatas)
            {
                // Each wheel adds its share, so the timer advances by deltaTime per frame.
                if ((Mathf.Abs(steerInput) > 0.5f) && (throttle > 0.8f) && (!handBraking) && (m_currentSpeed < 35) && (!inDrift))
                    timer += Time.deltaTime / m_wheelDatas.Length;
                else
                {
                    if ((!inDrift) && (!handBraking))
                        SetWheelSlipProperties(wheelData.forwardSlip.stiffness, wheelData.sidewaySlip.stiffness,
                            wheelData.forwardSlip.extremumSlip, wheelData.sidewaySlip.extremumSlip, wheelData.wheel.collider);

                    timer = 0f;
                    inSpinout = false;
                }

                // Once the timer passes slipTime, only powered wheels lose sideways grip. With
                // partial drive the stiffness is 0.02 per powered wheel (0.04 for two), and with
                // every wheel powered it is 0.6. The BestSetup baseline is 3.
                if (wheelData.wheel.motor)
                {
                    if (timer >= slipTime && poweredWheels < wheels.Length)
                    {
                        SetWheelSlipProperties(wheelData.forwardSlip.stiffness, 0.02f * poweredWheels, wheelData.forwardSlip.extremumSlip,
                            wheelData.sidewaySlip.extremumSlip, wheelData.wheel.collider);
                        inSpinout = true;
                    }
                    if (timer >= slipTime && poweredWheels >= wheels.Length)
                    {
                        SetWheelSlipProperties(wheelData.forwardSlip.stiffness, 0.6f, wheelData.forwardSlip.extremumSlip,
                            wheelData.sidewaySlip.extremumSlip, wheelData.wheel.collider);
                        inSpinout = true;
                    }
                }
            }
        }
    }

    //When drifting sideways increases grip to help control the drift angle
    float rightDot;
    public void DriftAssist()
    {
        if (DriftHelper)
        {
            // This is the share of velocity along the car's right axis: 0 when travelling
            // straight, near ±1 when moving sideways.
            rightDot = Vector3.Dot(transform.right, m_Rigidbody.velocity.normalized);

            foreach (WheelData wheelData in m_wheelDatas)
            {
                WheelHit hit = new WheelHit();
                wheelData.wheel.collider.GetGroundHit(out hit);
                float sidewaySlip = Mathf.Abs(hit.sidewaysSlip);

                //are we pressing keys
                if (!handBraking)
                {
                    if (Mathf.Abs(steerInput) > 0)
                    {
                        steerPressed = true;
                        steerPressTimer = 0;
                    }
                    else
                    {
                        steerPressTimer += Time.deltaTime / m_wheelDatas.Length;
                        // Steer and throttle count as held for 2 s after release, so a drift isn't
                        // dropped during short input gaps. Each wheel adds its share of the frame.
                        if (steerPressTimer >= 2f)
                        {
                            steerPressed = false;
                            steerPressTimer = 0;
                        }
                    }

                    if (throttle > 0)
                    {
                        throttlePressed = true;
                        throttlePressTimer = 0;
                    }
                    else
                    {
                        throttlePressTimer += Time.deltaTime / m_wheelDatas.Length;
                        if (throttlePressTimer >= 2f)
                        {
                            throttlePressed = false;
                            throttlePressTimer = 0;
                        }
                    }

                }
                else
                {
                    throttlePressed = false;
                    throttlePressTimer = 0;

                    steerPressed = false;
                    steerPressTimer = 0;
                }

                // A drift needs at least 50 mph, sideways slip above driftAssistSlipLimit, no
                // handbrake, no spinout, and throttle and steer recently held. Both remaining
                // branches clear inDrift. The flag is set per wheel, so the last wheel's result
                // carries to later calls.
                if ((m_currentSpeed >= 50) && (sidewaySlip > driftAssistSlipLimit) && (!handBraking) && (!inSpinout && throttlePressed && steerPressed))
                    inDrift = true;
                else if (Mathf.Abs(rightDot) <= 0.1f && !handBraking && !inSpinout)
                    inDrift = false;
                else
                    inDrift = false;

                if (inDrift)
                {
                    // Drift friction uses fixed stiffness 0.7 forward and 1 sideways, with
                    // extremum slips 0.8 and 1.5. An angular drag of 1.6 damps rotation while
                    // sliding.
                    m_Rigidbody.angularDrag = 1.6f;
                    SetWheelSlipProperties(0.7f, 1f, 0.8f, 1.5f, wheelData.wheel.collider);
                }
                else
                {
                    // Recovery is gradual: at 0.02 s per step, each value closes 0.5% of its gap
                    // to the baseline per step, so grip returns over several seconds.
                    m_Rigidbody.angularDrag = Mathf.Lerp(m_Rigidbody.angularDrag, 0.1f, Time.fixedDeltaTime / 3);
                    if (!handBraking && !inSpinout)
                    {
                        // Each curve is eased toward its WheelData baseline only outside a
                        // handbrake or spinout, which set their own values.
                        float newFrontStiff = Mathf.Lerp(wheelData.wheel.collider.forwardFriction.stiffness, wheelData.forwardSlip.stiffness, Time.fixedDeltaTime / 4);
                        float newSideStiff = Mathf.Lerp(wheelData.wheel.collider.sidewaysFriction.stiffness, wheelData.sidewaySlip.stiffness, Time.fixedDeltaTime / 4);
                        float newFrontSlip = Mathf.Lerp(wheelData.wheel.collider.forwardFriction.extremumSlip, wheelData.forwardSlip.extremumSlip, Time.fixedDeltaTime / 4);
                        float newSideSlip = Mathf.Lerp(wheelData.wheel.collider.sidewaysFriction.extremumSlip, wheelData.sidewaySlip.extremumSlip, Time.fixedDeltaTime / 4);
                        SetWheelSlipProperties(newFrontStiff, newSideStiff, newFrontSlip, newSideSlip, wheelData.wheel.collider);
                    }
                }
            }
        }
    }

    void AddDownForce()
    {
        foreach (CarWheel wheel in wheels)
        {
            if (wheel.collider.isGrounded == true)
            {
                GetComponent<Rigidbody>().AddForce(-transform.up * GetComponent<Rigidbody>().velocity.magnitude * downForce * 10.0f);
            }
        }
    }

    // Alligns the wheel objects to their wheel colliders. The car wheel prefab contains me showing how the objects should be. You can use it as a reference if you dont know how they interact with one another
    void AllignWheels()
    {
        // Grounded wheels take the collider's world position. Airborne wheels hang below the
        // collider centre by the suspension distance plus 0.065, scaled by the car's y scale.
        foreach (CarWheel wheel in wheels)
        {
            if (wheel.collider.isGrounded == true)
            {
                Quaternion q;
                Vector3 p;
                wheel.collider.GetWorldPose(out p, out q);
                wheel.tireObj.transform.position = p;
            }
            else if (wheel.collider.isGrounded == false)
            {
                Vector3 tempPos = wheel.collider.transform.TransformPoint(wheel.collider.center);
                wheel.tireObj.transform.position = tempPos - wheel.collider.transform.up * (wheel.collider.suspensionDistance + 0.065f) * transform.localScale.y;
            }
            // One spin accumulator is shared by every powered wheel and another by every other
            // wheel, and each wheel adds its rpm share to it. As a result, all wheels in a group
            // show the same angle.
            if (wheel.motor)
            {
                newRotValueMotor += wheel.collider.rpm * Time.deltaTime * 2;
                wheel.tireObj.transform.rotation = wheel.collider.transform.rotation *
                                                      Quaternion.Euler(newRotValueMotor, wheel.collider.steerAngle, wheel.collider.transform.rotation.z);
            }
            if (!wheel.motor)
            {
                newRotValueIdle += wheel.collider.rpm * Time.deltaTime * 2;
                wheel.tireObj.transform.rotation = wheel.collider.transform.rotation *
                                                      Quaternion.Euler(newRotValueIdle, wheel.collider.steerAngle, wheel.collider.transform.rotation.z);
            }
        }
    }

    float newRotValueMotor, newRotValueIdle;


    void HandleAudio()
    {
        // Setting up engine audio
        if (!reversing)
            engineSound.volume = Mathf.Lerp(engineSound.volume, Mathf.Clamp(throttle, EngineOptions.minEngineVolume, EngineOptions.maxEngineVolume), Time.deltaTime * 5);
        else
            engineSound.volume = Mathf.Lerp(engineSound.volume, Mathf.Clamp(Mathf.Abs(throttle), EngineOptions.minEngineVolume, EngineOptions.maxEngineVolume), Time.deltaTime * 5);

        // The pitch blend is (RPM - IdleRPM / 1.5) / (MaxRPM + IdleRPM). For example, with IdleRPM
        // 1000, MaxRPM 7000 and 5000 RPM, it is about 0.54 of the way from IdlePitch to MaxPitch.
        // Lerp clamps the blend into 0..1.
        engineSound.pitch = Mathf.Lerp(engineSound.pitch, Mathf.Lerp(EngineOptions.IdlePitch, EngineOptions.MaxPitch, ((m_engineRPM - (EngineOptions.IdleRPM / 1.5f)) / (EngineOptions.MaxRPM + EngineOptions.IdleRPM))), Time.deltaTime * revRate);

        if (EngineOptions.turboWhistle)
        {
            // The whistle follows throttle and RPM between pitch 2 and 4, and it fades quickly
            // while a shift is under way.
            if (m_currentGear >= 0 && !Shifting)
            {
                turboSound.volume = Mathf.Lerp(turboSound.volume, Mathf.Clamp(Mathf.Abs(throttle), 0f, EngineOptions.turboWhistleVolume), Time.deltaTime * 3);
                turboSound.pitch = Mathf.Lerp(turboSound.pitch, Mathf.Lerp(2f, 4f, ((m_engineRPM - (EngineOptions.IdleRPM / 1.5f)) / (EngineOptions.MaxRPM + EngineOptions.IdleRPM))), Time.deltaTime * 3);
            }
            else
                turboSound.volume = Mathf.Lerp(turboSound.volume, 0, Time.deltaTime * 10);
        }
    }
    float speedSteerFactor;
    /// <summary>
    /// The public input entry. accel and steer are expected in -1..1, EBrake holds the handbrake,
    /// and the shift and boost flags are read once per call. Wheel torque and steering are set
    /// first, then braking, boost and gear logic run on top of them.
    /// </summary>
    public void HandleMotor(float accel, float steer, bool EBrake, bool ShiftUp, bool ShiftDown, bool Boost)
    {
        if (!DisableControls)
        {
            //setting throttle values
            if (!Shifting)
                throttle = accel;
            else
                throttle = Mathf.Clamp(accel, -1f, 1f);

            steerInput = Mathf.Clamp(steer, -1, 1);


            foreach (CarWheel wheel in wheels)
            {
                if (wheel.motor)
                {
                    WheelHit wheelHit = new WheelHit();
                    wheel.collider.GetGroundHit(out wheelHit);

                    // A wheel counts as spinning above 4000 rpm, or above 2000 rpm with forward
                    // slip of at least 0.3. Such a wheel gets no drive and a brake of 200 to rein
                    // it in.
                    bool wheelSpinning = wheel.collider.rpm > 4000 || (wheel.collider.rpm > 2000 && Mathf.Abs(wheelHit.forwardSlip) >= 0.3f);

                    //If we are moving forwards, we're not in minSlipTime and our local velocity is not stupidly wrong, apply torque
                    if (!reversing && !wheelSpinning)
                    {
                        // At or over topSpeed, or under the handbrake, drive is cut to 0.
                        if (m_currentSpeed <= topSpeed && !handBraking)
                        {
                            if (tractionControl && tcActive)
                                wheel.collider.motorTorque = 0;
                            else
                            {
                                // Only positive accel drives. For example, at full throttle with
                                // boost this is 2500 × 1 × 1.8 = 4500.
                                wheel.collider.motorTorque = maxTorque * Mathf.Clamp(accel, 0.0f, 1.0f) * (1f + boostValue);
                                if (wheel.brake)
                                    wheel.collider.brakeTorque = 0f;
                            }

                        }
                        else
                            wheel.collider.motorTorque = 0;
                    }
                    else
                    {
                        wheel.collider.motorTorque = 0f;
                        wheel.collider.brakeTorque = 200f;
                    }
                }
                else
                {
                    wheel.collider.motorTorque = 0;
                }
                // This runs for every wheel, including unpowered ones, and after the drive branch,
                // so it overrides their torque. A throttle of -1 gives -1000 at the default
                // maxTorque.
                if (reversing)
                {
                    if (m_currentSpeed < topReverseSpeed && Mathf.Abs(wheel.collider.rpm) < 3000)
                        wheel.collider.motorTorque = maxTorque * throttle * 0.4f;
                    else
                        wheel.collider.motorTorque = 0;
                }

                // WHEELS STEERING
                if (wheel.steerable)
                {
                    //assigns a number to the cars speed. Goes to 1 at the end of the speedsteerrate variable
                    speedSteerFactor = GetComponent<Rigidbody>().velocity.magnitude / speedSteerRate;
                    //for steerAngle, we see how the angle at 0 and the angle at 1 are different. When lerp is applied, we see the difference between 0 and 1 with...
                    //...the speed at which the car is driving from anywhere from 0 to 1 and then use that number to determine the angle inbetween the two numbers
                    float steerAngle = Mathf.Lerp(maxSteer, lowestSteer, speedSteerFactor);
                    // For example, at 25 m/s with rate 100 the factor is 0.25, so the angle is 25
                    // - 0.25 × 15 = 21.25°, and a steer of 0.5 gives 10.6°. The steer argument is
                    // used as passed, not the clamped steerInput.
                    steerAngle *= steer;

                    wheel.collider.steerAngle = steerAngle;
                }

                // This check runs once per airborne wheel, so each adds its share of the stunt
                // torque, the whole of it with every wheel off the ground.
                if ((!wheel.collider.isGrounded) && (m_currentSpeed > 5f))
                {
                    // Near-zero accel yaws and near-zero steer pitches. When both inputs are held,
                    // the car rolls opposite to steer instead.
                    if (stuntAssist)
                    {
                        if (Mathf.Abs(accel) < 0.01f)
                        {
                            m_Rigidbody.AddTorque(transform.up * yawSpeed * m_Rigidbody.mass * Time.deltaTime * steer / wheels.Length);
                        }
                        if (Mathf.Abs(steer) < 0.01f)
                        {
                            m_Rigidbody.AddTorque(transform.right * pitchSpeed * m_Rigidbody.mass * Time.deltaTime * accel / wheels.Length);
                        }
                        if (Mathf.Abs(accel) > 0.01f && Mathf.Abs(steer) > 0.01f)
                        {
                            m_Rigidbody.AddTorque(transform.forward * rollSpeed * m_Rigidbody.mass * Time.deltaTime * -steer / wheels.Length);
                        }
                    }
                }
            }

            // Braking runs after the torque loop, so its brake and torque settings win for this
            // call. The boostValue set by Boosting is used on the next call.
            Braking(EBrake);
            Boosting(Boost);
            GearShifting(ShiftUp, ShiftDown);
        }
        else
        {
            foreach (CarWheel wheel in wheels)
            {
                wheel.collider.motorTorque = 0;
                wheel.collider.brakeTorque = 0;
            }
        }
    }

    //braking function. Cached variable is used to revert values back to normal after a handbrake
    //shortened into a function to avoid code repetition
    public void Braking(bool HandBrake)
    {
        // The inner loop pairs each wheel with its WheelData by reference, so the work grows with
        // the square of the wheel count.
        if (!DisableControls)
        {
            brake = Mathf.Clamp01(brake);

            // Each wheel is set from its own WheelData entry.
            foreach (CarWheel wheel in wheels)
            {
                foreach (WheelData wheelData in m_wheelDatas)
                {
                    if (wheelData.wheel != wheel) continue;
                    // Activates the handbrake
                    if (HandBrake)
                    {
                        handBraking = true;
                        // Only wheels flagged Ebrake get 1.5 × maxBrakeTorque (3000 by default)
                        // and the reduced sideways stiffness. Forward stiffness keeps the
                        // collider's current value.
                        if (wheel.Ebrake)
                        {
                            wheel.collider.brakeTorque = maxBrakeTorque * 1.5f;
                            //Set slip values with the function
                            SetWheelSlipProperties(wheel.collider.forwardFriction.stiffness,
                                0.05f / handBrakeSlipStrength,
                                wheelData.forwardSlip.extremumSlip,
                                wheelData.sidewaySlip.extremumSlip,
                                wheel.collider);
                        }
                    }
                    else
                    {
                        // Releasing the handbrake clears brake torque and restores baseline
                        // friction, unless a drift or spinout is managing friction.
                        handBraking = false;
                        wheel.collider.brakeTorque = 0;
                        if ((!inSpinout) && (!inDrift))
                        {
                            SetWheelSlipProperties(wheelData.forwardSlip.stiffness,
                            wheelData.sidewaySlip.stiffness,
                            wheelData.forwardSlip.extremumSlip,
                            wheelData.sidewaySlip.extremumSlip,
                            wheel.collider);
                        }
                    }

                    //Addinal Engine brake when there's no throttle or brake input so we dont drift on the spot
                    if (Mathf.Abs(throttle) < 0.1f && !HandBrake && !inDrift && !inSpinout)
                    {
                        // With throttle under 0.1 this applies 5 % of maxBrakeTorque.
                        wheel.collider.brakeTorque = maxBrakeTorque * 0.05f;
                        // The engine brake also removes drive from powered wheels, overriding the
                        // torque HandleMotor set on this call.
                        if (wheel.motor)
                            wheel.collider.motorTorque = 0;
                    }
                    else if (!HandBrake)
                        wheel.collider.brakeTorque = 0f;

                    //reverse
                    if (throttle < 0 && !reversing && !inDrift && !inSpinout)
                    {
                        // Negative throttle while not reversing is a brake request, applied at
                        // full maxBrakeTorque only on wheels flagged brake.
                        if (wheel.brake)
                        {
                            brake = 1f;
                            wheel.collider.brakeTorque = maxBrakeTorque * brake;
                        }
                    }
                    else
                    {
                        // The brake torque is cleared only with real throttle input, so the 5%
                        // engine brake set above survives when throttle is idle.
                        brake = 0f;
                        if (!HandBrake && Mathf.Abs(throttle) >= 0.1f)
                            wheel.collider.brakeTorque = 0;
                    }
                }
            }
        }
        else
        {
            foreach (CarWheel wheel in wheels)
            {
                wheel.collider.motorTorque = 0;
                wheel.collider.brakeTorque = 0;
            }
        }
    }

    public void GearShifting(bool shiftingUp, bool shiftingDown)
    {
        // The reference wheel for the rpm check is index 2, or the last wheel when there are fewer
        // than three.
        if (Transmission == GearBox.Auto)
        {
            // Auto Shift Up
            if ((m_currentGear < Gears - 1) && (!Shifting) && (m_currentSpeed >= privateGearRatio[m_currentGear + 1]) && (wheels[Mathf.Min(2, wheels.Length - 1)].collider.rpm >= 0))
            {
                // Coroutines are started by method name, so renaming ShiftToAppropriateGear means
                // updating these strings.
                StartCoroutine("ShiftToAppropriateGear", m_currentGear + 1);
                if (EngineOptions.GearShiftClipVolume > 0 && EngineOptions.gearShiftClip)
                    gearSound.Play();
            }

            // A downshift triggers when RPM falls within 1500 of idle, or at any time under the
            // handbrake. A coroutine starts for every threshold below the current speed. For
            // example, at 60 mph with thresholds 0, 25, 50 and 75, it starts shifts toward gears
            // 0, 1 and 2, each of which later writes its own index.
            if (m_currentGear > 0)
            {
                // Auto Shift Down
                if ((m_engineRPM < EngineOptions.IdleRPM + 1500 && !Shifting) || handBraking)
                {
                    for (int i = 0; i < privateGearRatio.Length; i++)
                    {
                        if (m_currentSpeed > privateGearRatio[i])
                            StartCoroutine("ShiftToAppropriateGear", i);
                    }
                }
            }
        }

        // Manual Shift
        if (Transmission == GearBox.Manual)
        {
            // Manual upshifts wait for any shift in progress to finish. Downshifts do not check
            // Shifting.
            if ((m_currentGear < Gears - 1) && (!Shifting))
            {
                if (shiftingUp)
                {
                    StartCoroutine("ShiftToAppropriateGear", m_currentGear + 1);
                }
            }
            if (m_currentGear > 0)
            {
                if (shiftingDown)
                {
                    StartCoroutine("ShiftToAppropriateGear", m_currentGear - 1);
                }
            }
        }
    }
    bool emitted;

    //shifting between gears
    IEnumerator ShiftToAppropriateGear(int gear)
    {
        // Shifting stays true for the delay. The gear is written only afterwards, and the flames
        // run a further 0.1 s.
        Shifting = true;
        // emitted stops overlapping shift coroutines from restarting the flames that are already
        // playing.
        if ((!boosting) && (throttle > 0) && (!emitted))
        {
            foreach (ParticleSystem flame in EngineOptions.exhaustFlames)
            {
                flame.Play();
            }
            emitted = true;
        }
        yield return new WaitForSeconds(gearShiftDelay);
        m_currentGear = gear;
        Shifting = false;
        yield return new WaitForSeconds(0.1f);
        foreach (ParticleSystem flame in EngineOptions.exhaustFlames)
        {
            flame.Stop();
        }
        emitted = false;
    }

    //wheelsliplimits
    void SetWheelSlipProperties(float ForwardFriction, float SidewaysFriction, float extremeFrontSlip, float extremeSideSlip, WheelCollider targetWheel)
    {
        // WheelFrictionCurve is a struct, so the curve must be copied, edited and assigned back.
        // Only stiffness and extremum slip change, and the other curve values from the preset
        // remain.
        WheelFrictionCurve tempF = targetWheel.forwardFriction;
        tempF.stiffness = ForwardFriction;
        tempF.extremumSlip = extremeFrontSlip;
        targetWheel.forwardFriction = tempF;

        WheelFrictionCurve tempS = targetWheel.sidewaysFriction;
        tempS.stiffness = SidewaysFriction;
        tempS.extremumSlip = extremeSideSlip;
        targetWheel.sidewaysFriction = tempS;
    }

    void LerpWheelSlipProperties(float ForwardFriction, float SidewaysFriction, float extremeFrontSlip, float extremeSideSlip, float time, WheelCollider targetWheel)
    {
        // Each value moves deltaTime × time of its gap toward its target per call.
        WheelFrictionCurve tempF = targetWheel.forwardFriction;
        tempF.stiffness = Mathf.Lerp(tempF.stiffness, ForwardFriction, Time.deltaTime * time);
        tempF.extremumSlip = Mathf.Lerp(tempF.extremumSlip, extremeFrontSlip, Time.deltaTime * time);
        targetWheel.forwardFriction = tempF;

        WheelFrictionCurve tempS = targetWheel.sidewaysFriction;
        tempS.stiffness = Mathf.Lerp(tempS.stiffness, SidewaysFriction, Time.deltaTime * time);
        tempS.extremumSlip = Mathf.Lerp(tempS.extremumSlip, extremeSideSlip, Time.deltaTime * time);
        targetWheel.sidewaysFriction = tempS;
    }

    // Well...you wanted a flip car button, didn't you?
    public void FlipCar()
    {
        // Clears only the roll angle, keeps pitch and heading, and lifts the car 3 units. The
        // velocity is left as it was.
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
        transform.position = new Vector3(transform.position.x, transform.position.y + 3, transform.position.z);
    }

    void OnCollisionEnter(Collision other)
    {
        // Needs crash clips, a spark prefab, effects enabled, another object and a speed of at
        // least 10 mph. Random.Range with ints excludes the maximum, so any clip index is valid.
        if (CrashEffects.crashSounds.Length > 0 && CrashEffects.collisionParticles != null && CrashEffects.useCollisionEffects)
        {
            if (other.transform != transform && other.contacts.Length > 0 && m_currentSpeed >= 10)
            {
                crashSound.clip = CrashEffects.crashSounds[UnityEngine.Random.Range(0, CrashEffects.crashSounds.Length)];
                // Volume is the impact force (impulse / fixedDeltaTime) divided by 5000, clamped.
                // For example, 200 N·s over 0.02 s is 10000 N, which gives 2 and is then clamped
                // to maxCrashVolume.
                crashSound.volume = Mathf.Clamp(((other.impulse / Time.fixedDeltaTime).magnitude / 5000), CrashEffects.minCrashVolume, CrashEffects.maxCrashVolume);
                crashSound.Play();

                // Every contact moves the same spark object, so its last placement is at the final
                // contact, and a 0.1 s burst is started per contact.
                foreach (var contact in other.contacts)
                {
                    sparkObject.transform.position = contact.point;
                    sparkObject.transform.rotation = Quaternion.LookRotation(other.relativeVelocity.normalized, contact.normal);

                    StartCoroutine("spark");
                }
            }
            else
            {
                sparkObject.GetComponent<ParticleSystem>().Stop();
            }
        }
    }

    void OnCollisionStay(Collision other)
    {
        if (CrashEffects.collisionParticles != null && CrashEffects.useCollisionEffects && other.transform != transform && other.contacts.Length > 0)
        {
            // Above 20 mph, sparks play continuously while scraping, aligned to the car's rotation
            // rather than the contact normal.
            if (m_currentSpeed > 20f)
            {
                foreach (ContactPoint contact in other.contacts)
                {
                    sparkObject.transform.position = contact.point;
                    sparkObject.GetComponent<ParticleSystem>().Play();
                    sparkObject.transform.rotation = transform.rotation;
                }
            }
            else
            {
                sparkObject.GetComponent<ParticleSystem>().Stop();
            }
        }
    }

    void OnCollisionExit(Collision other)
    {
        // Stops the sparks as soon as any collision ends.
        if (CrashEffects.useCollisionEffects && CrashEffects.collisionParticles != null)
        {
            sparkObject.GetComponent<ParticleSystem>().Stop();
        }
    }

    IEnumerator spark()
    {
        // A short burst: the shared particle system plays for 0.1 s, then stops.
        sparkObject.GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(0.1f);
        sparkObject.GetComponent<ParticleSystem>().Stop();
    }

    [ContextMenu("Generate and assign Wheel Colliders")]
    void MakeColliders()
    {
        // Editor context-menu tool. It builds a WheelColliders child at the car's origin and adds
        // one collider per wheel. It returns at the first invalid wheel, which can leave earlier
        // wheels with new colliders.
        GameObject colliderBundle = new GameObject("WheelColliders");
        colliderBundle.transform.position = transform.position;
        colliderBundle.transform.rotation = transform.rotation;
        colliderBundle.transform.parent = transform;

        foreach (CarWheel wheel in wheels)
        {
            if (wheel.tireObj == null)
            {
                Debug.LogError("the Tireobj slot is empty.");
                return;
            }

            if (!wheel.tireObj.GetComponentInChildren<MeshRenderer>() && !wheel.tireObj.GetComponent<MeshRenderer>())
            {
                Debug.LogError("the tire doesn't have a mesh renderer on it. The radius could not be calculated");
                return;
            }

            if (wheel.collider != null)
            {
                Debug.LogError("you already have your colliders assigned! why do you want to create more?");
                return;
            }

            GameObject wheelCol = new GameObject(wheel.tireObj.name);
            wheelCol.transform.position = colliderBundle.transform.position;
            wheelCol.transform.rotation = colliderBundle.transform.rotation;
            wheelCol.transform.parent = colliderBundle.transform;
            wheelCol.AddComponent<WheelCollider>();
            wheel.collider = wheelCol.GetComponent<WheelCollider>();

            if (!wheel.tireObj.GetComponent<MeshRenderer>())
            {
                MeshRenderer tireRend = wheel.tireObj.GetComponentInChildren<MeshRenderer>();
                // The renderer bounds are in world space and the collider radius is scaled by the
                // car's transform, so half the mesh height is divided by the car's y scale.
                wheelCol.GetComponent<WheelCollider>().radius = tireRend.bounds.size.y / 2 / transform.localScale.y;
            }

            // A MeshRenderer on the tire object itself takes priority over one on a child.
            if (wheel.tireObj.GetComponent<MeshRenderer>())
                wheelCol.GetComponent<WheelCollider>().radius = wheel.tireObj.GetComponent<MeshRenderer>().bounds.size.y / 2 / transform.localScale.y;
        }
    }

    public void SetupWheels()
    {
        // Called from Start. It writes preset friction to the colliders, then captures the
        // resulting curves as the baselines that other methods restore.
        m_wheelDatas = new WheelData[wheels.Length];

        WheelFrictionCurve _fc = new WheelFrictionCurve();
        WheelFrictionCurve _sc = new WheelFrictionCurve();

        if (CarHandlingType == Handling.BestSetup)
        {
            _fc.extremumSlip = 0.2f;
            _fc.extremumValue = 1f;
            _fc.asymptoteSlip = 0.8f;
            _fc.asymptoteValue = 0.5f;
            _fc.stiffness = 3f;
            _sc.extremumSlip = 0.1f;
            _sc.extremumValue = 1f;
            _sc.asymptoteSlip = 0.5f;
            _sc.asymptoteValue = 0.75f;
            _sc.stiffness = 3f;
        }

        if (CarHandlingType == Handling.Drift)
        {
            _fc.extremumSlip = 0.5f;
            _fc.extremumValue = 1f;
            _fc.asymptoteSlip = 0.6f;
            _fc.asymptoteValue = 1f;
            _fc.stiffness = 2f;
            _sc.extremumSlip = 0.5f;
            _sc.extremumValue = 1f;
            _sc.asymptoteSlip = 0.7f;
            _sc.asymptoteValue = 1f;
            _sc.stiffness = 4f;
        }

        if (CarHandlingType == Handling.Grip)
        {
            _fc.extremumSlip = 0.1f;
            _fc.extremumValue = 0.8f;
            _fc.asymptoteSlip = 0.8f;
            _fc.asymptoteValue = 0.5f;
            _fc.stiffness = 5f;
            _sc.extremumSlip = 0.1f;
            _sc.extremumValue = 0.5f;
            _sc.asymptoteSlip = 0.5f;
            _sc.asymptoteValue = 0.75f;
            _sc.stiffness = 6f;
        }

        //If we are using presets
        if (CarHandlingType != Handling.Custom)
        {
            //Apply the values made above into our wheels
            foreach (CarWheel wheel in wheels)
            {
                wheel.collider.forwardFriction = _fc;
                wheel.collider.sidewaysFriction = _sc;
            }
        }


        // Sets the vehicle substep parameters once, through the first collider. It uses a speed
        // threshold of 5 m/s, with 12 substeps below it and 15 above.
        if (EngineOptions.setupWheelParameters)
            wheels[0].collider.ConfigureVehicleSubsteps(5, 12, 15);


        //Assigns the array and populates it with itself, through the script specified in WheelData
        for (int i = 0; i < m_wheelDatas.Length; i++)
        {
            m_wheelDatas[i] = new WheelData();
            m_wheelDatas[i].wheel = wheels[i];

            //error checking (if a wheel doesnt have a collider. Although, if you made this far, you probably already know)
            if (wheels[i].collider == null)
                Debug.LogError("One of the wheel elements is missing a wheel collider. Specifically, element " + i);
            if (wheels[i].tireObj == null)
                Debug.LogError("One of the wheel elements is missing a wheel object. Specifically, element " + i);
        }

        //For each wheel data in the class, assign the slip variable the forward and sideways friction of the wheel. 
        //This is 2 lines of assigning for defaults instead of creating a new script
        foreach (WheelData wheelData in m_wheelDatas)
        {
            // WheelFrictionCurve is a struct, so these are copies. Later changes to the colliders
            // do not alter the stored baselines.
            wheelData.forwardSlip = wheelData.wheel.collider.forwardFriction;
            wheelData.sidewaySlip = wheelData.wheel.collider.sidewaysFriction;
        }
    }

    //Align Wheel Colliders to transform, this should be first use
    [ContextMenu("Properly Allign Wheel Colliders to Transforms")]
    void AdjustWheelColliders()
    {
        // Editor context-menu tool. It stops at the first wheel without a collider, leaving any
        // earlier wheels already moved.
        foreach (CarWheel wheel in wheels)
        {
            if (wheel.collider == null)
            {
                Debug.LogError("you need to specify your wheel colliders");
                return;
            }

            AllignColliders(wheel.collider, wheel.tireObj);
        }
    }

    void AllignColliders(WheelCollider wc, Transform trans)
    {
        if (trans == null)
        {
            Debug.LogError("Please assign your wheel transform to the TireObj slot");
            return;
        }

        // The collider takes the tire's rotation and sits half the suspension distance above the
        // tire along the tire's up axis.
        wc.transform.position = trans.position + (trans.up * wc.suspensionDistance * 0.5f);
        wc.transform.rotation = trans.rotation;
    }

    private void OnDrawGizmos()
    {
        // Draws a 0.25 radius wire sphere at the car's position plus centerOfMass.
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position + centerOfMass, 0.25f);
    }
}
