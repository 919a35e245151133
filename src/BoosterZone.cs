/*
 * A trigger that sets the boost flag on the InputManager of the parent of any collider tagged
 * "AI", then clears it after duration seconds. Each car keeps one pending timer, held in a
 * dictionary keyed by that parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoosterZone : MonoBehaviour
{
    public GameObject AICar;

    public float duration = 7f;
    // The running boost of each car, so entering again starts its time over.
    Dictionary<Transform, IEnumerator> boosts = new Dictionary<Transform, IEnumerator>();

    void Start()
    {
        AICar = GameObject.FindGameObjectWithTag("AI");
    }

    private void OnTriggerEnter(Collider other) {
        if (other.tag == "AI") {
            if (boosts.ContainsKey(other.transform.parent)) StopCoroutine(boosts[other.transform.parent]);
            // The enumerator is stored before it is started, so that a later re-entry can pass
            // this same object to StopCoroutine.
            boosts[other.transform.parent] = Boosting(duration, other.transform.parent);
            StartCoroutine(boosts[other.transform.parent]);
        }
    }

    /// <summary>
    /// When a re-entry stops this coroutine, the reset to false never runs; the replacement
    /// coroutine clears the flag when its own wait ends.
    /// </summary>
    IEnumerator Boosting(float time, Transform collidedAI) {
        collidedAI.GetComponent<InputManager>().boost = true;
        yield return new WaitForSeconds(time);
        collidedAI.GetComponent<InputManager>().boost = false;
    }
}
