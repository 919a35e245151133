/*
 * Plays this object's particle system while the inherited active flag is set and stops it
 * otherwise. Each particle collision with an armored object other than abilityContainer's parent
 * plays a hit sound, spawns an impact effect and applies damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class OffensiveAbilityGenerator : AbilityGenerator
{
    public Transform abilityContainer;
    List<ParticleCollisionEvent> collisionEvents;
    public float damage;
    public AudioSource damageInflicted;
    public GameObject impactEffect;

    // Start is called before the first frame update
    void Start()
    {
        active = false;
        collisionEvents = new List<ParticleCollisionEvent>();
    }

    // Update is called once per frame
    void Update()
    {
        if(active && !this.GetComponent<ParticleSystem>().isPlaying)
        {
            this.GetComponent<ParticleSystem>().Play();
        }
        else if(!active && this.GetComponent<ParticleSystem>().isPlaying)
        {
            this.GetComponent<ParticleSystem>().Stop();
        }
        Debug.Log("Particle system playing? " + this.GetComponent<ParticleSystem>().isPlaying);
    }
    private void OnParticleCollision(GameObject other)
    {
        int numCollisions = ParticlePhysicsExtensions.GetCollisionEvents(this.GetComponent<ParticleSystem>(), other, collisionEvents);
        for (int i = 0; i < numCollisions; i++)
        {
            //need this because armor manager wasn't grabbing
            //when i was doing other.GetComponent<ArmorManager>

            ArmorManager armor = other.gameObject.GetComponentInChildren<ArmorManager>();


            // The check runs per collision event, so N particles striking in one callback deal N
            // times damage.
            if (armor && other != abilityContainer.parent.gameObject)
            {
                AudioSource.PlayClipAtPoint(damageInflicted.clip, collisionEvents[i].intersection);
                Quaternion lookRotation = Quaternion.LookRotation(collisionEvents[i].normal);
                GameObject hitExplosion = Instantiate(impactEffect, collisionEvents[i].intersection, lookRotation);
                // The impact effect is parented to the struck object so it moves with it.
                hitExplosion.transform.SetParent(other.transform);
                armor.TakeDamage(damage);
            }
        }
    }
}
