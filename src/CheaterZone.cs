/*
 * A trigger for racers whose root is tagged Player or AI. On a racer's first entry it marks the
 * racer as cheating and drops a punishment projectile onto it.
 */
using UnityEngine;

public class CheaterZone : MonoBehaviour
{
    public GameObject punishProjectile;

    void OnTriggerEnter(Collider other)
    {
        Debug.Log("Collided with cheater zone");
        if (other.transform.root.tag == "Player" || other.transform.root.tag == "AI")
        {
            PunishCheating(other.transform.root);
        }
    }
    void PunishCheating(Transform cheater)
    {
        // The wasCheating flag limits each racer to one projectile, since nothing in this class
        // clears it.
        if (cheater.GetComponentInChildren<ArmorManager>().wasCheating == false)
        {
            cheater.GetComponentInChildren<ArmorManager>().wasCheating = true;

            // The projectile spawns 80 units above the racer's root and is rotated to face
            // straight down at it before being told to seek it.
            Vector3 spawnPos = cheater.position;
            spawnPos.y += 80;
            Quaternion rotationToCheater = Quaternion.LookRotation(cheater.position - spawnPos); //quaternion rotation
            Vector3 projEulerRot = rotationToCheater.eulerAngles; //for rotation
            
            GameObject spawnedProj = Instantiate(punishProjectile, spawnPos, Quaternion.Euler(projEulerRot));
            Projectile projScript = spawnedProj.GetComponent<Projectile>();

            if (spawnedProj != null)
            {
                projScript.Seek(cheater);
            }
        }
    }
}
