// Stand-in for Unity UI (UnityEngine.EventSystems): EventSystem, the current selection and the input module that it
// runs each frame. The pointer itself is driven by the host through PointerHost.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;
        [NonSerialized] GameObject m_CurrentSelected;
        [NonSerialized] bool m_SelectionGuard;

        /// <summary>The last enabled EventSystem.</summary>
        public static EventSystem current
        {
            // Here the last system in the list is current, and a set moves it to the end; Unity
            // returns the first and moves a set one to the front.
            get { s_EventSystems.RemoveAll(e => e == null); return s_EventSystems.Count > 0 ? s_EventSystems[s_EventSystems.Count - 1] : null; }
            set
            {
                if (value == null) return;
                s_EventSystems.Remove(value);
                s_EventSystems.Add(value);
            }
        }

        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }
        public BaseInputModule currentInputModule
        {
            get { foreach (var m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) return m; return null; }
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_SelectionGuard = true;
            if (selected != m_CurrentSelected)
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            m_SelectionGuard = false;
        }

        /// <summary>Whether the host's pointer is over a GameObject that it entered (PointerHost.Enter) and hasn't left.</summary>
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        public bool IsPointerOverGameObject(int pointerId) { return PointerHost.Over != null; }

        protected override void OnEnable() { base.OnEnable(); s_EventSystems.Add(this); }
        protected override void OnDisable() { s_EventSystems.Remove(this); base.OnDisable(); }

        protected override void Start()
        {
            base.Start();
            if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }

        /// <summary>
        /// Unity calls UpdateModule on every module of the system and picks the current one through
        /// ShouldActivateModule, calling ActivateModule; here only the first active, enabled module
        /// is updated and processed, without ActivateModule.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this) return;
            var module = currentInputModule;
            if (module == null) return;
            module.UpdateModule();
            module.Process();
        }

        public override string ToString() { return "EventSystem, selected: " + m_CurrentSelected; }
    }
}
