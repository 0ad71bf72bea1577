// Stand-in for the Unity engine (UnityEngine): Transform, the place of a GameObject in the hierarchy and in space
// (local position, rotation and scale; world values computed through the parents).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentInternal;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] Vector3 m_LocalPosition;
        [NonSerialized] Quaternion m_LocalRotation = Quaternion.identity;
        [NonSerialized] Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        internal Transform() { }

        internal virtual void CopyLocal(Transform from)
        {
            m_LocalPosition = from.m_LocalPosition;
            m_LocalRotation = from.m_LocalRotation;
            m_LocalScale = from.m_LocalScale;
        }

        // ---- Hierarchy -----------------------------------------------------------------------------------------------

        public Transform parent { get { return parentInternal; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (!(t.parentInternal is null)) t = t.parentInternal; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !(t is null); t = t.parentInternal) if (t == parent) return true;
            return false;
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            SetParentSilently(parent, worldPositionStays);
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive) gameObject.ActivateHierarchy();
            else if (wasActive && !isActive) gameObject.DeactivateHierarchy();
        }

        internal void SetParentSilently(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentInternal?.children.Remove(this);
            parentInternal = parent;
            parent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 parentScale = parent is null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        internal void TakeOver(Transform old)
        {
            gameObject = old.gameObject;
            CopyLocal(old);
            parentInternal = old.parentInternal;
            if (!(parentInternal is null)) parentInternal.children[parentInternal.children.IndexOf(old)] = this;
            foreach (var child in old.children) { child.parentInternal = this; children.Add(child); }
        }

        /// <summary>
        /// A root transform reports sibling index 0, and SetSiblingIndex does nothing for it in
        /// this stub, unlike Unity, where root objects are ordered among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() { return parentInternal is null ? 0 : parentInternal.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentInternal is null) return;
            var list = parentInternal.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>A child by name, or by a path of names such as "Panel/Icon".</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

        // ---- Space ---------------------------------------------------------------------------------------------------

        public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentInternal is null ? localPosition : parentInternal.TransformPoint(localPosition); }
            set { localPosition = parentInternal is null ? value : parentInternal.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentInternal is null ? m_LocalRotation : parentInternal.rotation * m_LocalRotation; }
            set { m_LocalRotation = parentInternal is null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get { return parentInternal is null ? m_LocalScale : Vector3.Scale(parentInternal.lossyScale, m_LocalScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentInternal is null ? inParent : parentInternal.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentInternal is null ? p : parentInternal.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_LocalRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
    }
}
