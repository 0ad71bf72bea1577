// Stand-in for the Unity engine (UnityEngine): the 2D colliders. Nothing is simulated and no contact message is
// sent; they keep their shape and give their world bounds.
using System;

namespace UnityEngine
{
    public partial class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;
        [SerializeField] bool m_IsTrigger;

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        /// <summary>The shape's box in the collider's local space, before the offset.</summary>
        internal virtual Bounds LocalShape { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        public Bounds bounds
        {
            get
            {
                Bounds s = LocalShape;
                return Renderer.WorldBox(transform, s.center + (Vector3)m_Offset, new Vector3(s.size.x, s.size.y, 0f));
            }
        }

        /// <summary>Whether a world point is inside the shape's box (tested in the collider's local space).</summary>
        public virtual bool OverlapPoint(Vector2 point)
        {
            Vector3 p = transform.InverseTransformPoint(point) - (Vector3)m_Offset;
            Bounds s = LocalShape;
            return p.x >= s.min.x && p.x <= s.max.x && p.y >= s.min.y && p.y <= s.max.y;
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        internal override Bounds LocalShape { get { return new Bounds(Vector3.zero, new Vector3(m_Size.x, m_Size.y, 0f)); } }
    }

    public partial class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        internal override Bounds LocalShape { get { return new Bounds(Vector3.zero, new Vector3(m_Radius * 2f, m_Radius * 2f, 0f)); } }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 p = transform.InverseTransformPoint(point) - (Vector3)offset;
            return p.x * p.x + p.y * p.y <= m_Radius * m_Radius;
        }
    }
}
