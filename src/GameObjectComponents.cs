/*
 * Walks every root of the active scene and collects its entire transform tree, including inactive
 * objects because of the true argument. The resulting list groups each root with its descendants.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameObjectComponents
{
    /// <summary>
    /// Every GameObject of the active scene, inactive ones included.
    /// </summary>
    public static List<GameObject> FindAllObjectsInScene()
    {
        List<GameObject> allObjects = new List<GameObject>();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                allObjects.Add(t.gameObject);
            }
        }
        return allObjects;
    }
}
