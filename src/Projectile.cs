using UnityEngine;

/// <summary>
/// Flies at speed toward the target it was told to seek; on reaching it, spawns the impact effect
/// and takes damage off the armor under the target's root. Without a target it destroys itself.
/// </summary>
public class Projectile : MonoBehaviour
{
    public float speed = 70f;
    public float damage = 10f;
    public GameObject impactEffect;
    private Transform target;

    public void Seek(Transform _target)
    {
        target = _target;
    }

    void Update()
    {
        if (!target)
        {
            Destroy(gameObject);
            return;
        }
        Vector3 direction = target.position - transform.position;
        float distanceThisFrame = speed * Time.deltaTime;
        if (direction.magnitude <= distanceThisFrame)
        {
            HitTarget();
            return;
        }
        transform.position += direction.normalized * distanceThisFrame;
        transform.LookAt(target);
    }

    void HitTarget()
    {
        Instantiate(impactEffect, transform.position, transform.rotation);
        target.root.GetComponentInChildren<ArmorManager>().TakeDamage(damage);
        Destroy(gameObject);
    }
}
