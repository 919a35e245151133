/*
 * Drives a grappling line drawn by a LineRenderer whose point 0 is the origin, point 1 the
 * midpoint and point 2 the tip, all in local space. While the inherited active flag is on, Update
 * grows the tip each frame until a raycast along the car's forward hits something. Grapple then
 * anchors the line with a joint and sets grappleActive. When active turns off, the tip shrinks
 * back to zero, the line is hidden and the anchors are destroyed. The Fraug Cruzer AI reads the
 * public grappleActive and grappledOpponent flags to decide how to drive.
 */
using UnityEngine;

public class GrapplerHook : AbilityGenerator {
    public GameObject grapplerEnd;
    /// <summary>
    /// Prefab instantiated as each anchor; it must carry a ConfigurableJoint, which Grapple
    /// connects to a car body.
    /// </summary>
    public GameObject grappleTarget;
    private GameObject grapplePoint;
    private GameObject oppGrapplePoint;
    /// <summary>
    /// Distance the tip moves per frame, so at 60 frames a second the default 0.1 extends about 6
    /// units a second.
    /// </summary>
    public float speed = 0.1f;
    public AudioSource grapplerHit;

    private LineRenderer grapplerLine;
    /// <summary>
    /// Set by Grapple once the hook catches; it stops further extension and makes Update keep the
    /// tip on grapplePoint.
    /// </summary>
    public bool grappleActive;
    /// <summary>
    /// True only when the hook caught a root with a non-kinematic Rigidbody.
    /// </summary>
    public bool grappledOpponent;

    // Use this for initialization
    void Start () {
        grapplerLine = GetComponent<LineRenderer>();
        grapplerLine.enabled = false; 
    }

    // Update is called once per frame
    void Update () {
        if (active) {
            if (!grapplerLine.enabled)
            {
                grapplerLine.enabled = true;
            }

            if(grapplerEnd)
            {
                grapplerEnd.SetActive(true);
            }

            if (!grappleActive)
            {
                ExtendGrappler();
            }
        }
        else if (!active && grapplerLine.GetPosition(2).z>0)
        {
            // Retraction is spread over frames; once the tip's z reaches zero or below, the next
            // branch hides the line and zeroes points 1 and 2.
            RetractGrappler();
        }
        else if (!active && grapplerLine.GetPosition(2).z <= 0)
        {
            grapplerLine.enabled = false;
            if (grapplerEnd)
            {
                grapplerEnd.SetActive(false);
            }
            grapplerLine.SetPosition(2, Vector3.zero);
            grapplerLine.SetPosition(1, Vector3.zero);
        }

        if (!active)
        {
            // Runs every frame while inactive. It clears both flags so the next activation extends
            // afresh, and destroys the anchors so their joints let go.
            grappleActive = false;
            grappledOpponent = false;
            Destroy(grapplePoint);
            if(oppGrapplePoint)
            {
                Destroy(oppGrapplePoint);
            }
            
        }

        if(grappleActive)
        {
            // Keeps the tip on the anchor as it moves, for example when the anchor is parented to
            // an opponent car.
            grapplerLine.SetPosition(2, transform.InverseTransformPoint(grapplePoint.transform.position));
        }
  



    }

    public void ExtendGrappler()
    {

        var currentPos = grapplerLine.GetPosition(2);

        // New length from the tip's current z; x and y are kept.
        float newZ = currentPos.z + speed;
        var newPos = new Vector3(currentPos.x, currentPos.y, newZ);
        var newMidPos = new Vector3(0, 0, newZ / 2f);
                
        Vector3 forward = grapplerLine.transform.TransformDirection(Vector3.forward);

        RaycastHit hit;
        // The ray length is the line's length before this frame's step, so a surface is found only
        // within what the line already covers. The ray runs from point 0 in world space along the
        // car's forward, on all layers, ignoring triggers.
        float checkDist = (grapplerLine.GetPosition(2) - grapplerLine.GetPosition(0)).magnitude;
        if (Physics.Raycast(grapplerLine.transform.TransformPoint(grapplerLine.GetPosition(0)), transform.root.transform.forward, out hit, checkDist, -1, QueryTriggerInteraction.Ignore))
        {

            Debug.Log("Can confirm hook hit");
            // On a hit, the tip snaps to the hit distance and the midpoint to half of it before
            // Grapple anchors there.
            newZ = hit.distance;
            grapplerLine.SetPosition(2, new Vector3(0, 0, newZ));
            grapplerLine.SetPosition(1, new Vector3(0, 0, newZ / 2f));
            Grapple(hit);
        }
        else
        {
            grapplerLine.SetPosition(2, newPos);
            grapplerLine.SetPosition(1, newMidPos);
        }

        if (grapplerEnd)
        {
            grapplerEnd.transform.localPosition = grapplerLine.GetPosition(2);
        }

       

    }

    public void RetractGrappler()
    {

        var currentPos = grapplerLine.GetPosition(2);

        // Shrinks z by speed each frame and walks x and y one unit toward zero, snapping to zero
        // once within one unit; for example, an x of 3.5 becomes 2.5, while 0.7 becomes 0.
        float newZ = currentPos.z - speed;
        float newX = 0;
        float newY = 0;
        if (Mathf.Abs(currentPos.x) > 1)
        {
            newX = currentPos.x + (Mathf.Sign(currentPos.x) * -1) * 1;
        }
        else
        {
            newX = 0;
        }
        if (Mathf.Abs(currentPos.y) > 1)
        {
            newY = currentPos.y + (Mathf.Sign(currentPos.y) * -1) * 1;
        }
        else
        {
            newY = 0;
        }
        var newPos = new Vector3(newX, newY, newZ);
        var newMidPos = new Vector3(0, 0, newZ / 2f);
        
        Vector3 forward = grapplerLine.transform.TransformDirection(Vector3.forward);

        RaycastHit hit;
        float checkDist = (grapplerLine.GetPosition(2) - grapplerLine.GetPosition(0)).magnitude;
        if (Physics.Raycast(grapplerLine.transform.TransformPoint(grapplerLine.GetPosition(0)), transform.root.transform.forward, out hit, checkDist, -1, QueryTriggerInteraction.Ignore))
        {

            // Ensures that ability does not retract into target
            if (active || hit.distance < checkDist)
            {
                // If something lies closer than the current length, the tip is placed at it
                // instead of shrinking, so the line does not pass through it.
                newZ = hit.distance;
                grapplerLine.SetPosition(1, new Vector3(0, 0, newZ / 2f));
                grapplerLine.SetPosition(2, new Vector3(0, 0, newZ));
            }
            else
            {
                grapplerLine.SetPosition(2, newPos);
                grapplerLine.SetPosition(1, newMidPos);
            }
        }
        else
        {
            grapplerLine.SetPosition(2, newPos);
            grapplerLine.SetPosition(1, newMidPos);
        }
       

        if (grapplerEnd)
        {
            // The end piece is hidden once the tip is within one unit of the origin.
            if(grapplerLine.GetPosition(2).z < 1f)
            {
                grapplerEnd.SetActive(false);
            }
            grapplerEnd.transform.localPosition = grapplerLine.GetPosition(2);
        }
    }

    public void Grapple(RaycastHit hit)
    {
        // If the hit point is not an opponent car
        if (!hit.collider.transform.root.GetComponent("Rigidbody") || hit.collider.transform.root.GetComponent<Rigidbody>().isKinematic)
        {
            // Static hit: the root has no Rigidbody or a kinematic one. The anchor stays in the
            // world and its joint ties this car to it.
            grappledOpponent = false;
            var tempRot = Quaternion.LookRotation(this.transform.position);
            if (!grappleActive)
            {
                // Anchors are created only on the first hit, before grappleActive is set.
                grapplePoint = Instantiate(grappleTarget, hit.point, tempRot);
            }

            if (grapplerEnd)
            {
                grapplerEnd.transform.position = grapplePoint.transform.position;
            }

            var grapplePointPos = this.transform.InverseTransformPoint(grapplePoint.transform.position);
            var currentDist = (grapplerLine.GetPosition(2) - grapplerLine.GetPosition(0)).magnitude;
            var currentMidPos = grapplerLine.GetPosition(1);
            grapplerLine.SetPosition(2, grapplePointPos);

            var grapplePointJoint = grapplePoint.GetComponent<ConfigurableJoint>();
            var playerRigidbody = this.transform.root.transform.GetComponent<Rigidbody>();
            grapplePointJoint.connectedBody = playerRigidbody;
            grapplerHit.Play();
            var grapplePointJointLimit = grapplePointJoint.linearLimit;
            var targetDist = (grapplePoint.transform.position - this.transform.root.transform.position).magnitude;

            // A car moving under 20 units a second gets an instant forward velocity change of 100
            // to start the pull.
            if (playerRigidbody.velocity.magnitude < 20f)
            {
                Debug.Log("Adding force now");
                playerRigidbody.AddForce(this.transform.root.forward * 100f, ForceMode.VelocityChange);
            }
        }
        // If the hit point is an opponent car
        else if (hit.collider.transform.root.GetComponent("Rigidbody"))
        {
            // Opponent hit: grapplePoint sits on the opponent and is jointed to this car.
            // oppGrapplePoint starts halfway between the two cars and is jointed to the opponent,
            // so each car is held by an anchor that moves with the other.
            grappledOpponent = true;

            var tempRot = Quaternion.LookRotation(this.transform.position);
            if (!grappleActive)
            {
                grapplePoint = Instantiate(grappleTarget, hit.point, tempRot);
                var midpoint = (hit.point+this.transform.root.position)/2;
                oppGrapplePoint = Instantiate(grappleTarget, midpoint, Quaternion.identity);
            }
            if (grapplerEnd)
            {
                grapplerEnd.transform.position = grapplePoint.transform.position;
            }
            //Make grapple point a child of hit collider
            grapplePoint.transform.SetParent(hit.collider.transform.root);
            // Parenting makes each anchor travel with the car it is on.
            oppGrapplePoint.transform.SetParent(this.transform.root);

            var grapplePointPos = this.transform.InverseTransformPoint(grapplePoint.transform.position);
            var currentDist = (grapplerLine.GetPosition(2) - grapplerLine.GetPosition(0)).magnitude;
            var currentMidPos = grapplerLine.GetPosition(1);
            grapplerLine.SetPosition(2, grapplePointPos);

            var grapplePointJoint = grapplePoint.GetComponent<ConfigurableJoint>();
            var oppGrapplePointJoint = oppGrapplePoint.GetComponent<ConfigurableJoint>();
            var playerRigidbody = this.transform.root.transform.GetComponent<Rigidbody>();
            var opponentRigidbody = hit.collider.transform.root.GetComponent<Rigidbody>();
            grapplePointJoint.connectedBody = playerRigidbody;
            oppGrapplePointJoint.connectedBody = opponentRigidbody;
            grapplerHit.Play();

            if (playerRigidbody.velocity.magnitude < 20f)
            {
                Debug.Log("Adding force now");
                playerRigidbody.AddForce(this.transform.root.forward * 100f, ForceMode.VelocityChange);
            }

            if(opponentRigidbody.velocity.magnitude > 0f)
            {    
                // Velocity change of half the offset to the midpoint anchor, so an opponent 10
                // units from it gains 5 units a second toward it; an opponent that is not moving
                // gets no kick.
                opponentRigidbody.AddForce((oppGrapplePoint.transform.position - opponentRigidbody.transform.position)*0.5f, ForceMode.VelocityChange);
            }
                        
        }
        // Set for both kinds of hit, which stops Update from extending again.
        grappleActive = true;
    }
}
