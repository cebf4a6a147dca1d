// Stand-in for the Unity engine (UnityEngine): Transform hierarchy and RectTransform layout values.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum Space { World, Self }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform parentInternal;
        internal readonly List<Transform> childList = new List<Transform>();
        Vector3 localPos = Vector3.zero, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal Transform() { }
        internal IEnumerable<Transform> Children() => childList.ToArray();
        public IEnumerator GetEnumerator() => Children().GetEnumerator();

        internal void ReplaceWith(Transform t)
        {
            t.localPos = localPos; t.localRot = localRot; t.localScl = localScl;
            t.parentInternal = parentInternal;
            if (parentInternal != null) parentInternal.childList[parentInternal.childList.IndexOf(this)] = t;
            t.childList.AddRange(childList);
            foreach (var c in childList) c.parentInternal = t;
            childList.Clear();
            destroyed = true;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentInternal == null ? localPos : parentInternal.TransformPoint(localPos);
            set => localPos = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentInternal == null ? localRot : parentInternal.rotation * localRot;
            set => localRot = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentInternal == null ? localScl : Vector3.Scale(parentInternal.lossyScale, localScl);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentInternal == null ? local : parentInternal.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var inParent = parentInternal == null ? p : parentInternal.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRot) * (inParent - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Transform parent { get => parentInternal; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentInternal) return;
            for (var a = p; a != null; a = a.parentInternal) if (a == this) return;
            Vector3 wp = position, ws = lossyScale;
            var anchored = (this as RectTransform)?.anchoredPosition;
            Quaternion wr = rotation;
            if (parentInternal == null) go.sceneData ??= SceneManagement.SceneManager.ActiveData;
            else go.sceneData = root.go.sceneData;
            parentInternal?.childList.Remove(this);
            parentInternal = p;
            p?.childList.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                localScale = p == null ? ws : new Vector3(Div(ws.x, p.lossyScale.x), Div(ws.y, p.lossyScale.y), Div(ws.z, p.lossyScale.z));
            }
            else if (anchored != null) ((RectTransform)this).anchoredPosition = anchored.Value;
            Lifecycle.Refresh(go);
        }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public Transform root { get { var t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
        public int childCount => childList.Count;
        public Transform GetChild(int index) => childList[index];
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentInternal) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in Children()) c.SetParent(null); }
        /// <summary>
        /// A transform with no parent gives 0 here, while Unity gives its index among the root
        /// objects of its scene.
        /// </summary>
        public int GetSiblingIndex() => parentInternal == null ? 0 : parentInternal.childList.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // With no parent this returns without doing anything, while Unity reorders the root
            // objects of the scene.
            if (parentInternal == null) return;
            var l = parentInternal.childList;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.parentInternal; if (t == null) return null; continue; }
                Transform next = null;
                foreach (var c in t.childList) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                var pr = p.rect;
                // The anchor reference is the midpoint of anchorMin and anchorMax, while Unity
                // places it between them according to pivot. With split anchors and an off-centre
                // pivot, the anchoredPosition read and written here therefore differs from
                // Unity's. Example: anchors at x 0 and 1 in a 200-wide parent, with child pivot x
                // 0, put the reference at 0 here but at -100 in Unity.
                var a = Vector2.Lerp(anchorMin, anchorMax, 0.5f);
                return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
            }
        }
        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference; return new Vector2(localPosition.x - r.x, localPosition.y - r.y); }
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }
        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize;
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * ps.x, sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * ps.y);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        public enum Axis { Horizontal, Vertical }
    }
}
