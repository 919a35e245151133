/*
 * Runs an ability generator that ramps a generator mesh's emission and sound pitch up while active
 * and strikes a nearby armored object with a lightning particle system. Every half second
 * UpdateTarget picks the closest active root object carrying an ArmorManager, other than this
 * object's root, within range. Update handles the material, pitch and the starting and stopping of
 * the lightning. Once pitch reaches its ceiling and a target exists, it sets lightningActive, and
 * LateUpdate then pulls the bolt's particles between random colliders on the target and the
 * system's origin. When inactive, it stops the effects and ramps emission and pitch back down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BoosterSap :  AbilityGenerator {
    public float transitionDuration = 3f;
    /// <summary>
    /// Applied per frame, not per second: at 0.1, going from -10 to 100 takes 1100 frames.
    /// </summary>
    public float generatorLightSpeed = 0.1f;
    /// <summary>
    /// Also per frame; from the 0.25 floor to a ceiling of 1 takes 15 frames.
    /// </summary>
    public float generatorPitchSpeed = 0.05f;
    public float floorGeneratorSound = 0.25f;
    public float ceilGeneratorSound = 1f;
    public float baseEmission = -10f;
    public float finalEmission = 100f;
    public float range = 5f;
    public float force = 10f;
    public float sapDamageRate = 0.5f;
    public Vector3 targetOffset = Vector3.zero;
    public Material GeneratorOff;
    public Material GeneratorOn;
    public AudioSource GeneratorSound;
    public GameObject lightningAudio;
    public GameObject Generator;
    public GameObject LightningEffect;
    private ParticleSystem lightningBolt;
    /// <summary>
    /// Zero means the power-up setup has not run since the last full ramp-down; Update runs it
    /// once, then ramps.
    /// </summary>
    private int enterCounter  = 0;
    private float currentIntensity = 0;
    private Material currentMaterial;
    private Renderer generatorRenderer;
    private Transform target;
    private bool lightningActive = false;

	void Start () 
    {
        generatorRenderer = Generator.GetComponent<Renderer>();
        currentMaterial = Generator.GetComponent<Renderer>().material;
        GeneratorOn.EnableKeyword("_EMISSION");
        lightningBolt = LightningEffect.GetComponent<ParticleSystem>();
        // The target search runs every half second rather than every frame.
        InvokeRepeating("UpdateTarget", 0f, 0.5f);
	}
	
	void Update () 
    {
        if (active)
        {
            if (enterCounter == 0)
            {

                enterCounter++;
                // currentMaterial now refers to the GeneratorOn material itself, so later SetColor
                // calls change that material.
                currentMaterial = GeneratorOn;
                currentMaterial.EnableKeyword("_EMISSION");
				GeneratorSound.Play ();

                currentIntensity = baseEmission;

                // The first step tints with GeneratorOff's colour at baseEmission; later steps use
                // GeneratorOn's colour.
                Color currentEmission = GeneratorOff.color * Mathf.LinearToGammaSpace(currentIntensity);
                currentMaterial.SetColor("_EmissionColor", currentEmission);
                generatorRenderer.material = currentMaterial;
                
            }
            else if (currentIntensity < finalEmission)
            {
                currentIntensity += generatorLightSpeed;
                Color nextEmission = GeneratorOn.color * Mathf.LinearToGammaSpace(currentIntensity);
                currentMaterial.SetColor("_EmissionColor", nextEmission);
                Debug.Log("Setting next generator material");
                generatorRenderer.material = currentMaterial;
            }

			// Lightning is only handled once pitch has reached ceilGeneratorSound, so the pitch
			// ramp acts as the charge-up delay.
			if (GeneratorSound.pitch < ceilGeneratorSound) 
            {
				GeneratorSound.pitch += generatorPitchSpeed;
                
			}
            else
            {
               
                if (target && target != transform.root)
                {
                    Debug.Log("Current target is " + target.name);
                    if (!lightningBolt.isPlaying)
                        lightningBolt.Play();

                      

                            // Lets LateUpdate reshape the particles toward this target.
                            lightningActive = true;

                            ParticleSystem.Particle[] lightningParticles = new ParticleSystem.Particle[lightningBolt.particleCount];
                            lightningBolt.GetParticles(lightningParticles);
                            if (lightningParticles.Length > 0)
                            {
                                // The lightning sound follows the first particle, its position
                                // treated as local to the particle system and converted to world
                                // space.
                                lightningAudio.transform.position = lightningBolt.transform.TransformPoint(lightningParticles[0].position);
                            }
                            if(!lightningAudio.GetComponent<AudioSource>().isPlaying)
                            {
                                lightningAudio.GetComponent<AudioSource>().Play();
                            }
                     
                }
                else
                {
                    // With no usable target, the bolt is stopped and cleared and the sound is
                    // returned to its local origin and silenced.
                    if(lightningActive)
                    {
                        lightningActive = false;
                    }

                    if(lightningBolt.isPlaying)
                    {
                        lightningBolt.Stop();
                        lightningBolt.Clear();
                    }
                    if(lightningAudio.transform.localPosition != Vector3.zero)
                    {
                        lightningAudio.transform.localPosition = Vector3.zero;
                    }
                    if(lightningAudio.GetComponent<AudioSource>().isPlaying)
                        {
                            lightningAudio.GetComponent<AudioSource>().Stop();
                        }
                }
                    
            }
        }
        else
        {
                // Deactivation shuts the lightning down the same way as losing the target.
                if(lightningActive)
                {
                    lightningActive = false;
                }

                if(lightningBolt.isPlaying)
                {
                    lightningBolt.Stop();
                    lightningBolt.Clear();
                }
                if(lightningAudio.transform.localPosition != Vector3.zero)
                {
                    lightningAudio.transform.localPosition = Vector3.zero;
                }
                if(lightningAudio.GetComponent<AudioSource>().isPlaying)
                    {
                        lightningAudio.GetComponent<AudioSource>().Stop();
                    }

            // The ramp-down resets once the intensity is back at or below baseEmission.
            if(currentIntensity <= baseEmission)
            {
                enterCounter = 0;
            }
            else
            {
                currentIntensity -= generatorLightSpeed;
                // Pitch steps down here and again below, so it falls twice per frame while
                // emission is above base.
                GeneratorSound.pitch -= generatorPitchSpeed;
                Color nextEmission = currentMaterial.color * Mathf.LinearToGammaSpace(currentIntensity);
                currentMaterial.SetColor("_EmissionColor", nextEmission);
                generatorRenderer.material = currentMaterial;
            }

            if(GeneratorSound.pitch > floorGeneratorSound)
            {
                GeneratorSound.pitch -= generatorPitchSpeed;
            }
            else
            {
                // Pins pitch at the floor and stops the sound, so the next activation ramps up
                // from 0.25.
                GeneratorSound.pitch = floorGeneratorSound;
                if (GeneratorSound.isPlaying)
				    GeneratorSound.Stop ();
            }

            

        }

    }


    /// <summary>
    /// Scans every scene object on each call; candidates must be active root objects carrying an
    /// ArmorManager and belonging to another root. With range 5, candidates at 3 and 7 units give
    /// the one at 3; only the one at 7 gives null, which stops the lightning.
    /// </summary>
    void UpdateTarget()
    {
        List<GameObject> potentialTargets = GameObjectComponents.FindAllObjectsInScene().FindAll(a => a.GetComponentInChildren<ArmorManager>() != null && a.transform == a.transform.root && a.transform.root != transform.root && a.activeSelf == true);
            float shortestRange = Mathf.Infinity;
            GameObject newTarget = null;
            foreach (GameObject pTarget in potentialTargets)
            {
                float potentialTargetDist = Vector3.Distance(transform.position, pTarget.transform.position);
                if (potentialTargetDist < shortestRange)
                {
                    shortestRange = potentialTargetDist;
                    newTarget = pTarget;
                }
            }

            if (newTarget != null && shortestRange <= range)
            {
                target = newTarget.transform;
            }
            else
            {
                target = null;
            }
    }

	/// <summary>
	/// With 9 particles, indices 0 to 4 jump to points on the target and 5 to 8 jump back to the
	/// system's origin, drawing a bolt out and back.
	/// </summary>
	void LateUpdate ()
    {
        if (lightningActive)
        {
            ParticleSystem.Particle[] lightningParticles = new ParticleSystem.Particle[lightningBolt.particleCount];
            lightningBolt.GetParticles(lightningParticles);
            for (int i = 0; i < lightningParticles.Length; i++)
            {
                ParticleSystem.Particle particle = lightningParticles[i];

                // Each particle picks its own random collider part, so one bolt touches several
                // parts of the target.
                MeshCollider[] parts = target.GetComponentsInChildren<MeshCollider>();
        
                Transform randomPart = parts[Random.Range(0,parts.Length)].transform;

                // The part's position is moved into the particle system's local space before
                // targetOffset is added, so the offset is in that space too.
                Vector3 particleTarget = lightningBolt.transform.InverseTransformPoint(randomPart.position) + targetOffset;
                if (i <= lightningParticles.Length / 2)
                {
                    float distToParticleTarget = (particleTarget - particle.position).magnitude;
                    if (i == 0)
                    {
                        particle.position = particleTarget;
                    }
                    else
                    {
                        particle.position = particle.position + (particleTarget - particle.position);
                    }
                }
                else
                {
                    if (i == lightningParticles.Length - 1)
                    {
                        particle.position = Vector3.zero;
                    }
                    else
                    {
                        particle.position = particle.position + (Vector3.zero - particle.position);
                    }
                }
                lightningParticles[i] = particle;
            }
            lightningBolt.SetParticles(lightningParticles, lightningParticles.Length);
        }
    }
}
