/*
 * When a racer tagged Player or AI enters, this starts its WayPointManager.RecoverRacer(true)
 * coroutine on that manager.
 */
using UnityEngine;

public class RespawnZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.transform.root.transform.tag == "Player" || other.transform.root.transform.tag == "AI")
        {
            WayPointManager mgr = other.transform.root.GetComponent<WayPointManager>();
            mgr.StartCoroutine(mgr.RecoverRacer(true));
        }
    }
}
