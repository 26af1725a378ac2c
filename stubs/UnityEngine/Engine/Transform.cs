// Stand-in for the Unity engine's Transform (stubs/UnityEngine): real hierarchy and TRS math; placeholders hand out blank children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        /// <summary>A placeholder has at least one (blank) child, as the object it stands for would; that child
        /// claims none of its own, so a walk down the hierarchy ends.</summary>
        public int childCount
        {
            get
            {
                if (go.placeholder && children.Count == 0 && !leaf) GetChild(0).leaf = true;
                return children.Count;
            }
        }
        bool leaf;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentValue)) return;
            for (var a = p; a != null; a = a.parentValue)
                if (ReferenceEquals(a, this))
                {
                    Debug.LogError("Setting the parent of a transform to itself or one of its children is not allowed: " + name);
                    return;
                }
            Vector3 wp = position, ws = lossyScale;
            var wr = rotation;
            var was = go.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = p;
            if (p != null)
            {
                p.children.Add(this);
                go.sceneIndex = p.root.go.sceneIndex;
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            var now = go.activeInHierarchy;
            if (was != now)
            {
                if (now) Runtime.Activate(go);
                else Runtime.Deactivate(go);
            }
        }

        internal void CopyLocal(Transform o) { lp = o.lp; lr = o.lr; ls = o.ls; }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = Quaternion.Normalize(value); }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentValue == null ? lp : parentValue.TransformPoint(lp);
            set => lp = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? lr : parentValue.rotation * lr;
            set => lr = Quaternion.Normalize(parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentValue == null ? ls : Vector3.Scale(parentValue.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = lp + lr * Vector3.Scale(ls, p);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            var v = Quaternion.Inverse(lr) * (local - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lr * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        /// <summary>
        /// Unity throws for an index at or past childCount; here a placeholder first adds blank
        /// children until the index exists, and other transforms throw from the list.
        /// </summary>
        public Transform GetChild(int index)
        {
            while (go.placeholder && index >= children.Count) Runtime.Blank("GameObject", this);
            return children[index];
        }
        /// <summary>
        /// Unity returns null when no object matches; a placeholder here instead builds each
        /// missing path segment from blank objects and returns the last one.
        /// </summary>
        public Transform Find(string n)
        {
            var t = FindExisting(n);
            if (t != null || !go.placeholder) return t;
            t = this;
            foreach (var part in n.Split('/')) t = t.FindExisting(part) ?? Runtime.Blank(part, t).transform;
            return t;
        }
        internal Transform FindExisting(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (t == null) return null;
                t = part == ".." ? t.parentValue : part == "" ? t : t.children.Find(c => c.go.name == part);
            }
            return t;
        }
        public int GetSiblingIndex() => parentValue?.children.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            if (parentValue == null) return;
            var list = parentValue.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
}
