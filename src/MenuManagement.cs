using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// On "MenuManager": loads the menu scene or the unlock scene.
/// </summary>
public class MenuManagement : MonoBehaviour
{
    public string menuScene = "MainMenu";
    public string unlockedScene = "Unlocked";

    public void ReturnToMenu()
    {
        SceneManager.LoadScene(menuScene);
    }

    public void UnlockedScene()
    {
        SceneManager.LoadScene(unlockedScene);
    }
}
