/*
 * Moves a follow camera toward an offset behind this object, pulling back while boosting and
 * closing in while braking. FixedUpdate estimates speed and sets the offset; LateUpdate eases the
 * camera toward it and turns it to look at the object.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {
	public InputManager im;
	public Vector3 defaultDistance = new Vector3 (0, -2, -3);
	public float distDamp = 2;
	public float rotDamp = 2;
	public float driftRotDamp = 3;
	public float boostDiff = 5;
	public float brakeDiff = 5;
	public Camera FollowCam;
	private Vector3 dynamicDistance;
	private Vector3 previousPosition;
	private Transform myT;

	void Awake() {
		myT = FollowCam.transform;
		dynamicDistance = defaultDistance;
		previousPosition = transform.position;
	}

	void FixedUpdate() {
		// Speed comes from the position change per step; inside FixedUpdate, Time.deltaTime is the
		// fixed step.
		Vector3 velocity = (transform.position - previousPosition) / Time.deltaTime;
		previousPosition = transform.position;
		dynamicDistance = defaultDistance;

		if (im.boost && (velocity.magnitude > 5)) {
			// With the defaults, z goes from -3 to -8; if braking also applies, it returns to -3.
			dynamicDistance = new Vector3 (dynamicDistance.x, dynamicDistance.y, dynamicDistance.z - boostDiff);
		}
		if (im.brake && (velocity.magnitude > 10)) {
			dynamicDistance = new Vector3 (dynamicDistance.x, dynamicDistance.y, dynamicDistance.z + brakeDiff);
		}
	}

	void LateUpdate () {
		Vector3 targetPosition = transform.localPosition + transform.localRotation * dynamicDistance;
		Vector3 smoothPosition = Vector3.Lerp (myT.localPosition, targetPosition, distDamp * Time.deltaTime);
		myT.localPosition = smoothPosition;
		float lookDamp = rotDamp;
		if (im.drift) {
			lookDamp += driftRotDamp;
		}
		Quaternion toRot = Quaternion.LookRotation (transform.localPosition - myT.localPosition, transform.up);
		myT.localRotation = Quaternion.Slerp (myT.localRotation, toRot, lookDamp * Time.deltaTime);
	}
}
