// Stand-in of the Unity engine (not the engine itself): plain physics. Bodies integrate forces
// into velocity and velocity into the pose, with no gravity and no contact solver; wheels push and
// steer their body while a short ray finds ground; queries and contacts test colliders' bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public Vector3 centerOfMass;
        public bool useGravity = true;
        public bool isKinematic;
        internal bool sleeping;
        internal Vector3 force, torque;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: force += f * mass; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                case ForceMode.VelocityChange: velocity += f; break;
            }
        }

        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(f), mode);

        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            sleeping = false;
            // Acceleration and VelocityChange both add t straight to angularVelocity, and Impulse
            // divides by mass. Unity instead scales torque by the inertia tensor and spreads
            // Acceleration over the step rather than applying it at once.
            if (mode == ForceMode.Force) torque += t; else angularVelocity += mode == ForceMode.Impulse ? t / mass : t;
        }

        public void Sleep()
        {
            sleeping = true;
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        public void WakeUp() => sleeping = false;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public abstract Bounds bounds { get; }

        // The world box around a local box: its centre, and each local half axis turned into the world.
        internal static Bounds Box(Transform t, Vector3 center, Vector3 size)
        {
            t.Pose(out Vector3 p, out Quaternion r, out Vector3 s);
            Vector3 half = Vector3.Scale(s, size) * 0.5f;
            Vector3 ax = r * new Vector3(half.x, 0f, 0f), ay = r * new Vector3(0f, half.y, 0f), az = r * new Vector3(0f, 0f, half.z);
            Vector3 extents = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(p + r * Vector3.Scale(s, center), extents * 2f);
        }

        internal static float MaxScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Box(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MaxScale(transform)));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        public override Bounds bounds
        {
            get
            {
                Vector3 axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
                float half = Math.Max(height * 0.5f - radius, 0f);
                float r = radius * MaxScale(transform);
                Bounds b = new Bounds(transform.TransformPoint(center + axis * half), Vector3.one * (2f * r));
                Bounds end = new Bounds(transform.TransformPoint(center - axis * half), Vector3.one * (2f * r));
                b.Encapsulate(end.min);
                b.Encapsulate(end.max);
                return b;
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        // Without a mesh the collider stands as a unit box.
        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null || sharedMesh.vertexCount == 0) return Box(transform, Vector3.zero, Vector3.one);
                Bounds local = sharedMesh.bounds;
                return Box(transform, local.center, local.size);
            }
        }
    }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    public struct WheelHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float forwardSlip;
        public float sidewaysSlip;
    }

    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius));

        internal Vector3 SteeredForward => Quaternion.AngleAxis(steerAngle, transform.up) * transform.forward;
        internal Vector3 SteeredRight => Quaternion.AngleAxis(steerAngle, transform.up) * transform.right;

        internal bool Ground(out RaycastHit hit) =>
            Physics.Cast(transform.TransformPoint(center), -transform.up, suspensionDistance + radius, out hit, attachedRigidbody, true);

        public bool isGrounded => Ground(out RaycastHit _);

        // Follows the body's speed along the wheel.
        public float rpm
        {
            get
            {
                Rigidbody rb = attachedRigidbody;
                return rb == null ? 0f : Vector3.Dot(rb.velocity, SteeredForward) / (2f * Mathf.PI * radius) * 60f;
            }
        }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            if (!Ground(out RaycastHit ray)) return false;
            Rigidbody rb = attachedRigidbody;
            Vector3 v = rb == null ? Vector3.zero : rb.velocity;
            hit.collider = ray.collider;
            hit.point = ray.point;
            hit.normal = ray.normal;
            // forwardSlip is left at zero, and sidewaysSlip is the body's sideways speed over its
            // total speed (at least 1), not the friction-curve slip Unity reports.
            hit.sidewaysSlip = Vector3.Dot(v, SteeredRight) / Math.Max(1f, v.magnitude);
            return true;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center);
            quat = Quaternion.AngleAxis(steerAngle, transform.up) * transform.rotation;
        }

        /// <summary>
        /// Does nothing in this stub, while Unity uses these values to set how many substeps its
        /// wheel simulation takes.
        /// </summary>
        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) { }
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class ConfigurableJoint : Joint
    {
        public SoftJointLimit linearLimit;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider.attachedRigidbody != null ? collider.attachedRigidbody.transform : collider.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public Transform transform;
        public GameObject gameObject;
        public ContactPoint[] contacts = new ContactPoint[0];
        public Vector3 impulse;
        public Vector3 relativeVelocity;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching = new HashSet<(Collider, Collider)>();

        static List<Collider> colliders;
        static int collidersVersion = -1;

        static List<Collider> Colliders(bool triggers)
        {
            if (collidersVersion != World.version)
            {
                colliders = World.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>())
                    .Where(c => !(c is WheelCollider)).ToList();
                collidersVersion = World.version;
            }
            List<Collider> found = new List<Collider>(colliders.Count);
            foreach (Collider c in colliders)
                if (c.enabled && (triggers || !c.isTrigger)) found.Add(c);
            return found;
        }

        static bool Triggers(QueryTriggerInteraction q) => q != QueryTriggerInteraction.Ignore;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Cast(origin, direction, maxDistance, out hitInfo, null, false);

        /// <summary>
        /// layerMask is ignored here, so colliders on every layer can be hit, unlike Unity, which
        /// skips colliders outside the mask.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(origin, direction, maxDistance, out hitInfo, null, !Triggers(queryTriggerInteraction));

        // Nearest collider whose bounds the ray enters; a ray starting inside bounds does not hit them.
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit, Rigidbody ignore, bool ignoreTriggers)
        {
            hit = new RaycastHit();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return false;
            float best = float.PositiveInfinity;
            foreach (Collider c in Colliders(!ignoreTriggers))
            {
                if (ignore != null && c.attachedRigidbody == ignore) continue;
                if (RayBox(origin, d, c.bounds, out float t, out Vector3 n) && t <= maxDistance && t < best)
                {
                    best = t;
                    hit = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
                }
            }
            return best < float.PositiveInfinity;
        }

        static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 Unit(int i, float s) => i == 0 ? new Vector3(s, 0, 0) : i == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float tEnter, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity;
            normal = Vector3.zero;
            float tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = Axis(o, i), di = Axis(d, i), lo = Axis(b.min, i), hi = Axis(b.max, i);
                if (Math.Abs(di) < 1e-8f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tEnter) { tEnter = t1; normal = Unit(i, di > 0 ? -1f : 1f); }
                tExit = Math.Min(tExit, t2);
                if (tEnter > tExit) return false;
            }
            return tEnter >= 0f;
        }

        // Points along the capsule's segment, swept along direction, tested against each collider's
        // bounds within radius.
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // layerMask is ignored here, unlike Unity. A collider already within radius at the
            // start gets its nearest bounds point and distance 0, whereas Unity returns a zero
            // point for such hits.
            List<RaycastHit> hits = new List<RaycastHit>();
            if (radius < 0f) return hits.ToArray();
            Vector3 d = direction.normalized;
            float step = Math.Max(radius, 0.25f);
            int sweeps = Math.Min(64, (int)Math.Ceiling(maxDistance / step));
            int along = Math.Min(64, (int)Math.Ceiling((point2 - point1).magnitude / step));
            foreach (Collider c in Colliders(Triggers(queryTriggerInteraction)))
            {
                Bounds b = c.bounds;
                for (int s = 0; s <= sweeps && !hits.Any(h => h.collider == c); s++)
                {
                    float offset = sweeps == 0 ? 0f : maxDistance * s / sweeps;
                    for (int a = 0; a <= along; a++)
                    {
                        Vector3 p = Vector3.Lerp(point1, point2, along == 0 ? 0f : (float)a / along) + d * offset;
                        Vector3 closest = b.ClosestPoint(p);
                        if ((closest - p).magnitude <= radius)
                        {
                            hits.Add(new RaycastHit { point = closest, normal = (p - closest).normalized, distance = offset, collider = c });
                            break;
                        }
                    }
                }
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            CapsuleCastAll(point0, point1, radius, Vector3.forward, 0f, layerMask, queryTriggerInteraction).Select(h => h.collider).ToArray();

        // ---- the step ----

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in World.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                if (rb.isKinematic || rb.sleeping) { rb.force = rb.torque = Vector3.zero; continue; }
                rb.velocity += rb.force / rb.mass * dt;
                // Torque is divided by mass here, where Unity divides by the body's inertia
                // tensor, so spin rates differ from Unity's.
                rb.angularVelocity += rb.torque / rb.mass * dt;
                rb.force = rb.torque = Vector3.zero;
                Wheels(rb, dt);
                rb.velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                rb.angularVelocity *= Mathf.Clamp01(1f - rb.angularDrag * dt);
                rb.transform.position += rb.velocity * dt;
                Vector3 w = rb.angularVelocity;
                if (w.sqrMagnitude > 0f) rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rb.transform.rotation;
            }
            Contacts();
        }

        // Grounded wheels push along their steered forward axis by motor torque over radius, hold
        // the body back by brake torque, keep it from sliding sideways or sinking, and turn it by
        // their steering.
        static void Wheels(Rigidbody rb, float dt)
        {
            List<WheelCollider> grounded = rb.GetComponentsInChildren<WheelCollider>()
                .Where(w => w.enabled && w.attachedRigidbody == rb && w.isGrounded).ToList();
            if (grounded.Count == 0) return;
            Transform body = rb.transform;
            Vector3 drive = Vector3.zero;
            float brake = 0f;
            foreach (WheelCollider w in grounded)
            {
                drive += w.SteeredForward * (w.motorTorque / w.radius);
                brake += w.brakeTorque / w.radius;
            }
            rb.velocity += drive / rb.mass * dt;
            float forwardSpeed = Vector3.Dot(rb.velocity, body.forward);
            float slowdown = Math.Min(Math.Abs(forwardSpeed), brake / rb.mass * dt);
            rb.velocity -= body.forward * (Math.Sign(forwardSpeed) * slowdown);
            rb.velocity -= body.right * Vector3.Dot(rb.velocity, body.right);
            rb.velocity -= body.up * Math.Min(0f, Vector3.Dot(rb.velocity, body.up));

            forwardSpeed = Vector3.Dot(rb.velocity, body.forward);
            float steer = grounded.Select(w => w.steerAngle).OrderByDescending(Math.Abs).First();
            List<float> axles = grounded.Select(w => body.InverseTransformPoint(w.transform.position).z).ToList();
            float wheelbase = Math.Max(1f, axles.Max() - axles.Min());
            float yawRate = forwardSpeed * (float)Math.Tan(steer * Mathf.Deg2Rad) / wheelbase;
            rb.angularVelocity += body.up * (yawRate - Vector3.Dot(rb.angularVelocity, body.up));
        }

        static void Contacts()
        {
            List<Collider> all = Colliders(true);
            Bounds[] bounds = all.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rbB = bodies[j];
                    // Any pair in which at least one collider has a body is reported, kinematic or
                    // not. Unity sends no collision messages between two kinematic bodies.
                    if (ReferenceEquals(ra, null) && ReferenceEquals(rbB, null)) continue;
                    if (ReferenceEquals(ra, rbB)) continue;
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    (Collider, Collider) key = touching.Contains((b, a)) ? (b, a) : (a, b);
                    now.Add(key);
                    bool enter = !touching.Contains(key);
                    Deliver(key.Item1, key.Item2, enter ? "Enter" : "Stay");
                    Deliver(key.Item2, key.Item1, enter ? "Enter" : "Stay");
                }
            }
            foreach ((Collider a, Collider b) in touching)
            {
                if (now.Contains((a, b)) || !a.Alive || !b.Alive || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
                Deliver(a, b, "Exit");
                Deliver(b, a, "Exit");
            }
            touching = now;
        }

        // Both the collider's object and its body's object hear of the contact.
        static void Deliver(Collider self, Collider other, string phase)
        {
            if (!self.Alive || !other.Alive) return;
            bool trigger = self.isTrigger || other.isTrigger;
            object arg = trigger ? (object)other : MakeCollision(self, other, phase != "Exit");
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            Rigidbody rb = self.attachedRigidbody;
            World.SendToObject(self.gameObject, message, arg);
            if (rb != null && rb.gameObject != self.gameObject) World.SendToObject(rb.gameObject, message, arg);
        }

        static Collision MakeCollision(Collider self, Collider other, bool withContact)
        {
            Rigidbody ra = self.attachedRigidbody, rbB = other.attachedRigidbody;
            Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rbB != null ? rbB.velocity : Vector3.zero;
            Transform t = rbB != null ? rbB.transform : other.transform;
            Collision c = new Collision { collider = other, transform = t, gameObject = t.gameObject, relativeVelocity = va - vb };
            if (!withContact) return c;

            Bounds a = self.bounds, b = other.bounds;
            Vector3 lo = new Vector3(Math.Max(a.min.x, b.min.x), Math.Max(a.min.y, b.min.y), Math.Max(a.min.z, b.min.z));
            Vector3 hi = new Vector3(Math.Min(a.max.x, b.max.x), Math.Min(a.max.y, b.max.y), Math.Min(a.max.z, b.max.z));
            Vector3 depth = hi - lo;
            int axis = depth.x <= depth.y && depth.x <= depth.z ? 0 : depth.y <= depth.z ? 1 : 2;
            Vector3 normal = Unit(axis, Axis(a.center - b.center, axis) >= 0f ? 1f : -1f);
            float ma = ra != null ? ra.mass : 0f, mb = rbB != null ? rbB.mass : 0f;
            float massShare = ma > 0f && mb > 0f ? ma * mb / (ma + mb) : Math.Max(ma, mb);
            // The impulse is estimated from the relative speed along the shallowest overlap axis
            // times the reduced mass. In Unity it is the impulse the contact solver actually
            // applied.
            c.impulse = normal * (Math.Abs(Vector3.Dot(va - vb, normal)) * massShare);
            c.contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = normal } };
            return c;
        }
    }
}
