/*
 * Drains armor from whatever a particle beam touches and shows a shock effect on it. Each
 * collision callback against another armored root takes sapDamageRate from that root and, while
 * the owner is below maximum, restores the same amount to the owner. OnParticleCollision records
 * the target and collision count. Update's shockSystem reads that count, starts checkSapperContact
 * to spawn the effect, and removes the effect when contact stops or the target changes. shockLock
 * keeps the effect for at least SapContactWait seconds after contact ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PillagerZapHit : MonoBehaviour
{
    float sapDamageRate;
    public float SapContactWait = 1f;
    public GameObject SapShock;
    GameObject target;
    public bool shocking;
    int numCollisions;
    bool shockLock;
    bool changeTarget;
    GameObject previousTarget;
    // Start is called before the first frame update
    void Start()
    {
        // The rate is read once from the BoosterSap under the root. Later changes to it are not
        // picked up.
        sapDamageRate = transform.root.GetComponentInChildren<BoosterSap>().sapDamageRate;
    }

    // Update is called once per frame
    void Update()
    {
        shockSystem();
    }



    private void OnParticleCollision(GameObject other)
    {
        List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
        int numCollisions = ParticlePhysicsExtensions.GetCollisionEvents(this.GetComponent<ParticleSystem>(), other, collisionEvents);
        // Stored for shockSystem, which resets the count to zero each frame it sees collisions.
        this.numCollisions = numCollisions;

        //need this because armor manager wasn't grabbing
        //when i was doing other.GetComponent<ArmorManager>

        ArmorManager armor = other.transform.root.GetComponentInChildren<ArmorManager>();
        if (armor && other.transform.root != transform.root)
        {
            // A new root replacing the current target flags the old one, so shockSystem can remove
            // its effect.
            if (target && target != other.transform.root.gameObject)
            {
                Debug.Log("Check target: Target has changed");
                previousTarget = target;
                changeTarget = true;
            }
            target = other.transform.root.gameObject;
            Debug.Log("Target is now " + target.name);
        }

        // The loop body runs once, so damage and healing are applied once per callback whatever
        // the number of collision events.
        for (int i = 0; i < 1; i++)
        {
            if (armor && other.transform.root != transform.root)
            {
                armor.TakeDamage(sapDamageRate);
                ArmorManager myArmor = transform.root.GetComponentInChildren<ArmorManager>();

                if (myArmor.GetCurrentPoints() < myArmor.GetMaxPoints())
                {
                    myArmor.ReplenishArmor(sapDamageRate);
                }
            }
        }
    }

    void shockSystem()
    {
        Debug.Log("Check target: change target is " + changeTarget);
        if (changeTarget == true)
        {
            Debug.Log("Check target: Removing ps from previous target");
            // Instantiate appends "(Clone)" to the prefab name, so this finds an effect spawned
            // from a prefab named "Sapper Shock".
            var ps2 = previousTarget.transform.Find("Sapper Shock(Clone)");
            if (ps2)
            {
                Destroy(ps2.gameObject);
            }
            changeTarget = false;
            previousTarget = null;
            // Clearing shocking lets the next collision spawn a fresh effect on the new target.
            shocking = false;
        }

        if (numCollisions > 0)
        {
            numCollisions = 0;
            if (!shocking)
            {
                Debug.Log("Spawning shock");
                shocking = true;
                Debug.Log("Firing shock coroutine");
                StartCoroutine(checkSapperContact(SapContactWait));
            }

        }
        else if (shocking && !shockLock)
        {
            shocking = false;
            var ps = target ? target.transform.Find("Sapper Shock(Clone)") : null;
            if (ps)
            {
                Destroy(ps.gameObject);
            }
            target = null;
            if (changeTarget)
            {
                changeTarget = false;
            }
        }
    }

    IEnumerator checkSapperContact(float seconds)
    {
        shockLock = true;
        Debug.Log("Check target!");
        Debug.Log("Check target is " + (target ? target.name : "null"));
        if (target)
        {
            var ps = Instantiate(SapShock, target.transform);

            var ShockShape = ps.GetComponent<ParticleSystem>().shape;
            // The shock's emission shape uses the target's "Body" child mesh, so the effect covers
            // that mesh.
            var targetMesh = target.transform.Find("Body").GetComponent<MeshFilter>().mesh;
            ShockShape.mesh = targetMesh;
            Debug.Log("Mesh of our target is " + target.transform.root.Find("Body").name);
        }
        else
        {
            Debug.Log("Check target, no target");
        }
        yield return new WaitForEndOfFrame();
        // Waits for a frame in which no fresh collision count is pending, then keeps the lock for
        // the contact wait.
        yield return new WaitUntil(() => numCollisions == 0);

        yield return new WaitForSeconds(seconds);
        shockLock = false;
    }
}
