/*
 * Adjusts a vehicle each frame by the terrain texture under each grounded throttle wheel: body
 * drag, wheel friction curves and per-wheel particle effects. Start records the root Rigidbody's
 * drag as a baseline and packs the flat inspector numbers of each friction-changing bank into
 * WheelFrictionCurve values. Update asks the detector for each wheel's texture, finds the matching
 * bank, and sets curves directly on the WheelCollider. It also records nonNormalCurve and
 * driftCustom in the CarController's wheel list. Wheels that are airborne or on textures without a
 * bank reset drag and those flags and stop their particles.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainInteractionManager : MonoBehaviour {
    /// <summary>
    /// Wheels inspected each frame; the array length is the divisor that spreads a bank's
    /// dragAmount across wheels, so each wheel on a texture adds an equal share.
    /// </summary>
    public WheelCollider[] throttleWheels;
    /// <summary>
    /// Banks are matched to detected textures by texture reference; if two banks share a texture,
    /// List.Find returns the first.
    /// </summary>
    public List<TerrainBank> TerrainTextures = new List<TerrainBank>();
    /// <summary>
    /// Per-texture settings held as a struct, so reading an element from the list yields a copy
    /// that must be written back after any change.
    /// </summary>
    [System.Serializable]
    public struct TerrainBank {
        
        [Tooltip("The texture of the dominant terrain a wheel of the vehicle is interacting with")]
        [SerializeField]
        public Texture2D texture;
        
        [Tooltip("Does this texture need to have a particle system playing? If your terrain doesn't have dust effects or something similar, leave unchecked")]
        [SerializeField]
        public bool particlePlay;
        
        [Tooltip("Does this texture need to have some imitating particle effects? Like, is this a dirt road? If you need something like dust, put it here to imitate")]
        [SerializeField]
        public ParticleSystem particleEffect;
        
        [Tooltip("Does this texture need to have the particle system playing even if the vehicle isn't moving?")]
        [SerializeField]
        public bool particlePlayStatic;
        
        [Tooltip("The divisible amount of drag a vehicle experiences depending on the wheels hitting the terrain. Leave 0 if the vehicle travels normally (ie. asphalt)")]
        [SerializeField]
        public float dragAmount;
        
        [Tooltip("Do we need to change the friction curve of the wheel due to terrain texture (ie. slippery ice)? If not, leave unchecked")]
        [SerializeField]
        public bool changeFriction;
        
        [Tooltip("Do we need to give a specific friction curve when the wheel is on slippery ice or something similar too?")]
        [SerializeField]
        public bool changeFrictionDrift;

        /// <summary>
        /// The flat slip, value and stiffness numbers in these groups are read only in Start, which
        /// packs them into the WheelFrictionCurve fields at the end of the struct.
        /// </summary>
        [Header("Front Normal Forward Friction")]
        public float frontForExtremumSlip;
        public float frontForExtremumValue;
        public float frontForAsymptoteSlip;
        public float frontForAsymptoteValue;
        public float frontForStiffness;

        [Header("Front Normal Sideways Friction")]
        public float frontSideExtremumSlip;
        public float frontSideExtremumValue;
        public float frontSideAsymptoteSlip;
        public float frontSideAsymptoteValue;
        public float frontSideStiffness;

        [Header("Rear Normal Forward Friction")]
        public float rearForExtremumSlip;
        public float rearForExtremumValue;
        public float rearForAsymptoteSlip;
        public float rearForAsymptoteValue;
        public float rearForStiffness;

        [Header("Rear Normal Sideways Friction")]
        public float rearSideExtremumSlip;
        public float rearSideExtremumValue;
        public float rearSideAsymptoteSlip;
        public float rearSideAsymptoteValue;
        public float rearSideStiffness;

        /// <summary>
        /// Update applies the drift groups only when changeFriction and changeFrictionDrift are
        /// both set and drift input is on; with changeFrictionDrift alone the curves are built, but
        /// Update takes the branch that clears the flags.
        /// </summary>
        [Header("Front Drift Forward Friction")]
        public float frontDriftForExtremumSlip;
        public float frontDriftForExtremumValue;
        public float frontDriftForAsymptoteSlip;
        public float frontDriftForAsymptoteValue;
        public float frontDriftForStiffness;

        [Header("Front Drift Sideways Friction")]
        public float frontDriftSideExtremumSlip;
        public float frontDriftSideExtremumValue;
        public float frontDriftSideAsymptoteSlip;
        public float frontDriftSideAsymptoteValue;
        public float frontDriftSideStiffness;

        [Header("Rear Drift Forward Friction")]
        public float rearDriftForExtremumSlip;
        public float rearDriftForExtremumValue;
        public float rearDriftForAsymptoteSlip;
        public float rearDriftForAsymptoteValue;
        public float rearDriftForStiffness;

        [Header("Rear Drift Sideways Friction")]
        public float rearDriftSideExtremumSlip;
        public float rearDriftSideExtremumValue;
        public float rearDriftSideAsymptoteSlip;
        public float rearDriftSideAsymptoteValue;
        public float rearDriftSideStiffness;

        /// <summary>
        /// Filled by Start for banks with either friction flag set; other banks keep default values
        /// here, which Update never assigns because their changeFriction is false.
        /// </summary>
        public WheelFrictionCurve frontDriftForwardFriction;
        public WheelFrictionCurve frontDriftSidewaysFriction;
        public WheelFrictionCurve rearDriftForwardFriction;
        public WheelFrictionCurve rearDriftSidewaysFriction;
        public WheelFrictionCurve frontNormalForwardFriction;
        public WheelFrictionCurve frontNormalSidewaysFriction;
        public WheelFrictionCurve rearNormalForwardFriction;
        public WheelFrictionCurve rearNormalSidewaysFriction;
    }


    /// <summary>
    /// Rigidbody on the root object, whose drag is rewritten every frame.
    /// </summary>
    private Rigidbody rb;
    /// <summary>
    /// Read once in Start; every reset branch in Update restores this value, and terrain drag is
    /// added on top of it.
    /// </summary>
    private float baseDrag;
    /// <summary>
    /// Must run before Update uses rb and the bank curves; it builds all eight curves for each bank
    /// with changeFriction or changeFrictionDrift and skips the rest.
    /// </summary>
    private void Start() {
        rb = transform.root.GetComponent<Rigidbody>();
        baseDrag = rb.drag;
        for(int i = 0; i < TerrainTextures.Count; i++) {
            if(TerrainTextures[i].changeFriction || TerrainTextures[i].changeFrictionDrift) {
                // Works on a local copy because the list indexer returns a struct copy, so
                // assigning fields on TerrainTextures[i] directly would not compile.
                TerrainBank bank = TerrainTextures[i];
                bank.frontNormalForwardFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].frontForExtremumSlip,
                    extremumValue = TerrainTextures[i].frontForExtremumValue,
                    asymptoteSlip = TerrainTextures[i].frontForAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].frontForAsymptoteValue,
                    stiffness = TerrainTextures[i].frontForStiffness
                };


                bank.frontNormalSidewaysFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].frontSideExtremumSlip,
                    extremumValue = TerrainTextures[i].frontSideExtremumValue,
                    asymptoteSlip = TerrainTextures[i].frontSideAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].frontSideAsymptoteValue,
                    stiffness = TerrainTextures[i].frontSideStiffness
                };

                bank.rearNormalForwardFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].rearForExtremumSlip,
                    extremumValue = TerrainTextures[i].rearForExtremumValue,
                    asymptoteSlip = TerrainTextures[i].rearForAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].rearForAsymptoteValue,
                    stiffness = TerrainTextures[i].rearForStiffness
                };

                bank.rearNormalSidewaysFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].rearSideExtremumSlip,
                    extremumValue = TerrainTextures[i].rearSideExtremumValue,
                    asymptoteSlip = TerrainTextures[i].rearSideAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].rearSideAsymptoteValue,
                    stiffness = TerrainTextures[i].rearSideStiffness
                };


                bank.frontDriftForwardFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].frontDriftForExtremumSlip,
                    extremumValue = TerrainTextures[i].frontDriftForExtremumValue,
                    asymptoteSlip = TerrainTextures[i].frontDriftForAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].frontDriftForAsymptoteValue,
                    stiffness = TerrainTextures[i].frontDriftForStiffness
                };


                bank.frontDriftSidewaysFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].frontDriftSideExtremumSlip,
                    extremumValue = TerrainTextures[i].frontDriftSideExtremumValue,
                    asymptoteSlip = TerrainTextures[i].frontDriftSideAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].frontDriftSideAsymptoteValue,
                    stiffness = TerrainTextures[i].frontDriftSideStiffness
                };

                bank.rearDriftForwardFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].rearDriftForExtremumSlip,
                    extremumValue = TerrainTextures[i].rearDriftForExtremumValue,
                    asymptoteSlip = TerrainTextures[i].rearDriftForAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].rearDriftForAsymptoteValue,
                    stiffness = TerrainTextures[i].rearDriftForStiffness
                };

                bank.rearDriftSidewaysFriction = new WheelFrictionCurve {
                    extremumSlip = TerrainTextures[i].rearDriftSideExtremumSlip,
                    extremumValue = TerrainTextures[i].rearDriftSideExtremumValue,
                    asymptoteSlip = TerrainTextures[i].rearDriftSideAsymptoteSlip,
                    asymptoteValue = TerrainTextures[i].rearDriftSideAsymptoteValue,
                    stiffness = TerrainTextures[i].rearDriftSideStiffness
                };
                // Stores the filled copy back; without this the built curves would be discarded
                // with the local variable.
                TerrainTextures[i] = bank;
            }
        }
    }
    /// <summary>
    /// Supplies the texture under a world position; must be assigned, since Update calls it for
    /// every grounded wheel.
    /// </summary>
    public TerrainTextureDetector detector;
    /// <summary>
    /// For each throttle wheel in array order, a wheel grounded on a texture that has a bank gets
    /// drag, friction and particles from it; any other wheel resets drag, flags and particles. The
    /// root needs CarController, and InputManager on the known-texture path.
    /// </summary>
    private void Update() {
        // Rebuilt each frame, so counts start at zero and include only wheels already processed in
        // this frame.
        Dictionary<Texture2D,int> textures = new Dictionary<Texture2D, int>();
        foreach(WheelCollider wheel in throttleWheels) {
            if(wheel.isGrounded) {
                Texture2D tex = detector.GetCurrentTexture(wheel.transform.position);
                if(TerrainTextures.Exists(a => a.texture == tex)) {
                    // The first wheel on a texture this frame stores 1 and each later one
                    // increments, so the count grows as the loop advances.
                    if(!textures.ContainsKey(tex)) {
                        textures.Add(tex,1);
                    } else {
                        textures.TryGetValue(tex, out int amount);
                        textures[tex] = amount + 1;
                    }
                    TerrainBank bank = TerrainTextures.Find(a => a.texture == tex);
                    // Drag uses the running count, not the final one. Example: with 4 throttle
                    // wheels and dragAmount 2, the second wheel on this texture gives baseDrag + 2
                    // / 4 * 2 = baseDrag + 1. Each wheel overwrites rb.drag, so the value left
                    // after the loop comes from the last wheel processed.
                    rb.drag = baseDrag + (bank.dragAmount / throttleWheels.Length * textures[tex]);
                    InputManager input = transform.root.GetComponent<InputManager>();
                    CarController car = transform.root.GetComponent<CarController>();
                    // Matches the CarController entry by GameObject name, so with duplicate names
                    // the first entry is used; changes to info are stored back at that entry's
                    // idx.
                    CarController.WheelBank info = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name);
                    // Entries marked customCurve keep their own curves and flags; terrain drag and
                    // particles still apply to them.
                    if(!info.customCurve) {
                        if(bank.changeFriction) {
                            // Normal curves apply while not drifting, and drift curves only on
                            // drift banks while drifting. A bank without drift curves leaves a
                            // drifting wheel unchanged.
                            if(!input.drift) {
                                int idx = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name).idx;
                                // Marks the entry as carrying a terrain normal curve; the
                                // write-back at idx makes the change visible in CarController's
                                // list.
                                info.nonNormalCurve = true;
                                info.driftCustom = false;
                                car.throttleWheels[idx] = info;
                                // Front or rear is chosen by name substring: FL or FR gets front
                                // curves, BL or BR rear; a wheel whose name has none of these gets
                                // its flags set but no curve.
                                if(info.throttleWheel.name.Contains("FL")||info.throttleWheel.name.Contains("FR")) {
                                    info.throttleWheel.sidewaysFriction = bank.frontNormalSidewaysFriction;
                                    info.throttleWheel.forwardFriction = bank.frontNormalForwardFriction;
                                }
                                if(info.throttleWheel.name.Contains("BL")||info.throttleWheel.name.Contains("BR")) {
                                    info.throttleWheel.sidewaysFriction = bank.rearNormalSidewaysFriction;
                                    info.throttleWheel.forwardFriction = bank.rearNormalForwardFriction;
                                }
                            } else if(bank.changeFrictionDrift && input.drift) {
                                int idx = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name).idx;
                                // driftCustom becomes true so the entry records that a drift
                                // curve, not a normal one, is on the wheel.
                                info.nonNormalCurve = true;
                                info.driftCustom = true;
                                car.throttleWheels[idx] = info;
                                if(info.throttleWheel.name.Contains("FL")||info.throttleWheel.name.Contains("FR")) {
                                    info.throttleWheel.sidewaysFriction = bank.frontDriftSidewaysFriction;
                                    info.throttleWheel.forwardFriction = bank.frontDriftForwardFriction;
                                }
                                if(info.throttleWheel.name.Contains("BL")||info.throttleWheel.name.Contains("BR")) {
                                    info.throttleWheel.sidewaysFriction = bank.rearDriftSidewaysFriction;
                                    info.throttleWheel.forwardFriction = bank.rearDriftForwardFriction;
                                }
                            }
                        } else {
                            // Known texture without changeFriction: only the entry's flags are
                            // cleared; the curves currently on the collider are not touched here.
                            int idx = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name).idx;
                            info.nonNormalCurve = false;
                            info.driftCustom = false;
                            car.throttleWheels[idx] = info;
                        }
                    }
                    // Static banks play at any speed; otherwise particlePlay also needs body speed
                    // above 5 units per second.
                    if(bank.particlePlayStatic || (bank.particlePlay&&rb.velocity.magnitude>5f)) {
                        // The wheel or one of its children must hold a ParticleSystem, and
                        // particleEffect must be set; the main module writes through to the
                        // system, so setting startColor on this local variable takes effect.
                        var main = wheel.transform.GetComponentInChildren<ParticleSystem>().main;
                        main.startColor = bank.particleEffect.main.startColor;
                        // Play is called only when the system is stopped, so it is not called
                        // again every frame while running.
                        if(!wheel.transform.GetComponentInChildren<ParticleSystem>().isPlaying) {
                            wheel.transform.GetComponentInChildren<ParticleSystem>().Play();
                        }
                    } else {
                        if(wheel.transform.GetComponentInChildren<ParticleSystem>().isPlaying)
                            wheel.transform.GetComponentInChildren<ParticleSystem>().Stop();
                    }
                } else {
                    // Texture with no bank: drag back to base, entry flags cleared and particles
                    // stopped, the same as for an airborne wheel.
                    rb.drag = baseDrag;
                    CarController car = transform.root.GetComponent<CarController>();
                    CarController.WheelBank info = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name);
                    int idx = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name).idx;
                    info.nonNormalCurve = false;
                    info.driftCustom = false;
                    car.throttleWheels[idx] = info;
                    if(wheel.transform.GetComponentInChildren<ParticleSystem>().isPlaying)
                        wheel.transform.GetComponentInChildren<ParticleSystem>().Stop();
                }
            } else {
                // Airborne wheel: same reset as an unlisted texture; because rb.drag is shared,
                // this also replaces drag set by earlier wheels in this frame.
                rb.drag = baseDrag;
                CarController car = transform.root.GetComponent<CarController>();
                CarController.WheelBank info = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name);
                int idx = car.throttleWheels.Find(a => a.throttleWheel.name == wheel.name).idx;
                info.nonNormalCurve = false;
                info.driftCustom = false;
                car.throttleWheels[idx] = info;
                if(wheel.transform.GetComponentInChildren<ParticleSystem>().isPlaying)
                    wheel.transform.GetComponentInChildren<ParticleSystem>().Stop();
            }
        }
    }
}
