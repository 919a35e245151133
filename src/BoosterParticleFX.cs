/*
 * Drives a car's booster visuals and sound from its InputManager. Each physics step swaps the glow
 * material, then starts or stops the particles and the booster sound together.
 */
using UnityEngine;

[RequireComponent(typeof(InputManager))]
[RequireComponent(typeof(Rigidbody))]
public class BoosterParticleFX : MonoBehaviour {
	private InputManager im;

	public GameObject boostParticles;
	public GameObject booster;		// the renderer of the booster container that will glow when activated
	private Renderer boosterRender;
	public Material inactiveBooster;
	public Material activeBooster;
	private AudioSource boosterSound;
	// Use this for initialization
	void Start () {
		im = GetComponent<InputManager>();
		boostParticles.GetComponent<ParticleSystem>().Stop();
		boosterRender = booster.GetComponent<Renderer>();
		boosterRender.material = inactiveBooster;
		boosterSound = (boostParticles.transform.Find("BoosterSound")).gameObject.GetComponent<AudioSource>();
	}
	
	void FixedUpdate () {
		// Needs boost held and throttle at exactly 1; partial throttle counts as off.
		if(im.boost && im.throttle == 1)
		{
			boosterRender.material = activeBooster;
			// Particles and sound start only when stopped, so they are not restarted every physics
			// step.
			if(boostParticles.GetComponent<ParticleSystem>().isStopped)
			{
				boostParticles.GetComponent<ParticleSystem>().Play();
			} 
			if (!boosterSound.isPlaying)
            {
				boosterSound.Play();
			}
		}
		else
		{
			boosterRender.material = inactiveBooster;
			boostParticles.GetComponent<ParticleSystem> ().Stop ();
            if (boosterSound.isPlaying)
            {
                boosterSound.Stop();
            }
		}
	}
}
