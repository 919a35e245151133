/*
 * Tints a slider's fill image between two colors by how full the slider is.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ArmorSlider : MonoBehaviour {
    [SerializeField] private Image fill;
    [SerializeField] private Color fullColor;
    [SerializeField] private Color lowColor;
    [SerializeField] private bool lerpColors;

    public Slider armor;

	void Start () {
	}

	// Update is called once per frame
	void Update () {
        if (lerpColors)
        {
            // For example, 25 of 100 mixes a quarter of the way from lowColor to fullColor.
            fill.color = Color.Lerp(lowColor, fullColor, (armor.value / armor.maxValue));
        }
    }

}
