// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, whose messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy...) are found by reflection whatever their access and called in Unity's order
// by the activation code and by EngineLoop; coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_Started, m_OnEnableCalled;
        [NonSerialized] internal int m_Order; // its class's execution order
        [NonSerialized] internal long m_Made; // when it was made, after the others

        /// <summary>
        /// Every instance registers itself with EngineLoop, even one made with new; Unity warns
        /// when a MonoBehaviour is made with new and never attaches it to a GameObject.
        /// </summary>
        public MonoBehaviour() { EngineLoop.Register(this); }

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        // ---- Life cycle ----------------------------------------------------------------------------------------------

        /// <summary>The object became active in the hierarchy or the behaviour was enabled.</summary>
        internal void OnBecameActive()
        {
            if (m_Destroyed) return;
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            if (m_Enabled && !m_OnEnableCalled && !m_Destroyed && gameObject.activeInHierarchy)
            {
                m_OnEnableCalled = true;
                EngineLoop.Enabled(this);
                EngineLoop.Send(this, "OnEnable");
            }
        }

        /// <summary>The object left the active hierarchy or the behaviour was disabled.</summary>
        internal void OnBecameInactive()
        {
            if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                EngineLoop.Disabled(this);
                EngineLoop.Send(this, "OnDisable");
            }
            if (!gameObject.activeInHierarchy || m_Destroyed) StopAllCoroutines();
        }

        internal void SendDestroy()
        {
            if (m_OnEnableCalled) { m_OnEnableCalled = false; EngineLoop.Disabled(this); EngineLoop.Send(this, "OnDisable"); }
            StopAllCoroutines();
            CancelInvoke();
            if (m_Awoken) EngineLoop.Send(this, "OnDestroy");
        }

        // ---- Coroutines ----------------------------------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            Coroutine c = StartCoroutine(routine);
            if (c != null) c.methodName = methodName;
            return c;
        }

        public void StopCoroutine(Coroutine routine) { EngineLoop.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutines(this, c => c.root == routine); }
        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, c => true); }

        // ---- Invoke --------------------------------------------------------------------------------------------------

        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineLoop.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { EngineLoop.CancelInvokes(this, methodName); }
        public bool IsInvoking() { return EngineLoop.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return EngineLoop.IsInvoking(this, methodName); }
    }
}
