// Stand-in for the Unity engine (UnityEngine): the 3D Collider family as src uses it (a box with world bounds).
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        [SerializeField] bool m_Enabled = true, m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        internal virtual Bounds LocalShape { get { return new Bounds(Vector3.zero, Vector3.zero); } }
        /// <summary>
        /// Ignores enabled; Unity gives an empty box for a disabled collider or an inactive object.
        /// </summary>
        public Bounds bounds { get { Bounds s = LocalShape; return Renderer.WorldBox(transform, s.center, s.size); } }
        public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    public partial class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center, m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        internal override Bounds LocalShape { get { return new Bounds(m_Center, m_Size); } }
    }
}
