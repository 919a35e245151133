/*
 * Rotates a chase camera rig each physics step. For a car rig, it yaws toward an angle set by
 * steering, which is wider and uses its own damping while drift-enabled wheels are in use, and it
 * applies the parent's negated pitch and roll. For other rigs, it copies only the car's yaw.
 */
using UnityEngine;

public class CameraStable : MonoBehaviour {
	public float YRotationSpeed = 0.1f;

	[Tooltip("The distance in the x-z plane to the target")]
	public float distance = 10.0f;
	[Tooltip("the height we want the camera to be above the target")]
	public float height = 5.0f;
	[Tooltip("how much the camera dips when going off a ramp, for example")]
	public float heightDamping = 2.0f;
	public float rotationDampingDefault = 5.0f;
	[SerializeField]
	private float maxAngleTurn = 60;

	[SerializeField]
	private float AngleTurnDamp = 1;
	[SerializeField]
	private float maxAngleDrift = 90;

	[SerializeField]
	private float AngleDriftDamp = 2;

	// Drift variables
	public GameObject TheCar;
	private InputManager im;
	private Rigidbody rb;
	private CarController controller;
	private float CarYLerpTo;

	// car angle variables
	public float CarX;
	public float CarY;
	public float CarZ;
	public bool IsCar;
	private float defaultHeight;

	void Start () {
		if (IsCar) {
			im = GetComponentInParent<InputManager> ();
			rb = GetComponentInParent<Rigidbody> ();
			controller = GetComponentInParent<CarController> ();
		}

	}

	// Update is called once per frame
	void FixedUpdate () {
		CarX = TheCar.transform.eulerAngles.x;
		CarY = TheCar.transform.eulerAngles.y;
		CarZ = TheCar.transform.eulerAngles.z;

		Vector3 targetPosition = Vector3.zero;

		float wantedHeight = transform.parent.position.y + height;

		// We adjust our driftAngle by what we pass in
		float driftYAngle = 0;

		float usedRotationDamp = rotationDampingDefault;

		if (IsCar) {
			// Counts throttle wheel banks with drift enabled; with zero, holding drift still gives
			// the normal turn angle.
			int driftingWheels = controller.throttleWheels.FindAll(delegate(CarController.WheelBank a) {
				return a.driftEnabled;
			}).Count;
			if (im.steer != 0) {
				if (!im.drift || driftingWheels == 0) {
					if (rb.velocity.magnitude > 5) {
						// Above speed 5, steer 0.5 with maxAngleTurn 60 gives -30 degrees. At
						// lower speed the angle stays 0, and the default damping pulls the view
						// back to centre.
						driftYAngle = -(im.steer) * maxAngleTurn;
						usedRotationDamp = AngleTurnDamp;
					}
				}
			}
			if (im.steer != 0 && im.drift) {
				if (rb.velocity.magnitude > 5 && driftingWheels > 0) {
					// Drift overrides the turn angle, e.g. steer 0.5 with maxAngleDrift 90 gives
					// -45 degrees.
					driftYAngle = -(im.steer) * maxAngleDrift;
					usedRotationDamp = AngleDriftDamp;
				}
			}

		}
		float currentRotationAngle = transform.localEulerAngles.y;
		float currentHeight = transform.position.y;

		// LerpAngle goes the short way around 360 degrees, moving a damping-times-deltaTime
		// fraction of the gap per step.
		currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, targetPosition.y + driftYAngle, usedRotationDamp * Time.deltaTime);
		Mathf.Lerp (currentHeight, wantedHeight, heightDamping * Time.deltaTime);

		float pitch = 0;
		float roll = 0;
		if (IsCar) {
			pitch = transform.parent.eulerAngles.x * -1;
			roll = transform.parent.eulerAngles.z * -1;
		}

		Quaternion currentRotation = Quaternion.Euler (
			pitch,
			currentRotationAngle,
			roll);

		if (!IsCar) {
			transform.eulerAngles = new Vector3 (0f, CarY, 0f);
		} else {
			transform.localRotation = currentRotation;
		}
	}
}
