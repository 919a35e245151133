/*
 * Dents a set of meshes on collision and lets them be repaired back toward their starting shape.
 * Start snapshots each mesh's vertices into permaVerts and prepares an optional engine smoke
 * effect. OnCollisionEnter turns each contact's impulse into a force from 0 to 1. OnMeshForce
 * spreads that force over vertices within destroyRange, pushing them along a blend of
 * away-from-impact and toward-centre directions. Repair, called with a key state, eases vertices
 * back toward the snapshot, but only after a first collision.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("SPB Vehicle Physics 2.0/Utillity/VehicleDamageController")]
public class VehicleDamageController : MonoBehaviour
{
    [Tooltip("the meshes that can be deformed")]
    public MeshFilter[] DeformMeshes;
    [Tooltip("collision force multiplier")]
    public float maxDamage = 0.6f;
    [Tooltip("resitance to deform")]
    public float Strength = 50;
    [Tooltip("like a giant sphere around the car, think of this as the damage radius")]
    public float destroyRange = 0.7f;
    [Tooltip("the bias towards the direction the deformed mesh travels")]
    public float directionManipulator = 0.95f;
    [Tooltip("how fast the mesh's vertices return to their original position")]
    public float repairSpeed = 1;
    public Vector3 engineSmokePosition = new Vector3(0, 0, 1);


    public GameObject engineSmoke;
    private GameObject engineSmokeClone;

    /// <summary>
    /// One starting-vertex array per mesh, indexed alongside the current vertices in Repair, so
    /// vertex counts must stay unchanged.
    /// </summary>
    Vector3[][] permaVerts;
    /// <summary>
    /// Squared so distances can be compared with sqrMagnitude without square roots.
    /// </summary>
    private float sqrDestRange;
    /// <summary>
    /// True until the first collision; Repair does nothing while it is set, and nothing sets it
    /// back.
    /// </summary>
    private bool sleep = true;


    void Start()
    {
        sqrDestRange = destroyRange * destroyRange;
        permaVerts = new Vector3[DeformMeshes.Length][];
        for (int k = 0; k < DeformMeshes.Length; k++)
        {
            // mesh.vertices returns a copy, so later deformation leaves this snapshot intact.
            permaVerts[k] = DeformMeshes[k].mesh.vertices;
        }

        if (engineSmoke)
        {
            engineSmokeClone = Instantiate(engineSmoke, Vector3.zero, transform.rotation);
            engineSmokeClone.transform.parent = transform;
            engineSmokeClone.transform.localPosition = Vector3.zero + engineSmokePosition;
            // The smoke clone is parented to this object and kept stopped until a hard enough
            // impact.
            engineSmokeClone.GetComponent<ParticleSystem>().Stop();
        }
    }

    void OnCollisionEnter(Collision other)
    {
        sleep = false;

        // DEFORM MESH
        if (other.contacts.Length != 0)
        {
            for (int i = 0; i < other.contacts.Length; i++)
            {
                // Each contact point dents the mesh at that point.
                Vector3 point = other.contacts[i].point;
                // Turns the impulse into an average force over one physics step.
                Vector3 force = other.impulse / Time.fixedDeltaTime;
                Vector3 relPoint = transform.position - point;
                // Example: impulse 20 over a step of 0.02 gives force 1000, so 0.1 before the
                // normal factor; with that factor 1 and Strength 50, the clamped input is 0.002,
                // and a negative factor clamps to 0.
                float rawDamage = (force.magnitude / 10000) * Vector3.Dot(other.contacts[i].normal, relPoint.normalized);
                this.OnMeshForce(point, Mathf.Clamp01(rawDamage / Strength));

                // Needs a force of at least 500000 at the default Strength of 50; each qualifying
                // contact starts its own 7 second smoke run.
                if (engineSmoke && force.magnitude / 1000f >= Strength * 10) { StartCoroutine("smokeController", 7f); }
            }
        }
    }

    IEnumerator smokeController(float time)
    {
        engineSmokeClone.GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(time);
        engineSmokeClone.GetComponent<ParticleSystem>().Stop();
    }


    void OnMeshForce(Vector4 originPosAndForce)
    {
        Vector3 originalPos = new Vector3(originPosAndForce.x, originPosAndForce.y, originPosAndForce.z);
        OnMeshForce(originalPos, originPosAndForce.w);
    }

    void OnMeshForce(Vector3 originalPos, float force)
    {
        // Both overloads end here, so any caller's force is limited to 0 to 1.
        force = Mathf.Clamp01(force);

        for (int k = 0; k < DeformMeshes.Length; k++)
        {
            Vector3[] vertArray = DeformMeshes[k].mesh.vertices;
            for (int i = 0; i < vertArray.Length; i++)
            {
                //convert vertices from local space to world space
                Vector3 vertAsLocalSpaceVector3 = Vector3.Scale(vertArray[i], transform.localScale);
                // Scaling uses this object's localScale, while position and rotation come from the
                // mesh's own transform.
                Vector3 vertAsWorldPosition = DeformMeshes[k].transform.position + (DeformMeshes[k].transform.rotation * vertAsLocalSpaceVector3);

                //worldSpace
                Vector3 towardsWorldForceVector = vertAsWorldPosition - originalPos;

                Vector3 towardsCenterVector = transform.position - vertAsWorldPosition;
                towardsCenterVector.y = 0;

                //total length of vector for magnitude
                if (towardsWorldForceVector.sqrMagnitude < sqrDestRange)
                {
                    // The falloff compares squared lengths: a vertex at half the radius gets 0.25,
                    // so with force 1 and maxDamage 0.6 it moves 0.45.
                    float relativeDist = Mathf.Clamp01(towardsWorldForceVector.sqrMagnitude / sqrDestRange);
                    float damage = force * (1 - relativeDist) * maxDamage;

                    // At 0.95 the dent follows mostly the horizontal direction toward this
                    // object's centre.
                    Vector3 damagePerMath = Vector3.Slerp(towardsWorldForceVector, towardsCenterVector, directionManipulator).normalized * damage;

                    //add damage felt to verts where they can be convertex to localspace positions relative to the meshes dimensions
                    vertArray[i] += Quaternion.Inverse(transform.rotation) * damagePerMath;
                }
            }
            
            // Writing the array back is what applies the dent; bounds are refreshed so culling
            // matches the new shape.
            DeformMeshes[k].mesh.vertices = vertArray;
            DeformMeshes[k].mesh.RecalculateBounds();
        }
    }

    public void Repair(bool repair)
    {
        if (!sleep & repair)
        {
            for (int k = 0; k < DeformMeshes.Length; k++)
            {
                MeshFilter mf = DeformMeshes[k];
                Vector3[] currentVerts = mf.mesh.vertices;

                // COMPARE ORIGINAL VERTS WITH CURRENT, MOVE TOWARDS 'REGULAR' OVER TIME
                for (int i = 0; i < currentVerts.Length; i++)
                {
                    // Each frame closes deltaTime times repairSpeed of the remaining gap, about
                    // 1.7 percent at 60 fps and speed 1, so the approach slows as it nears the
                    // original.
                    currentVerts[i] = currentVerts[i] + ((permaVerts[k][i] - currentVerts[i]) * (Time.deltaTime * repairSpeed));
                }
                mf.mesh.vertices = currentVerts;
                mf.mesh.RecalculateBounds();
                mf.mesh.RecalculateNormals();
            }
        }
    }
}
