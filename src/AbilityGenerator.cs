/*
 * Base type whose active flag AbilityManager sets and whose lock it reads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public abstract class AbilityGenerator : MonoBehaviour {
     public bool active;
     public bool abilityLock;
}
