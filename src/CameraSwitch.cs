/*
 * Cycles through a set of cameras with two keys, keeping only the current one active and wrapping
 * at both ends of the array.
 */
using UnityEngine;
using System.Linq;

public class CameraSwitch : MonoBehaviour {

	public KeyCode switchUp = KeyCode.L;
	public KeyCode switchDown = KeyCode.K;
	public Camera[] cameras;
	private Camera currentCamera;

	// Use this for initialization
	void Start () {
		// The array needs at least one camera; the first starts active and the rest are switched
		// off.
		currentCamera = cameras[0];
		for (int i = 1; i < cameras.Length; i++) {
			cameras [i].gameObject.SetActive (false);
		}
		currentCamera.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () {
		// Index of the current camera, e.g. current B in [A, B, C] gives 1.
		int i = cameras.TakeWhile ((p, n) => p != currentCamera).Count();
        if (Input.GetKeyDown(switchUp))
        {
            // Going up from the last camera wraps to the first, and going down from the first
            // wraps to the last.
            if (currentCamera == cameras[cameras.Length - 1])
            {
                cameras[0].gameObject.SetActive(true);
                currentCamera.gameObject.SetActive(false);
                currentCamera = cameras[0];
            }
            else
            {
                cameras[i + 1].gameObject.SetActive(true);
                currentCamera.gameObject.SetActive(false);
                currentCamera = cameras[i + 1];
            }
        }
        else if (Input.GetKeyDown(switchDown))
        {
            if (currentCamera == cameras[0])
            {
                cameras[cameras.Length - 1].gameObject.SetActive(true);
                currentCamera.gameObject.SetActive(false);
                currentCamera = cameras[cameras.Length - 1];
            }
            else
            {
                cameras[i - 1].gameObject.SetActive(true);
                currentCamera.gameObject.SetActive(false);
                currentCamera = cameras[i - 1];
            }
        }
    }
}
