// Part of the Unity engine stand-in: Transform and RectTransform with plain 2D geometry
// (position = parent position + local position; a rect's size is its sizeDelta).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        [SerializeField] Vector3 m_LocalEulerAngles;

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalEulerAngles; } set { m_LocalEulerAngles = value; } }
        public Vector3 position
        {
            // Parent rotation and scale are left out here; Unity maps the local position through
            // the parent's full transform.
            get { return parentField == null ? m_LocalPosition : parentField.position + m_LocalPosition; }
            set { m_LocalPosition = parentField == null ? value : value - parentField.position; }
        }
        public Vector3 eulerAngles
        {
            // Angles add per axis here; Unity composes parent and local rotations as quaternions.
            get { return parentField == null ? m_LocalEulerAngles : parentField.eulerAngles + m_LocalEulerAngles; }
            set { m_LocalEulerAngles = parentField == null ? value : value - parentField.eulerAngles; }
        }
        public Quaternion rotation { get { return Quaternion.Euler(eulerAngles); } set { eulerAngles = value.eulerAngles; } }
        public Quaternion localRotation { get { return Quaternion.Euler(m_LocalEulerAngles); } set { m_LocalEulerAngles = value.eulerAngles; } }

        /// <summary>
        /// relativeTo is ignored and the angles add to the local ones, kept in 0 to 360; in Unity,
        /// Space.World turns the object about world axes.
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) { m_LocalEulerAngles = Normalize(m_LocalEulerAngles + eulers); }

        /// <summary>Turns the position around point in the plane of the screen and adds the angle to the rotation.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            // Only turns in the X–Y plane, using just the sign of axis.z; Unity's RotateAround
            // turns about any axis through point.
            float a = angle * Mathf.Deg2Rad * (axis.z < 0 ? -1 : 1);
            Vector3 d = position - point;
            position = point + new Vector3(d.x * Mathf.Cos(a) - d.y * Mathf.Sin(a), d.x * Mathf.Sin(a) + d.y * Mathf.Cos(a), d.z);
            Rotate(axis * angle);
        }

        static Vector3 Normalize(Vector3 e)
        {
            Func<float, float> n = v => { v %= 360; return v < 0 ? v + 360 : v; };
            return new Vector3(n(e.x), n(e.y), n(e.z));
        }

        public Transform parent { get { return parentField; } set { SetParent(value); } }
        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var before = Engine.ActiveStates(this);
            Vector3 world = position;
            if (parentField != null) parentField.children.Remove(this);
            parentField = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.ApplyActiveChanges(before);
        }

        public int GetSiblingIndex() { return parentField == null ? 0 : parentField.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Insert(Math.Min(index, parentField.children.Count), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        /// <summary>Finds a descendant by a path of child names, inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part && !c.gameObject.destroyed) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }

        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentField) if (t == p) return true; return false; }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        /// <summary>Puts another transform in this one's place on the same GameObject (adding a RectTransform).</summary>
        internal void ReplaceWith(Transform t)
        {
            var go = gameObject;
            t.gameObjectField = go;
            t.m_LocalPosition = m_LocalPosition; t.m_LocalScale = m_LocalScale; t.m_LocalEulerAngles = m_LocalEulerAngles;
            t.parentField = parentField;
            if (parentField != null) parentField.children[parentField.children.IndexOf(this)] = t;
            t.children = children;
            foreach (var c in children) c.parentField = t;
            go.components[go.components.IndexOf(this)] = t;
            go.transformField = t;
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // Just localPosition here; in Unity the two match only when the anchor reference point
            // is the parent's pivot.
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        /// <summary>
        /// Size is always sizeDelta here; in Unity, stretched anchors add the parent's span between
        /// anchorMin and anchorMax.
        /// </summary>
        public Rect rect { get { return new Rect(-m_SizeDelta.x * pivot.x, -m_SizeDelta.y * pivot.y, m_SizeDelta.x, m_SizeDelta.y); } }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(m_SizeDelta.x * pivot.x, m_SizeDelta.y * pivot.y); }
            set { SetOffsets(value, offsetMax); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(m_SizeDelta.x * (1 - pivot.x), m_SizeDelta.y * (1 - pivot.y)); }
            set { SetOffsets(offsetMin, value); }
        }
        void SetOffsets(Vector2 min, Vector2 max)
        {
            m_SizeDelta = max - min;
            anchoredPosition = min + new Vector2(m_SizeDelta.x * pivot.x, m_SizeDelta.y * pivot.y);
        }
    }
}
