// Stand-in for the Unity engine (UnityEngine): ParticleSystem. No particle is simulated or drawn: the system keeps
// its modules' settings (the module structs write through to it), its play state (a play-on-awake system counts as
// playing once created; a system that doesn't loop stops after its duration and particles' lifetime in Time) and a
// count of the particles emitted, each with its start colour (GetParticles, SetParticles).
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18, Sprite = 20 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed partial class ParticleSystem : Component
    {
        enum State { Auto, Playing, Paused, Stopped }

        [Serializable] internal class MainData
        {
            public float duration = 5f, startDelay, gravityModifier, simulationSpeed = 1f;
            public bool loop = true, playOnAwake = true, prewarm;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white) { gradientMin = new Gradient(), gradientMax = new Gradient() };
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
            public int maxParticles = 1000;
        }
        [Serializable] internal class EmissionData { public bool enabled = true; public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f; }
        [Serializable] internal class ShapeData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f;
            public Vector3 position, rotation, scale = Vector3.one;
        }
        [Serializable] internal class TextureSheetData { public bool enabled; public int numTilesX = 1, numTilesY = 1, cycleCount = 1; public MinMaxCurve frameOverTime = 0f, startFrame = 0f; }
        [Serializable] internal class ForceData { public bool enabled; public MinMaxCurve x = 0f, y = 0f, z = 0f; public ParticleSystemSimulationSpace space; }

        [SerializeField] internal MainData m_Main = new MainData();
        [SerializeField] internal EmissionData m_Emission = new EmissionData();
        [SerializeField] internal ShapeData m_Shape = new ShapeData();
        [SerializeField] internal TextureSheetData m_TextureSheet = new TextureSheetData();
        [SerializeField] internal ForceData m_Force = new ForceData();

        [NonSerialized] State m_State = State.Auto;
        [NonSerialized] float m_Start = Time.time, m_PausedAt;
        [NonSerialized] int m_Count;
        [NonSerialized] Particle[] m_Particles = new Particle[0];

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(this); } }
        public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(this); } }

        // ---- Play state ----------------------------------------------------------------------------------------------

        float Elapsed { get { return (m_State == State.Paused ? m_PausedAt : Time.time) - m_Start; } }
        /// <summary>
        /// A system that doesn't loop counts as playing for duration plus startLifetime.constantMax
        /// seconds: duration 5 and lifetime 5 give 10 s. In curve modes constantMax stays 0 unless
        /// set, so play ends at the duration. Unity instead plays until its last particle has died.
        /// </summary>
        float Lifetime { get { return m_Main.duration + m_Main.startLifetime.constantMax; } }
        bool Running { get { return m_State == State.Playing || (m_State == State.Auto && m_Main.playOnAwake && gameObject.activeInHierarchy); } }

        public bool isPlaying { get { return Running && (m_Main.loop || Elapsed < Lifetime); } }
        public bool isEmitting { get { return Running && m_Emission.enabled && (m_Main.loop || Elapsed < m_Main.duration); } }
        public bool isPaused { get { return m_State == State.Paused; } }
        public bool isStopped { get { return !isPlaying && !isPaused; } }
        /// <summary>
        /// Changes only through Emit, SetParticles, Clear and Stop with StopEmittingAndClear. In
        /// Unity, the emission rates add particles while the system plays, and dead particles are
        /// removed each frame.
        /// </summary>
        public int particleCount { get { return m_Count; } }
        public float time
        {
            get { float e = Math.Max(0f, Elapsed); return m_Main.loop && m_Main.duration > 0f ? e % m_Main.duration : Math.Min(e, m_Main.duration); }
            set { m_Start = (m_State == State.Paused ? m_PausedAt : Time.time) - value; }
        }

        void ForTree(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            ForTree(withChildren, ps =>
            {
                if (ps.m_State == State.Paused) ps.m_Start += Time.time - ps.m_PausedAt;
                else if (!ps.isPlaying) ps.m_Start = Time.time;
                ps.m_State = State.Playing;
            });
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { ForTree(withChildren, ps => { if (ps.isPlaying) { ps.m_State = State.Paused; ps.m_PausedAt = Time.time; } }); }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            ForTree(withChildren, ps => { ps.m_State = State.Stopped; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Count = 0; });
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { ForTree(withChildren, ps => ps.m_Count = 0); }
        public void Emit(int count)
        {
            int had = m_Count;
            m_Count = Math.Min(m_Main.maxParticles, m_Count + Math.Max(0, count));
            if (m_Particles.Length < m_Count) Array.Resize(ref m_Particles, m_Count);
            // Every new particle gets colorMax whatever the start colour's mode, so gradient,
            // two-colour and random modes give no variation here; Unity evaluates the start colour
            // for each particle.
            for (int i = had; i < m_Count; i++) m_Particles[i].startColor = m_Main.startColor.color;
        }

        // A particle keeps only its start colour: each emitted one has the start colour it was emitted with.
        public struct Particle { public Color32 startColor { get; set; } }
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(m_Count, particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            m_Count = Math.Min(size, particles.Length);
            m_Particles = new Particle[m_Count];
            Array.Copy(particles, m_Particles, m_Count);
        }
        public void Simulate(float t) { Simulate(t, true, true); }
        /// <summary>
        /// restart is ignored: each system is put t seconds past its start and left paused. In
        /// Unity, a false restart adds t to the current time instead.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) { ForTree(withChildren, ps => { ps.m_State = State.Paused; ps.m_PausedAt = Time.time; ps.m_Start = Time.time - t; }); }
        public bool IsAlive() { return IsAlive(true); }
        /// <summary>
        /// After Stop with StopEmitting, isStopped is true at once, so a system still holding
        /// particles counts as dead here; Unity keeps it alive until those particles die.
        /// </summary>
        public bool IsAlive(bool withChildren) { bool alive = false; ForTree(withChildren, ps => alive |= ps.isPlaying || ps.m_Count > 0 && !ps.isStopped); return alive; }

        // ---- Modules -------------------------------------------------------------------------------------------------

        public struct MainModule
        {
            readonly ParticleSystem m_Ps;
            internal MainModule(ParticleSystem ps) { m_Ps = ps; }
            MainData D { get { return m_Ps.m_Main; } }

            public float duration { get { return D.duration; } set { D.duration = value; } }
            public bool loop { get { return D.loop; } set { D.loop = value; } }
            /// <summary>
            /// prewarm, simulationSpeed and stopAction are only stored: play time is never scaled,
            /// nothing is simulated ahead, and the object is neither disabled nor destroyed when
            /// play ends, as Unity would do.
            /// </summary>
            public bool prewarm { get { return D.prewarm; } set { D.prewarm = value; } }
            public bool playOnAwake { get { return D.playOnAwake; } set { D.playOnAwake = value; } }
            /// <summary>
            /// Only constantMax is kept, so a delay given as two constants or a curve reads back as
            /// one constant; Unity keeps the whole MinMaxCurve. The delay doesn't hold back play
            /// time here either.
            /// </summary>
            public MinMaxCurve startDelay { get { return D.startDelay; } set { D.startDelay = value.constantMax; } }
            public MinMaxCurve startLifetime { get { return D.startLifetime; } set { D.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return D.startLifetime.Multiplier; } set { D.startLifetime.Multiplier = value; } }
            public MinMaxCurve startSpeed { get { return D.startSpeed; } set { D.startSpeed = value; } }
            public float startSpeedMultiplier { get { return D.startSpeed.Multiplier; } set { D.startSpeed.Multiplier = value; } }
            public MinMaxCurve startSize { get { return D.startSize; } set { D.startSize = value; } }
            public float startSizeMultiplier { get { return D.startSize.Multiplier; } set { D.startSize.Multiplier = value; } }
            public MinMaxCurve startRotation { get { return D.startRotation; } set { D.startRotation = value; } }
            public MinMaxGradient startColor { get { return D.startColor; } set { D.startColor = value; } }
            /// <summary>
            /// Like startDelay, this keeps only constantMax and reads back in constant mode.
            /// </summary>
            public MinMaxCurve gravityModifier { get { return D.gravityModifier; } set { D.gravityModifier = value.constantMax; } }
            public float simulationSpeed { get { return D.simulationSpeed; } set { D.simulationSpeed = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return D.simulationSpace; } set { D.simulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return D.scalingMode; } set { D.scalingMode = value; } }
            public ParticleSystemStopAction stopAction { get { return D.stopAction; } set { D.stopAction = value; } }
            public int maxParticles { get { return D.maxParticles; } set { D.maxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_Ps;
            internal EmissionModule(ParticleSystem ps) { m_Ps = ps; }
            EmissionData D { get { return m_Ps.m_Emission; } }

            public bool enabled { get { return D.enabled; } set { D.enabled = value; } }
            public MinMaxCurve rateOverTime { get { return D.rateOverTime; } set { D.rateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return D.rateOverTime.Multiplier; } set { D.rateOverTime.Multiplier = value; } }
            public MinMaxCurve rateOverDistance { get { return D.rateOverDistance; } set { D.rateOverDistance = value; } }
            public float rateOverDistanceMultiplier { get { return D.rateOverDistance.Multiplier; } set { D.rateOverDistance.Multiplier = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_Ps;
            internal ShapeModule(ParticleSystem ps) { m_Ps = ps; }
            ShapeData D { get { return m_Ps.m_Shape; } }

            public bool enabled { get { return D.enabled; } set { D.enabled = value; } }
            public ParticleSystemShapeType shapeType { get { return D.shapeType; } set { D.shapeType = value; } }
            public float radius { get { return D.radius; } set { D.radius = value; } }
            public float angle { get { return D.angle; } set { D.angle = value; } }
            public float arc { get { return D.arc; } set { D.arc = value; } }
            public Vector3 position { get { return D.position; } set { D.position = value; } }
            public Vector3 rotation { get { return D.rotation; } set { D.rotation = value; } }
            public Vector3 scale { get { return D.scale; } set { D.scale = value; } }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem m_Ps;
            internal TextureSheetAnimationModule(ParticleSystem ps) { m_Ps = ps; }
            TextureSheetData D { get { return m_Ps.m_TextureSheet; } }

            public bool enabled { get { return D.enabled; } set { D.enabled = value; } }
            public int numTilesX { get { return D.numTilesX; } set { D.numTilesX = value; } }
            public int numTilesY { get { return D.numTilesY; } set { D.numTilesY = value; } }
            public int cycleCount { get { return D.cycleCount; } set { D.cycleCount = value; } }
            public MinMaxCurve frameOverTime { get { return D.frameOverTime; } set { D.frameOverTime = value; } }
            public MinMaxCurve startFrame { get { return D.startFrame; } set { D.startFrame = value; } }
        }

        public struct ForceOverLifetimeModule
        {
            readonly ParticleSystem m_Ps;
            internal ForceOverLifetimeModule(ParticleSystem ps) { m_Ps = ps; }
            ForceData D { get { return m_Ps.m_Force; } }

            public bool enabled { get { return D.enabled; } set { D.enabled = value; } }
            public MinMaxCurve x { get { return D.x; } set { D.x = value; } }
            public MinMaxCurve y { get { return D.y; } set { D.y = value; } }
            public MinMaxCurve z { get { return D.z; } set { D.z = value; } }
            public float xMultiplier { get { return D.x.Multiplier; } set { D.x.Multiplier = value; } }
            public float yMultiplier { get { return D.y.Multiplier; } set { D.y.Multiplier = value; } }
            public float zMultiplier { get { return D.z.Multiplier; } set { D.z.Multiplier = value; } }
            public ParticleSystemSimulationSpace space { get { return D.space; } set { D.space = value; } }
        }
    }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public sealed partial class ParticleSystemRenderer : Renderer
    {
        [NonSerialized] static Material s_Default;

        [SerializeField] ParticleSystemRenderMode m_RenderMode;
        [SerializeField] float m_SortingFudge, m_MinParticleSize, m_MaxParticleSize = 0.5f;

        internal override Material DefaultMaterial
        {
            get { return s_Default ?? (s_Default = new Material(Shader.Find("Particles/Standard Unlit")) { name = "Default-ParticleSystem", mainTexture = Texture2D.whiteTexture }); }
        }

        public ParticleSystemRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public float sortingFudge { get { return m_SortingFudge; } set { m_SortingFudge = value; } }
        public float minParticleSize { get { return m_MinParticleSize; } set { m_MinParticleSize = value; } }
        public float maxParticleSize { get { return m_MaxParticleSize; } set { m_MaxParticleSize = value; } }
    }
}
