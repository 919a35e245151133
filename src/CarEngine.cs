/*
 * Drives a computer-controlled car by writing throttle, steer, brake, boost and drift values into
 * its InputManager. Each physics step runs in a fixed order: Sensors casts rays for obstacles,
 * ApplySteer aims at a spline walker or a chosen point, and Drive sets throttle, brake, boost and
 * drift from corner geometry, nearby energy pickups and opponents. The methods share state through
 * fields such as avoiding, reversing, inTightCorner, energyNear and the corner nodes. Coroutines
 * for coasting, reversing and boosting set lock flags that steer which branch Drive takes until
 * they finish. The waypoint index comes from the WayPointManager, and a background check moves it
 * forward along the path spline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Unity adds these three components when this one is added; Start reads the InputManager and
/// AIAbilityBehavior with GetComponent.
/// </summary>
[RequireComponent(typeof (CarController))]
[RequireComponent(typeof (InputManager))]
[RequireComponent(typeof (AIAbilityBehavior))]

public class CarEngine : MonoBehaviour {
	/// <summary>
	/// Outside code cannot call new on this class, so instances come from Unity's component
	/// creation.
	/// </summary>
	private CarEngine(){}

	public GameObject contextCar;
	private Rigidbody rb;
	public Transform currentTarget;
	public Transform path;
	private List<WayPointNode> nodes;
	[SerializeField]
	private int currentNode;
	/// <summary>
	/// Supplies bAcceleration and maxTurn to Drive and receives targetSteerAngle in
	/// LerpToSteerAngle.
	/// </summary>
	public CarController controlContext;
	private ArmorManager armor;
	private AbilityManager abilityAI;
	private AIAbilityBehavior abilityBehavior;
	/// <summary>
	/// The only sink for this script's driving decisions; Start reassigns it from GetComponent.
	/// </summary>
	public InputManager im;

	//Spline Movement
	//Idea is to use a spline follower and put it ahead of the car.  The car can then
	//use that follower to set its heading.
	public SplineWalker splineWayPoint;
	/// <summary>
	/// Singleton read once in Start; when it is absent, difficulty keeps its inspector value.
	/// </summary>
	private GlobalVehicle globalVehicle;
	/// <summary>
	/// Picks which threat, boost, drift and brake branches Drive and ApplySteer may take.
	/// </summary>
	public DifficultyMode difficulty;


	/// <summary>
	/// Set only when splineWayPoint is assigned; ApplySteer steers toward its position.
	/// </summary>
	private Transform headingSetter;



	/// <summary>
	/// Kept so Drive's lock check can stop a running Reverse coroutine.
	/// </summary>
	private IEnumerator reverseRoutine;
	/// <summary>
	/// Reset and set by Sensors every step; while true, ApplySteer returns at once so the sensor
	/// steer value stands.
	/// </summary>
	private bool avoiding = false;
	/// <summary>
	/// Set by any sensor ray that hits Terrain and by Drive's stuck check. Cleared when no ray
	/// touches terrain or when Reverse finishes.
	/// </summary>
	bool reversing = false;
	/// <summary>
	/// Counts physics time while the car sits below 3 speed. At 1 second Drive resets it and calls
	/// RecoverRacer.
	/// </summary>
	public float stuckDifferenceTimer = 0f;
	public bool respawned = false;
	/// <summary>
	/// Holds the last sensor avoidance steer, in the range -1 to 1.
	/// </summary>
	private float targetSteerAngle;
	private float prevTime = 0;
	/// <summary>
	/// Sampled once in Start; IdealSpeed uses it as the earlier speed for its acceleration
	/// estimate.
	/// </summary>
	private float prevVelocity = 0;

	/// <summary>
	/// The front sensor offset is local: z moves the ray start forward and y moves it up. The side
	/// offset shifts it to each front corner.
	/// </summary>
	[HeaderAttribute("Sensors")]
	public float sensorLength = 5f;
	public Vector3 frontSensorPosition = new Vector3 (0f, 1.04f, 2.9f);
	public float frontSideSensorPosition = 1.28f;
	public float frontSensorAngle = 30f;


	/// <summary>
	/// Multiplies CarController.topSpeed to give the slowest speed the caution blend in Drive can
	/// produce.
	/// </summary>
	[SerializeField] private float m_CautiousSpeedFactor = 0.05f;              
    /// <summary>
    /// Lower bound of the corner-angle blend in Drive; the upper bound is fixed at 70 degrees.
    /// </summary>
    [SerializeField] private float m_CautiousMaxAngle = 50f;                   
    /// <summary>
    /// Scales the rigidbody's angular speed before it is compared with spinningAngleThreshold.
    /// </summary>
    [SerializeField] private float m_CautiousAngularVelocityFactor = 30f;      
    /// <summary>
    /// Speed above which an off-heading car drops boost and drift and starts CoastPump.
    /// </summary>
    [SerializeField] private float speedCautionFactor = 20f;

	/// <summary>
	/// Set only by DriftTurn.
	/// </summary>
	private bool driftLock = false;
	/// <summary>
	/// True while Coast, CoastPump or CoastToIdealSpeed runs, and during the last stage of Reverse;
	/// Drive will not start another coast while it is set.
	/// </summary>
	private bool coastLock = false;
	private bool reverseLock = false;
	/// <summary>
	/// Speed below which Coast and CoastPump give the throttle back.
	/// </summary>
	[SerializeField] private float coastThreshold = 5f;
	[SerializeField] private float brakeThreshold = 30f;
	/// <summary>
	/// Distance from the corner's main node within which Drive turns on drift.
	/// </summary>
	[SerializeField] private float driftDistanceThreshold = 60f;
	/// <summary>
	/// Distance from the current node within which the default-difficulty corner branch brakes.
	/// </summary>
	[SerializeField] private float coastDistanceThreshold = 60f;
	[SerializeField] private float coastCornerThreshold = 50f;
	[SerializeField] private float driftNextTwoThreshold = 25f;
	/// <summary>
	/// Upper bound of the spin blend: scaled angular speed at or above this counts as full caution.
	/// </summary>
	[SerializeField] private float spinningAngleThreshold = 80f;
	/// <summary>
	/// Cross-track error of the first look-ahead point, refreshed by Drive each step and polled by
	/// Coast and DriftTurn.
	/// </summary>
	private float error;
	[HideInInspector] public GameObject futureHeading;
	[HideInInspector] public GameObject secondaryFutureHeading;
	private float secondaryError = 0;
    /// <summary>
    /// Corner angle in degrees below which Drive enters tight-corner mode. A straight run of nodes
    /// measures 180, so lower values mean sharper turns.
    /// </summary>
    [SerializeField] private float maximumTightCorner = 90f;
	/// <summary>
	/// Node ApplySteer aims at while drifting through a tight corner.
	/// </summary>
	private GameObject driftEndPoint;
	/// <summary>
	/// True while BoostingOpponent runs, which keeps Standard difficulty from picking a new threat.
	/// </summary>
	private bool boostingLock = false;
	/// <summary>
	/// The ability type and both ability ranges go to AIAbilityBehavior in Start. The targeting
	/// ranges are not copied in Awake, and only maxTargetingRange is read, as the Aggressive threat
	/// distance.
	/// </summary>
	[SerializeField] private AbilityType abilityType = AbilityType.Passive;
	[SerializeField] private float minAbilityRange = -20f;
	[SerializeField] private float maxAbilityRange = 20f;
	[SerializeField] private float minTargetingRange = -20f;
	[SerializeField] private float maxTargetingRange = 50f;

	//cornering

	bool WayPointRecoveryLock = false;
	/// <summary>
	/// Latched when a sharp corner is first seen, and held until fractional lap progress passes
	/// endCornerPoint.
	/// </summary>
	bool inTightCorner = false;
	/// <summary>
	/// True when the energy scan in Drive found a pickup within 50 m; energyPoint then holds that
	/// pickup.
	/// </summary>
	bool energyNear = false;
	/// <summary>
	/// Spline progress point of the node after the corner; passing it ends tight-corner mode.
	/// </summary>
	float endCornerPoint;
	/// <summary>
	/// Caution speed captured once at corner entry and zeroed on exit.
	/// </summary>
	float tightIdealSpeed;
	float energyDistance;
	GameObject energyPoint;
	WayPointNode alternateErrorPoint;
	/// <summary>
	/// The corner is kept as begin, main and alternate nodes. Both ApplySteer's drift steering and
	/// Drive's corner branch read them.
	/// </summary>
	WayPointNode mainCornerPoint;
	WayPointNode begCornerPoint;

	/// <summary>
	/// When a VehicleAIAttributes component is present, its tuning overwrites the inspector values
	/// here, before any Start runs.
	/// </summary>
	void Awake(){
		if(GetComponent<VehicleAIAttributes>()){
			VehicleAIAttributes attributes = GetComponent<VehicleAIAttributes>();
			m_CautiousSpeedFactor = attributes.m_CautiousSpeedFactor;
			m_CautiousMaxAngle = attributes.m_CautiousMaxAngle;
			m_CautiousAngularVelocityFactor = attributes.m_CautiousAngularVelocityFactor;
			speedCautionFactor = attributes.speedCautionFactor;
			coastThreshold = attributes.coastThreshold;
			brakeThreshold = attributes.brakeThreshold;
			driftDistanceThreshold = attributes.driftDistanceThreshold;
			coastDistanceThreshold = attributes.coastDistanceThreshold;
			coastCornerThreshold = attributes.coastCornerThreshold;
			driftNextTwoThreshold = attributes.driftNextTwoThreshold;
			spinningAngleThreshold = attributes.spinningAngleThreshold;
			maximumTightCorner = attributes.maximumTightCorner;
			abilityType = attributes.abilityType;
			frontSensorPosition = attributes.frontSensorPosition;
			frontSideSensorPosition = attributes.frontSideSensorPosition;
			sensorLength = attributes.sensorLength;
			minAbilityRange = attributes.minAbilityRange;
			maxAbilityRange = attributes.maxAbilityRange;
		}
	}
    /// <summary>
    /// Requires a WayPointManager, a Rigidbody and a VehicleAIAttributes on this object, plus an
    /// ArmorManager and AbilityManager among its children.
    /// </summary>
    private void Start()
    {
		// Get the array of nodes put in the racer
		path.GetComponentsInChildren<Transform>();
		// List is a reference type, so this shares the WayPointManager's node list rather than
		// copying it.
		nodes = GetComponent<WayPointManager>().nodes;
		if(splineWayPoint){
			headingSetter = splineWayPoint.transform;
		}
		rb = GetComponent<Rigidbody>();
		im = GetComponent<InputManager>();
		armor = GetComponentInChildren<ArmorManager>();
		abilityAI = GetComponentInChildren<AbilityManager>();
		abilityBehavior = GetComponent<AIAbilityBehavior>();
		// Ability settings are passed on after Awake has merged any attribute overrides.
		abilityBehavior.manager = abilityAI;
		abilityBehavior.type = abilityType;
		abilityBehavior.maxRange = maxAbilityRange;
		abilityBehavior.minRange = minAbilityRange;
		globalVehicle = GlobalVehicle.Instance;

		if(globalVehicle){
			difficulty = globalVehicle.currentDifficulty;
		}
		// Two helper objects that Drive moves onto the spline each step as look-ahead points.
		futureHeading = new GameObject("AI Future Header");
		futureHeading.transform.position = this.transform.position;
		futureHeading.transform.rotation = this.transform.rotation;

		secondaryFutureHeading = new GameObject("Secondary Future Header");
		secondaryFutureHeading.transform.position = this.transform.position;
		secondaryFutureHeading.transform.rotation = this.transform.rotation;
		prevTime = Time.time;
		prevVelocity = this.rb.velocity.magnitude;

		// Only the Custom ability type also hands over the attribute component's custom behavior.
		if(GetComponent<VehicleAIAttributes>().abilityType == AbilityType.Custom){
			abilityBehavior.customBehavior = GetComponent<VehicleAIAttributes>().customBehavior;
		}
    }
     
    /// <summary>
    /// Sensors must run before ApplySteer, which skips its work while avoiding is set. currentNode
    /// is refreshed after Drive, so ApplySteer and Drive work with the index from the previous
    /// step.
    /// </summary>
    void FixedUpdate () {
    	//MovementComponent
    	Sensors();
		ApplySteer();
		Drive();
		currentNode = GetComponent<WayPointManager>().currentNode;
		currentTarget = nodes[currentNode].node;
		// The lock allows at most one recovery check in flight; each check takes 0.25 s.
		if(!WayPointRecoveryLock){
			StartCoroutine(WayPointRecoveryCheck());
		}
    }

    IEnumerator WayPointRecoveryCheck(){
    	WayPointRecoveryLock = true;
    	float closestProgressPoint = 0f;
    	yield return new WaitForSeconds(0.25f);
    	// closestProgressPoint receives the car's nearest spline parameter. Once that passes the
    	// current node's progressPoint, the node advances. On the last node it wraps to 0. Node 0
    	// is not advanced by this check.
    	GetComponent<WayPointManager>().path.GetComponent<Path>().spline.FindNearestPointTo(this.transform.position, out closestProgressPoint, 100f);
    	// For example, with current node 4 at progress 0.40, a nearest-point result of 0.43 moves
    	// the manager to node 5.
    	if(closestProgressPoint > nodes[currentNode].progressPoint && currentNode > 0 && currentNode < nodes.Count - 1){
    		GetComponent<WayPointManager>().currentNode += 1;
    	} else if(closestProgressPoint > nodes[currentNode].progressPoint && currentNode == nodes.Count - 1){
    		GetComponent<WayPointManager>().currentNode = 0;
    	}
    	WayPointRecoveryLock = false;
    }

    /// <summary>
    /// Casts from the right and then the left front corner. Each corner tries a straight ray and,
    /// only if that misses, a ray angled outward by frontSensorAngle. An obstacle on the right adds
    /// -1 (or -0.5 for the angled ray), and one on the left adds +1 (or +0.5). Waypoint and Zone
    /// hits are ignored, and Terrain hits only count toward reversing.
    /// </summary>
    private void Sensors(){
		//This sends a raycast from the front of the car.  Facing straight ahead it checks if there is an obstacle.  If so the car adjusts it's steering
		//based on that.
		RaycastHit hit;
		Vector3 startOfRay = transform.position;

		startOfRay += transform.forward * frontSensorPosition.z;
		startOfRay += transform.up * frontSensorPosition.y;

		float avoidSteer = 0;
		avoiding = false;
		float terrainHits = 0;
		startOfRay += (transform.right * frontSideSensorPosition);
		// Right-corner straight ray; an obstacle here pushes the steer toward -1.
		if(Physics.Raycast(startOfRay, transform.forward, out hit, sensorLength)){
			if(!hit.collider.CompareTag("Terrain") && !hit.collider.CompareTag("Waypoint") && !hit.collider.CompareTag("Zone")){
				Debug.DrawLine(startOfRay, hit.point, Color.blue);
				avoiding = true;
				avoidSteer--;
			} else if(hit.collider.CompareTag("Terrain") || hit.collider.CompareTag("TrackBarrier")){
				reversing = true;
				terrainHits++;
			}
		}else if (Physics.Raycast(startOfRay, Quaternion.AngleAxis(frontSensorAngle, transform.up) * transform.forward, out hit, sensorLength)){
			if(!hit.collider.CompareTag("Terrain") && !hit.collider.CompareTag("Waypoint") && !hit.collider.CompareTag("Zone")){
				Debug.DrawLine(startOfRay, hit.point, Color.blue);
				avoiding = true;
				avoidSteer -= 0.5f;
			}else if(hit.collider.CompareTag("Terrain") || hit.collider.CompareTag("TrackBarrier")){
				reversing = true;
				terrainHits++;
			}
		}	

		// Moves the ray start by twice the side offset, from the right corner to the left corner.
		startOfRay -= transform.right * frontSideSensorPosition * 2f;
		if(Physics.Raycast(startOfRay, transform.forward, out hit, sensorLength)){
			if(!hit.collider.CompareTag("Terrain") && !hit.collider.CompareTag("Waypoint") && !hit.collider.CompareTag("Zone")){
				Debug.DrawLine(startOfRay, hit.point, Color.blue);
				avoiding = true;
				avoidSteer++;
			} else if(hit.collider.CompareTag("Terrain") || hit.collider.CompareTag("TrackBarrier")){
				reversing = true;
				terrainHits++;
			}
		} else if(Physics.Raycast(startOfRay, Quaternion.AngleAxis(-frontSensorAngle, transform.up) * transform.forward, out hit, sensorLength)){
			if(!hit.collider.CompareTag("Terrain") && !hit.collider.CompareTag("Waypoint") && !hit.collider.CompareTag("Zone")){
				Debug.DrawLine(startOfRay, hit.point, Color.blue);
				avoiding = true;
				avoidSteer += 0.5f;
			} else if(hit.collider.CompareTag("Terrain") || hit.collider.CompareTag("TrackBarrier")){
				reversing = true;
				terrainHits++;
			}
		}
		// When both sides cancel, for example -1 + 1 = 0, or nothing was hit, the left straight
		// ray is cast again. The sign of the hit normal's world x then picks a full -1 or +1.
		if(avoidSteer == 0 && Physics.Raycast(startOfRay, transform.forward, out hit, sensorLength)){
			if(!hit.collider.CompareTag("Terrain") && !hit.collider.CompareTag("Waypoint") && !hit.collider.CompareTag("Zone")){
				Debug.DrawLine(startOfRay, hit.point, Color.blue);
				avoiding = true;
				if(hit.normal.x < 0){
					avoidSteer = -1f;
				} else {
					avoidSteer = 1f;
				}
			} else if(hit.collider.CompareTag("Terrain") || hit.collider.CompareTag("TrackBarrier")){
				reversing = true;
				terrainHits++;
			}
		}

		// Reversing survives only while some ray touched terrain this step.
		if(terrainHits == 0){
			reversing = false;
		}
		// The sensor result replaces the steer input directly; the spline heading is ignored for
		// this step.
		if(avoiding){
			targetSteerAngle = avoidSteer;
			im.steer = avoidSteer;
		}
		
	}

	/// <summary>
	/// Cuts throttle for a fixed time with no lock, then restores full throttle.
	/// </summary>
	IEnumerator WayPointCoast(float seconds){
		im.throttle = 0f;
		yield return new WaitForSeconds(seconds);
		im.throttle = 1f;
	}

	/// <summary>
	/// Returns early after starting a coast or boost coroutine, or after handing control to the
	/// ability behavior, so later branches don't overwrite those inputs in the same step.
	/// </summary>
	private void Drive(){
		//General Variables
		float distanceToTarget = Vector3.Distance(this.transform.position, nodes[currentNode].node.position);
		float currVelocity = rb.velocity.magnitude;
		float currProgression = distanceToTarget/currVelocity;

		//Position based rather than rotation
		Vector3 localTarget = transform.InverseTransformPoint(nodes[currentNode].node.position);
		Vector3 rotatedTarget = Vector3.RotateTowards(transform.localPosition, localTarget, currVelocity * Time.deltaTime, 50f);
		float angleToTargetRotation = rotatedTarget.x/rotatedTarget.magnitude;
		// Ratio of the current node's sideways offset to its distance: 0 is dead ahead, 1 is fully
		// to the side. A node 10 m ahead and 10 m right gives about 0.71.
		float angleToTarget = Mathf.Abs(localTarget.x/localTarget.magnitude);
		


		// nextNodeTwo is the node right after the current one, nextNode the one after that, and
		// nextNodeThree the one after that. An index that lands on the last node maps to 0, and
		// each step past it maps to 1 and then 2. With 10 nodes and current 7, this yields nodes
		// 8, 0 and 1. At least three nodes are needed.
		WayPointNode nextNode;
		WayPointNode currentNodeWayPoint;
		WayPointNode nextNodeTwo;
		WayPointNode nextNodeThree;
		//Cornering Type
		if(currentNode == nodes.Count - 1){
			Vector3 nextNodeInLocal = transform.InverseTransformPoint(nodes[0].node.localPosition -  nodes[currentNode].node.localPosition);
			currentNodeWayPoint = nodes[currentNode];
			nextNodeTwo = nodes[0];
			nextNode = nodes[1];
			nextNodeThree = nodes[2];
		}else {
			Vector3 nextNodeInLocal = transform.InverseTransformPoint(nodes[currentNode+1].node.localPosition -  nodes[currentNode].node.localPosition);
			currentNodeWayPoint = nodes[currentNode];
			if(currentNode+1 == nodes.Count-1){
				nextNodeTwo = nodes[0];
			}else{
				nextNodeTwo = nodes[currentNode+1];
			}
			if(currentNode+2 == nodes.Count-1){
				nextNode = nodes[0];
			}
			else if(currentNode+2 == nodes.Count){
				nextNode = nodes[1];
			}
			else{
				nextNode = nodes[currentNode+2];
			}

			if(currentNode+3 == nodes.Count-1){
				nextNodeThree = nodes[0];
			}
			else if(currentNode+3 == nodes.Count){
				nextNodeThree = nodes[1];
			}
			else if(currentNode+3 == nodes.Count+1){
				nextNodeThree = nodes[2];
			}
			else{
				nextNodeThree = nodes[currentNode+3];
			}
			
		}
		
		float localFutureHeader = 0f;

		// The look-ahead parameter is the midpoint of the current and next progress points, with 1
		// as the end when the next node wraps. For example, 0.9 gives (0.9 + 1) / 2 = 0.95.
		if(currentNode+1 == nodes.Count-1){
			localFutureHeader = (currentNodeWayPoint.progressPoint+1)/2;
		}else{
			localFutureHeader = (currentNodeWayPoint.progressPoint + nextNodeTwo.progressPoint)/ 2;
		}
		futureHeading.transform.position = splineWayPoint.spline.GetPoint(localFutureHeader);
		futureHeading.transform.rotation = this.transform.rotation;
		Debug.DrawRay(futureHeading.transform.position, futureHeading.transform.forward * 50, Color.blue);
		Debug.DrawRay(this.transform.position, this.transform.forward * 50, Color.red);
		Vector3 startPrediction = futureHeading.transform.position + futureHeading.transform.forward;
		// The error is measured one unit ahead of the look-ahead point, against the segment from
		// the current node to the next.
		error = AIVehicleMath.GetCrossTrackError(startPrediction, currentNodeWayPoint.node.position, nextNodeTwo.node.position);
		// This uses the same wrap rule for the second look-ahead. Node 0 at the segment's end is
		// replaced by 1, so the midpoint stays ahead of the car; at its start it stays 0.
		if(nextNodeThree == nodes[0]){
			localFutureHeader = (nextNode.progressPoint + 1)/2;
		} else {
			localFutureHeader = (nextNode.progressPoint + nextNodeThree.progressPoint)/ 2;
		}
		secondaryFutureHeading.transform.position = splineWayPoint.spline.GetPoint(localFutureHeader);
		secondaryFutureHeading.transform.rotation = this.transform.rotation;
		Debug.DrawRay(secondaryFutureHeading.transform.position, secondaryFutureHeading.transform.forward * 50, Color.blue);
		startPrediction = secondaryFutureHeading.transform.position + secondaryFutureHeading.transform.forward;
		Vector3 localSecondTarget = transform.InverseTransformPoint(secondaryFutureHeading.transform.position);
		// Sideways ratio toward the second look-ahead, used by Drive's off-heading test.
		float XLocalTarget = Mathf.Abs(localSecondTarget.x/localSecondTarget.magnitude);
		secondaryError = AIVehicleMath.GetCrossTrackError(startPrediction, nextNode.node.position, nextNodeThree.node.position);

		float closestProgressPoint = 0f;
		// Projects the car onto the path spline; the distance to that point is the car's offset
		// from the centerline.
		path.GetComponent<Path>().spline.FindNearestPointTo(this.transform.position, out closestProgressPoint, 100f);

		Vector3 progressPoint = path.GetComponent<Path>().spline.GetPoint(closestProgressPoint);

		float distanceToCenterOfPath = Vector3.Distance(this.transform.position, progressPoint);

		float overallThresholdOfNode = Vector3.Distance(currentNodeWayPoint.node.position, nextNodeTwo.node.position);

		float actualNodeDistance = 0f;

		// Both vectors point at the corner node, so the angle between them is 180 on a straight
		// run and shrinks as the turn tightens. A right-angle turn gives 90.
		Vector3 originVector = nextNodeTwo.node.position - currentNodeWayPoint.node.position;
		Vector3 destVector = nextNodeTwo.node.position - nextNode.node.position;

		float angleOfCorner = Vector3.Angle(originVector.normalized, destVector.normalized);

		// Fractional part of overall progress, so 2.37 becomes 0.37, which is comparable to a
		// node's progressPoint.
		double manageRoundedProgress = GetComponent<WayPointManager>().overallProgress - System.Math.Truncate(GetComponent<WayPointManager>().overallProgress);

		// The corner nodes are captured only on entry, so later look-ahead shifts do not change
		// the corner being driven until progress passes the end node.
		if(!inTightCorner && angleOfCorner < maximumTightCorner){
			inTightCorner = true;
			endCornerPoint = nextNodeThree.progressPoint;
			alternateErrorPoint = nextNodeThree;
			mainCornerPoint = nextNodeTwo;
			begCornerPoint = nodes[currentNode];
		} else if(inTightCorner && manageRoundedProgress > endCornerPoint){
			inTightCorner = false;
			endCornerPoint = 0f;
			tightIdealSpeed = 0f;
		}

		float distanceToWayPoint = Vector3.Distance(this.transform.position, splineWayPoint.transform.position);
		
		//Cornering Functions - This is the equation and function that iterates down if we are driving around a corner 
		//and the tires are spinning near or outside the adherance threshold
        float cautionAngle = angleOfCorner;
        //Confusing math that converts velocity to an angle and then determines a ratio based on that angle.
		float cautionSpeed = GetComponent<Rigidbody>().angularVelocity.magnitude * m_CautiousAngularVelocityFactor;
        // With defaults, corner angles of 50 or below give 0, 70 or above give 1, and 60 gives
        // 0.5.
        float cautiousnessRequired = Mathf.InverseLerp(m_CautiousMaxAngle,
                                                       70f,
                                                       cautionAngle);
        // Angular speed of 1 rad/s scaled by 30 gives 30, and 30 of the default 80 gives 0.375.
        float spinningRequired = Mathf.InverseLerp(0,
                                                    spinningAngleThreshold,
                                                    cautionSpeed);
        float maxCautiousnessRequired = 0;
        maxCautiousnessRequired = (cautiousnessRequired > spinningRequired) ? cautiousnessRequired : spinningRequired;
    	// Blends from topSpeed down to topSpeed × m_CautiousSpeedFactor by the larger caution
    	// value. With topSpeed 100 and caution 0.5, this gives 52.5.
    	float cautiousAngularVelocity = Mathf.Lerp(GetComponent<CarController>().topSpeed,
                                                      GetComponent<CarController>().topSpeed*m_CautiousSpeedFactor,
                                                      maxCautiousnessRequired);

		// The caution speed is captured only on the first step of a corner.
		if(inTightCorner && tightIdealSpeed == 0){
			tightIdealSpeed = cautiousAngularVelocity;
		}
		

		//Old handling code
		 float maxTurn = currVelocity/GetComponent<CarController>().maxTurn;
		// Runs when reverseLock and reversing disagree while no coast is active. Any Reverse
		// coroutine is stopped first.
		if((!coastLock && reverseLock && !reversing) || (!coastLock && !reverseLock && reversing)){ //Order matters for IF CHAINS
		//This part should handle the following issue: If the racer stops in the middle of coasting and reversing, then it will currently try to pick
		//up its driving, and run into the same issue over and over until it collides fully with a wall. This would hopefully fix it.
			if(reverseRoutine != null){ StopCoroutine(reverseRoutine); }
			Debug.Log("Correcting lock");
			if(rb.velocity.magnitude < 3f && !respawned){
				//for some reason we want to be extra safe here
				//lets set a quick flag on true
				reversing = true;
				Debug.Log("Correcting stuckness");
				// Inside FixedUpdate, Time.deltaTime returns the fixed step, so this counts
				// physics time toward the 1 second limit.
				if(stuckDifferenceTimer < 1f){
					stuckDifferenceTimer += Time.deltaTime;
					Debug.Log("Stuck timer is " + stuckDifferenceTimer);
				} else {
					stuckDifferenceTimer = 0f;
					StartCoroutine(GetComponent<WayPointManager>().RecoverRacer(true));
				}
			} else {
				respawned = false;
				reverseLock = false;
			} 
		}

		float distanceSpline = Vector3.Distance(localTarget, secondaryFutureHeading.transform.position);
		float accelValue = (controlContext.bAcceleration/2);
		float turnValue = controlContext.maxTurn;
		// Standard-difficulty boosting needs armor above 30% of its maximum.
		float armorMaxPointValue = armor.GetMaxPoints()* .30f;
		//This section wants to steer towards energy points that are close.
		//Logic is pretty simple and makes it weird to drive towards items that you wouldn't normally seek at the threshold.

		foreach(GameObject energyPickups in GameObject.FindGameObjectsWithTag("Energy")){
			energyDistance = Vector3.Distance(this.transform.position, energyPickups.transform.position);
			Vector3 targetDir = energyPickups.transform.position - this.transform.position;
			float targetDot = Vector3.Dot(targetDir, this.transform.forward);
			if(energyDistance < 50f){
				energyNear = true;
				energyPoint = energyPickups;
				break;
			}
			energyNear = false;
		}
		
		// Threats are searched only on Standard and Aggressive difficulty. Racers other than this
		// one are checked in scene order, and those with zero armor are skipped.
		WayPointManager[] currentWayPoints = FindObjectsOfType<WayPointManager>();
		bool rangedThreatCheck = false;
		float rangedThreatOffset = 0f;
		float threatSplineProgress = 0f;
		Vector3 progressPointOnThreatSpline = Vector3.zero;
		float threatDistanceFromPath = 0f;
		float myDistanceFromPath = 0f;
		float distanceBetweenMeAndThreat = 0f;
		float threatProgress = 0f;
		float mySplineProgress = 0f;
		Vector3 progressPointOnMySpline = Vector3.zero;
		WayPointManager threat = null;
		if(difficulty == DifficultyMode.Standard || difficulty == DifficultyMode.Aggressive){
			//Find nearby threats
			foreach(WayPointManager racer in currentWayPoints){
				rangedThreatCheck = false;
				if(racer != GetComponent<WayPointManager>()){
					// Opponent's lead in overall progress, scaled by 100; an opponent at 1.25
					// against this car at 1.20 gives 5.
					rangedThreatOffset = ((racer.overallProgress - GetComponent<WayPointManager>().overallProgress) * 100);
					//Regardless of range I need to know where my opponent is on my path to see where I am at on theirs.
					threatSplineProgress = 0f;
					progressPointOnThreatSpline = racer.path.GetComponent<Path>().spline.FindNearestPointTo(racer.transform.position, out threatSplineProgress, 100f);
					threatDistanceFromPath = Vector3.Distance(racer.transform.position, progressPointOnThreatSpline);
					myDistanceFromPath = 0f;
					distanceBetweenMeAndThreat = Vector3.Distance(racer.transform.position, this.transform.position);
					threatProgress = racer.overallProgress * 100;
					mySplineProgress = 0f;
					progressPointOnMySpline = GetComponent<WayPointManager>().path.GetComponent<Path>().spline.FindNearestPointTo(this.transform.position, out mySplineProgress, 100f);
					myDistanceFromPath = Vector3.Distance(this.transform.position, progressPointOnMySpline);
					Debug.Log(this.transform.name + " range check vs " + racer.transform.name + " " + rangedThreatOffset);
					if(racer.GetComponentInChildren<ArmorManager>().GetCurrentPoints() <= 0){
						continue;
					}
					// Aggressive picks the first racer that is within maxTargetingRange while both
					// cars are inside their path thresholds. Standard picks one 0 to 10 units
					// ahead whose own scaled progress exceeds 5, and only while no boost is
					// running.
					if(difficulty == DifficultyMode.Aggressive && threatDistanceFromPath < racer.pathThreshold && myDistanceFromPath < GetComponent<WayPointManager>().pathThreshold && distanceBetweenMeAndThreat < maxTargetingRange){
						threat = racer;
						rangedThreatCheck = true;
						break;
					}else if(difficulty == DifficultyMode.Standard && rangedThreatOffset >= 0 && rangedThreatOffset <= 10 && Math.Abs(threatProgress) > 5 && path && !boostingLock){
						threat = racer;
						rangedThreatCheck = true;
						break;
					}
				}
				// A racer that fails the tests clears the threat and the ability target. A match
				// breaks out of the loop, so the threat is kept.
				if(!rangedThreatCheck){
					threat = null;
					abilityBehavior.target = null;
				}
			}
		}
		
		// Energy seeking applies below 80% armor. Beyond 30 m the car coasts down to 20; within 5
		// m it coasts to a stop. ApplySteer does the steering toward the pickup.
		if(energyNear && armor.GetCurrentPoints() < armor.GetMaxPoints()*.8f){
			if(!coastLock && currVelocity > 20f && energyDistance > 30f){
				StartCoroutine(CoastToIdealSpeed(currVelocity, 20f));
				return;
			} else if(!coastLock && energyDistance < 5f && currVelocity > 0f){
				StartCoroutine(CoastToIdealSpeed(currVelocity, 0f));
				return;
			}
			//A hard limit that seems to work for now. This will eventually
			//be the ideal speed, further out or higher.
		}else{
			// Off heading means the node bearing ratio is above 0.5, or the second look-ahead is
			// off by more than 0.2 while close and the car is over 2 m from the centerline.
			if((Mathf.Abs(angleToTarget) > .5f || ((Mathf.Abs(XLocalTarget) > 0.2f && distanceSpline < 10 && distanceToCenterOfPath > 2f)))){
				if(currVelocity > speedCautionFactor && !coastLock && !inTightCorner){
					im.boost = false;
					if(im.drift){
						im.drift = false;
					}
					StartCoroutine(CoastPump());
					return;
				}
			}
			// Standard boosts toward the threat only outside corners, above 30% armor and within 3
			// m of the centerline.
			if(!inTightCorner && armor.GetCurrentPoints() > armorMaxPointValue && distanceToCenterOfPath < 3 && difficulty == DifficultyMode.Standard && threat != null){
				StartCoroutine(BoostingOpponent(threat));
				return;
			} else if(!inTightCorner && difficulty == DifficultyMode.Aggressive && currVelocity > 10 && threat != null){
				// Aggressive hands throttle, boost and brake to the ability behavior; ApplySteer
				// also uses its steer while a target is set.
				abilityBehavior.target = threat.transform;
				im.throttle = abilityBehavior.throttle;
				im.boost = abilityBehavior.boost;
				im.brake = abilityBehavior.brake;
				return;
			}else if(inTightCorner){
				// Inside a tight corner, one of three actions applies: brake and coast, drift, or
				// full throttle.
				Vector3 cornerTarget = transform.InverseTransformPoint(mainCornerPoint.node.position);
				float distanceToNode = Vector3.Distance(this.transform.position, mainCornerPoint.node.position);
				float distanceToBegNode = Vector3.Distance(this.transform.position, begCornerPoint.node.position);
				// This brake branch applies only when difficulty holds the enum's default value,
				// and only when the car is near the node, off line by more than 1 and faster than
				// maxTurn + 20.
				if(distanceToTarget < coastDistanceThreshold && Math.Abs(error) > 1f && currVelocity > GetComponent<CarController>().maxTurn + 20f && difficulty == default(DifficultyMode)){
					//We want to re-evaluate the coast continuously.
					if(!coastLock){
						StartCoroutine(CoastPump());
					}
					im.brake = true;
				} else if(distanceToNode < driftDistanceThreshold && currVelocity > 50f && (difficulty == DifficultyMode.Standard || difficulty == DifficultyMode.Aggressive)){
					//place this here for impacting turn behavior before the actual turn.
					im.drift = true;
					// Drift aims at the corner's exit node; a coast pump is also started within 50
					// m of the main node above speed 20.
					driftEndPoint = alternateErrorPoint.node.gameObject;
					if(!coastLock && distanceToNode < 50f && currVelocity > 20){ 
						StartCoroutine(CoastPump());
					}
				}else{
					im.throttle = 1f;
					im.drift = false;
					im.brake = false;
				}
			} else if (!coastLock && !reverseLock){
				if(im.brake){im.brake = false;}
				im.throttle = 1f;
				im.drift = false;
			} else if (reverseLock && reversing){
				im.throttle = -1f;
				im.drift = false;
			} else {
				// With a lock still held, throttle returns only when the car is slow or near the
				// centerline, and never in a corner.
				if((currVelocity < speedCautionFactor || distanceToCenterOfPath < 1.5f)&& !inTightCorner){
					if(distanceToCenterOfPath > 1.5f){
						im.boost = false;
					}
					if(im.brake){im.brake = false;}
					im.throttle = 1f;
					im.drift = false;
				}
			}
		}
	}

    /// <summary>
    /// Holds drift until the cross-track error drops below 5 or the car strays more than 5 m from
    /// the path spline.
    /// </summary>
    IEnumerator DriftTurn(){
    	this.driftLock = true;
		GetComponent<InputManager>().drift = true;
		float progressPoint = 0f;
		yield return new WaitUntil(() => error < 5 || Vector3.Distance(this.transform.position, path.GetComponent<Path>().spline.FindNearestPointTo(this.transform.position, out progressPoint, 100f)) > 5);
		GetComponent<InputManager>().drift = false;
		driftLock = false;
    }

    /// <summary>
    /// Waits on error and speed only; the seconds argument is not read.
    /// </summary>
    IEnumerator Coast(float seconds){
    	this.coastLock = true;
		im.throttle = 0f;
		yield return new WaitUntil(() => error < 3 || rb.velocity.magnitude < coastThreshold);
		im.throttle = 1f;
		coastLock = false;
    }

    /// <summary>
    /// The angle is sampled once here and re-measured after each 0.5 s throttle cut. The loop ends
    /// when speed reaches coastThreshold or the node comes within a 0.5 bearing ratio, and it
    /// leaves the throttle at 1.
    /// </summary>
    IEnumerator CoastPump(){
    	this.coastLock = true;
		// semicircle mechanic, it turns based on the angle - adds a coast, then lets it turn.
			Vector3 localTarget = transform.InverseTransformPoint(nodes[currentNode].node.position);
			float angleToTarget = Mathf.Abs(localTarget.x/localTarget.magnitude);
			while(this.rb.velocity.magnitude > coastThreshold && angleToTarget > .5f){
				im.throttle = 0f;
				yield return new WaitForSeconds(0.5f);
				im.throttle = 1f;
				localTarget = transform.InverseTransformPoint(nodes[currentNode].node.position);
				angleToTarget = Mathf.Abs(localTarget.x/localTarget.magnitude);
			}
			coastLock = false;
    }

    /// <summary>
    /// Cuts throttle until speed falls to idealSpeed; the currentSpeed argument is not read.
    /// </summary>
    IEnumerator CoastToIdealSpeed(float currentSpeed, float idealSpeed){
    	this.coastLock = true;

		im.throttle = 0f;
		yield return new WaitUntil(() => rb.velocity.magnitude <= idealSpeed);
		im.throttle = 1f;
		coastLock = false;
    }


	/// <summary>
	/// Order of priority: sensor avoidance, then the Aggressive ability target, then an energy
	/// pickup, then drift-corner nodes, and last the spline walker.
	/// </summary>
	private void ApplySteer(){
		if(avoiding){return;}
		Vector3 distanceTraveled = Vector3.zero;
		
		if(headingSetter){
			distanceTraveled = transform.InverseTransformPoint(headingSetter.position);
		}

		// Sideways ratio to the spline walker in the range -1 to 1. A walker 5 m right and 20 m
		// ahead gives about 0.24.
		float targetAngle = distanceTraveled.x/distanceTraveled.magnitude;
		float currVelocity = rb.velocity.magnitude;

		Vector3 rotatedDistanceTraveled = Vector3.RotateTowards(transform.localPosition, distanceTraveled, currVelocity, 50);
		float rotatedTargetAngle = rotatedDistanceTraveled.x/rotatedDistanceTraveled.magnitude;


		float progressPoint = GetComponent<WayPointManager>().overallProgress;
		Vector3 nextProgressPoint = path.GetComponent<Path>().spline.GetPoint(progressPoint);
		float distanceBetweenPoints = Vector3.Distance(this.transform.position, nextProgressPoint);

		// turn ability towards enemy when detected.
		if(difficulty == DifficultyMode.Aggressive && abilityBehavior.target && abilityBehavior.steer != 0){
			// Steering is snapped to full lock toward the ability target's side.
			Debug.Log("Steering towards target");
			im.steer = Mathf.Sign(abilityBehavior.steer);
			return;
		}
		
		// Mathf.Sign returns +1 for zero or positive values, so the car turns fully toward the
		// pickup's side.
		if(energyNear && armor.GetCurrentPoints() < armor.GetMaxPoints()*.8f){
			Vector3 positionalTarget = transform.InverseTransformPoint(energyPoint.transform.position);
			float modellingTarget = positionalTarget.x/positionalTarget.magnitude;
			im.steer = Mathf.Sign(modellingTarget);
		} else if(inTightCorner && im.drift == true){
			// Three drift targets are compared: the exit node, the corner node and the corner's
			// start node.
			Vector3 positionalTarget = transform.InverseTransformPoint(driftEndPoint.transform.position);
			float modellingTarget = positionalTarget.x/positionalTarget.magnitude;
 
			Vector3 positionalTargetForMain = transform.InverseTransformPoint(mainCornerPoint.node.position);
			float modellingTargetForMain = positionalTargetForMain.x/positionalTargetForMain.magnitude;

			Vector3 positionalTargetForBeg = transform.InverseTransformPoint(begCornerPoint.node.position);
			float modellingTargetForBeg = positionalTargetForBeg.x/positionalTargetForBeg.magnitude;

			// Above speed 50, with the start node within a 0.5 ratio, the car steers by the corner
			// node or the exit node; otherwise it steers toward the start node.
			if(rb.velocity.magnitude > 50 && Math.Abs(modellingTargetForBeg) < 0.5f){
				if(Mathf.Abs(modellingTargetForMain) > 2){
					im.steer = Mathf.Sign(modellingTargetForMain);
				} else {
					im.steer = Mathf.Sign(modellingTarget);
				}
			} else {
				im.steer = Mathf.Sign(modellingTargetForBeg);
			}


		} else {
				// Proportional steer, unlike the full-lock branches above.
				im.steer = targetAngle;
			 }
	}


	/// <summary>
	/// Forwards the stored avoidance angle to the car controller.
	/// </summary>
	private void LerpToSteerAngle() 
{
    // Rotate wheels to align with the target heading.
    controlContext.LerpToSteerAngle(targetSteerAngle);
}


	/// <summary>
	/// Reads the node after the current one, so it needs currentNode to be below the last index.
	/// </summary>
	private Vector3 TargetVelocity(){
		float distanceToTarget = Vector3.Distance(this.transform.position, nodes[currentNode].node.position);
		float currVelocity = rb.velocity.magnitude;
		float currProgression = distanceToTarget/currVelocity;

		Vector3 localTarget = transform.InverseTransformPoint(nodes[currentNode].node.position);
		Vector3 nodeInLocal = nodes[currentNode].node.InverseTransformPoint(nodes[currentNode+1].node.position);

		float angleToTarget = localTarget.x/localTarget.magnitude;
		float vectorTest = nodeInLocal.x/nodeInLocal.magnitude;

		// AngleAxis takes degrees, and vectorTest is a ratio between -1 and 1, so the rotation is
		// at most one degree.
		return Quaternion.AngleAxis(vectorTest, Vector3.up) * localTarget;
	}

	/// <summary>
	/// Uses v² + 2ad with the acceleration from the previous stored speed. For v = 20, a previous
	/// speed of 19.9 and a 0.02 s step, a = 5; at 30 m this gives sqrt(400 + 300) ≈ 26.5. When v² +
	/// 2ad is negative, Mathf.Sqrt returns NaN.
	/// </summary>
	private float IdealSpeed(float currVelocity){
		float deltaVelocity = (currVelocity - prevVelocity) / Time.fixedDeltaTime;
		float distanceToTarget = Vector3.Distance(this.transform.position, nodes[currentNode].node.position);

		float idealSpeed = Mathf.Sqrt((Mathf.Pow((currVelocity), 2)) + (2 * deltaVelocity * distanceToTarget));

		return idealSpeed;

	}

	/// <summary>
	/// Returns the index cached during the last FixedUpdate.
	/// </summary>
	public int GetCurrentNodeTarget(){
		return currentNode;
	}

	void OnCollisionStay(Collision collision){
		//This has a stuckness issue.
		if(collision.transform.tag == "TrackBarrier" || collision.transform.name.Contains("Terrain")){
			// Starts Reverse only when nearly stopped, with sensors still reporting terrain and no
			// Reverse already holding the lock.
			if(rb.velocity.magnitude < 1f && !reverseLock && reversing){
				reverseRoutine = Reverse(3f);
				StartCoroutine(reverseRoutine);
			}
		}
	}
	/// <summary>
	/// Unity runs a coroutine up to its first yield inside StartCoroutine, so reverseLock is set
	/// before the next collision callback can start another Reverse.
	/// </summary>
	public IEnumerator Reverse(float seconds){
		Debug.Log("I was called");
		reverseLock = true;
		// After a wait of the given seconds, the car must still be below speed 1 before any
		// reversing happens.
		if(rb.velocity.magnitude < 1f){
			yield return new WaitForSeconds(seconds);
		} else {
			reverseLock = false;
			yield break;
		}
		if(rb.velocity.magnitude < 1f){
			GetComponent<CarController>();
			Debug.Log("Time to reverse");
			im.brake = true;
			im.throttle = 0f;
			// First the car brakes to a stop, then reverses for the given seconds. When seconds is
			// 1 or less, it reverses until speed passes 5 instead.
			yield return new WaitUntil(() => rb.velocity.magnitude < 1f);
			Debug.Log("Reached stage 1");
			im.brake = false;
			im.throttle = -1f;
			if(seconds > 1){
				yield return new WaitForSeconds(seconds);
			} else {
				yield return new WaitUntil(() => rb.velocity.magnitude > 5f);
			}
			Debug.Log("Reached stage 2");
			//coastLock allows for brake on other functions so that we don't get stuck in a loop
			//after braking, then let's make sure we're far enough away to not have that issue.
			coastLock = true;
			reverseLock = false;
			im.brake = true;
			im.throttle = 0f;
			yield return new WaitUntil (() => rb.velocity.magnitude < 1f);
			Debug.Log("Reached stage 3");
			float closestProgressPoint = 0f;
			path.GetComponent<Path>().spline.FindNearestPointTo(this.transform.position, out closestProgressPoint, 100f);
			// Moves the spline walker to the car's current spline position, so steering resumes
			// from where the car ended up.
			splineWayPoint.progress = closestProgressPoint;
			coastLock = false;
			reversing = false;
			Debug.Log("No longer reversing");
		}
	}
    /// <summary>
    /// Boosts at full throttle until the opponent falls more than 3 scaled progress units behind,
    /// armor falls below 30%, or a tight corner begins.
    /// </summary>
    private IEnumerator BoostingOpponent(WayPointManager opponent){
    	WayPointManager wpm = GetComponent<WayPointManager>();
    	ArmorManager armor = GetComponentInChildren<ArmorManager>();
    	float limit = armor.GetMaxPoints() * .3f;
    	boostingLock = true;
		im.throttle = 1f;
		im.boost = true;
		yield return new WaitUntil(() => (opponent.overallProgress - wpm.overallProgress) * 100 < -3 || armor.GetCurrentPoints() < limit || inTightCorner);
		im.boost = false;
		boostingLock = false;
	}
}
