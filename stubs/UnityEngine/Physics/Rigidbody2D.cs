// Stand-in for the Unity engine (UnityEngine): Rigidbody2D. No physics step runs: it keeps its settings and its
// velocity; its position reads and writes its transform.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public sealed partial class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType;
        [SerializeField] float m_GravityScale = 1f;
        [SerializeField] bool m_Simulated = true;
        [NonSerialized] Vector2 m_Velocity;

        public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }
        public bool isKinematic { get { return m_BodyType == RigidbodyType2D.Kinematic; } set { m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public void MovePosition(Vector2 position) { this.position = position; }
    }
}
