/*
 * Holds a target object, an ability manager and a protected ability type.
 */
using UnityEngine;
using UnityEngine.UI;

public class AIAbilityBank : MonoBehaviour
{
    public GameObject target;
    
    public AbilityManager manager;

    protected AbilityType type;
}
