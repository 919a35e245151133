/*
 * Keeps one GlobalScene across scene loads: the first instance to wake becomes Instance, and any
 * later copy destroys its own GameObject. The scene fields are only stored here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlobalScene : MonoBehaviour
{
    public static GlobalScene Instance { get; private set; }
    public Scene[] globalScenes;
    public List<Scene> unlockedScenes;
    public string selectedScene;
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {
    }
    void Update()
    {
    }

    void SelectScene(string name)
    {
    }
}
