/*
 * Plays three tiers of damage particle effects according to how much armor is left, read from the
 * ArmorManager on the parent's "Armor" child. Each frame, Update computes current over max points
 * times 100 and compares that percentage with the three thresholds. It starts a tier's effects
 * below its threshold and stops them above it, and per-tier flags keep playing effects from being
 * restarted. StopAllParticleSystems stops everything and sets smokeLock, which freezes Update's
 * checks for a given number of seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DamageFX : MonoBehaviour
{
    public List<ParticleSystem> majorDamage = new List<ParticleSystem>();
    public List<ParticleSystem> medDamage = new List<ParticleSystem>();
    public List<ParticleSystem> minDamage = new List<ParticleSystem>();

    /// <summary>
    /// Thresholds are percentages of armor left, and lower values mean heavier damage; a percentage
    /// exactly equal to a threshold neither starts nor stops that tier.
    /// </summary>
    public float majorDamageThreshold = 15;
    public float medDamageThreshold = 30;
    public float minDamageThreshold = 50;

    private List<ParticleSystem> allDamages = new List<ParticleSystem>();

    /// <summary>
    /// These flags stop a tier from being restarted every frame while it is already playing.
    /// </summary>
    private bool majorDamageActive = false;
    private bool medDamageActive = false;
    private bool minDamageActive = false;
    private bool smokeLock = false; // for when using it as a feature against enemies

    private ArmorManager armor;

    void Start()
    {
        // Needs a sibling named Armor that carries an ArmorManager; if either is missing, this
        // line throws.
        armor = transform.parent.Find("Armor").GetComponent<ArmorManager>();
        // All effects are gathered so they can be stopped together, and they are stopped here so
        // none plays until a threshold is crossed.
        allDamages.AddRange(majorDamage);
        allDamages.AddRange(medDamage);
        allDamages.AddRange(minDamage);
        if (allDamages.Count > 0)
        {
            foreach (ParticleSystem effect in allDamages)
            {
                effect.Stop();
            }
        }
    }

    void Update()
    {
        if (!smokeLock)
        {

            // Example with 20 of 100 points: 20% is above 15, so major stays off; below 30, so
            // medium starts; and below 50, so light starts.
            if (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f < majorDamageThreshold && !majorDamageActive)
            {
                Debug.Log("Reached major threshold " + (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f));
                if (majorDamage.Count > 0)
                {
                    majorDamageActive = true;
                    foreach (ParticleSystem effect in majorDamage)
                    {
                        effect.Play();
                    }
                }
            }
            else if (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f > majorDamageThreshold && majorDamageActive)
            {
                StopParticleSystem(majorDamage);
                majorDamageActive = false;
            }

            if (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f < medDamageThreshold && !medDamageActive)
            {
                Debug.Log("Reached med threshold " + (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f));
                if (medDamage.Count > 0)
                {
                    medDamageActive = true;
                    foreach (ParticleSystem effect in medDamage)
                    {
                        effect.Play();
                    }
                }
            }
            else if (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f > medDamageThreshold && medDamageActive)
            {
                StopParticleSystem(medDamage);
                medDamageActive = false;
            }

            if (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f < minDamageThreshold && !minDamageActive)
            {
                // Starting the light tier stops the heavier tiers and clears their flags. On the
                // next frame, any heavier tier whose threshold is still crossed starts again, so
                // at 20% medium and light end up playing together. With an empty minDamage list
                // nothing happens here.
                if (minDamage.Count > 0)
                {
                    majorDamageActive = false;
                    StopParticleSystem(majorDamage);
                    medDamageActive = false;
                    StopParticleSystem(medDamage);
                    minDamageActive = true;
                    foreach (ParticleSystem effect in minDamage)
                    {
                        effect.Play();
                    }
                }
            }
            else
            {
                // Rising above the light threshold while that tier plays stops only its effects;
                // the branch after it handles the case where it was not playing.
                if (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f > minDamageThreshold && minDamageActive)
                {
                    StopParticleSystem(minDamage);
                    minDamageActive = false;
                }
                else if (armor.GetCurrentPoints() / armor.GetMaxPoints() * 100f > minDamageThreshold)
                {
                    // Above the light threshold every effect is stopped and all three flags cleared.
                    if (allDamages.Count > 0)
                    {
                        foreach (ParticleSystem effect in allDamages)
                        {
                            effect.Stop();
                        }
                        minDamageActive = false;
                        medDamageActive = false;
                        majorDamageActive = false;
                    }
                }
            }
        }
    }

    void StopParticleSystem(List<ParticleSystem> damagePS)
    {
        foreach (ParticleSystem effect in damagePS)
        {
            effect.Stop();
        }
    }

    /// <summary>
    /// Must be run through StartCoroutine. Because the flags are cleared, once the lock lifts,
    /// Update restarts every tier whose threshold is still crossed.
    /// </summary>
    public IEnumerator StopAllParticleSystems(float seconds)
    {
        smokeLock = true;
        foreach (ParticleSystem effect in allDamages)
        {
            effect.Stop();
        }
        minDamageActive = false;
        medDamageActive = false;
        majorDamageActive = false;

        yield return new WaitForSeconds(seconds);
        smokeLock = false;
    }
}
