/*
 * Draws a beam from this object to the target car's root each frame, with the sound placed at its
 * midpoint. While active, it removes damage armor points every frame until the target's points
 * reach zero.
 */
using UnityEngine;

public class ZaldezoLazerBranch : MonoBehaviour {
    public GameObject target;

    public bool active = true;
    public float damage = 1f;

    private LineRenderer lazer;

    public GameObject sound;

    // Use this for initialization
    void Start () {
        lazer = this.transform.GetComponent<LineRenderer>();
    }

    // Update is called once per frame
    void Update () {
        lazer.SetPosition(2, this.transform.InverseTransformPoint(target.transform.root.position));
        sound.transform.localPosition = lazer.GetPosition(2) / 2;

        if(active && target.GetComponentInChildren<ArmorManager>() && target.GetComponentInChildren<ArmorManager>().GetCurrentPoints() > 0)
        {
            target.GetComponentInChildren<ArmorManager>().TakeDamage(damage);
        }
    }

  
}
