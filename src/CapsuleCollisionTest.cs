using UnityEngine;

public class CapsuleCollisionTest : MonoBehaviour
{
    private CapsuleCollider collider;
    // Start is called before the first frame update
    void Start()
    {
        collider = transform.GetComponent<CapsuleCollider>();
    }

    // Update is called once per frame
    void Update()
    {
        // The points are this object's, along its local z axis.
        Vector3 point0 = transform.TransformPoint(new Vector3(0, 0, -collider.height/2));
        Vector3 point1 = transform.TransformPoint(new Vector3(0, 0, collider.height/2));  

        Collider[] colliders = Physics.OverlapCapsule(point0, point1, collider.radius, ~0, QueryTriggerInteraction.Ignore);
        if (colliders.Length != 0)
        {
            foreach(Collider other in colliders)
            {
                // Contacts with the race terrain are left out of the log.
                if (other.transform.root.name != "Race001Terrain")
                {
                    Debug.Log("We have collided with " + other.transform.root.name);
                }
            }
        }
    }
}
