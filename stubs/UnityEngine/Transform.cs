// Stand-in of the Unity engine (not the engine itself): the transform hierarchy, with world and
// local poses kept consistent through the parent chain.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = Quaternion.Normalize(value); } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        // World position, rotation and scale, from the root down in one pass.
        internal void Pose(out Vector3 p, out Quaternion r, out Vector3 s)
        {
            if (parentRef == null)
            {
                p = localPos; r = localRot; s = localScl;
                return;
            }
            parentRef.Pose(out Vector3 pp, out Quaternion pr, out Vector3 ps);
            p = pp + pr * Vector3.Scale(ps, localPos);
            r = pr * localRot;
            // Scale composes per axis, ignoring the parent's rotation, so under a rotated parent
            // with non-uniform scale, child points come out unskewed. Unity's TransformPoint uses
            // the full matrix, which does skew them.
            s = Vector3.Scale(ps, localScl);
        }

        public Vector3 lossyScale { get { Pose(out _, out _, out Vector3 s); return s; } }

        public Vector3 position
        {
            get { Pose(out Vector3 p, out _, out _); return p; }
            set { localPos = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { Pose(out _, out Quaternion r, out _); return r; }
            set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get { return parentRef; } set { SetParent(value, true); } }
        public Transform root => parentRef == null ? this : parentRef.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentRef?.children.Remove(this);
            parentRef = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            World.version++;
            World.ParentChanged(gameObject, wasActive);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Pose(out Vector3 p, out Quaternion r, out Vector3 s);
            return p + r * Vector3.Scale(s, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Pose(out Vector3 p, out Quaternion r, out Vector3 s);
            Vector3 local = Quaternion.Inverse(r) * (point - p);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localRotation = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);

        // A direct child by name, or a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        // This transform and every descendant, depth first, this one first.
        internal IEnumerable<Transform> Hierarchy()
        {
            yield return this;
            foreach (Transform child in children.ToList())
                foreach (Transform t in child.Hierarchy()) yield return t;
        }
    }
}
