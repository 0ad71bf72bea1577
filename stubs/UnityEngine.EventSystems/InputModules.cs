// Stand-in for Unity UI (UnityEngine.EventSystems): the input modules that the EventSystem runs each frame. There is
// no device here: pointer events come from the host through PointerHost; Process sends the selected object its update,
// and a move when an arrow key goes down (the input manager's Horizontal and Vertical axes' keys).
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public abstract void Process();
        public virtual void UpdateModule() { }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
        public virtual bool IsModuleSupported() { return true; }
        /// <summary>
        /// Unity's base module answers false; here pointerId is ignored and the host pointer is
        /// asked.
        /// </summary>
        public virtual bool IsPointerOverGameObject(int pointerId) { return PointerHost.Over != null; }
        protected virtual BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1, kMouseRightId = -2, kMouseMiddleId = -3;
    }

    public class StandaloneInputModule : PointerInputModule
    {
        [SerializeField] string m_HorizontalAxis = "Horizontal", m_VerticalAxis = "Vertical", m_SubmitButton = "Submit", m_CancelButton = "Cancel";
        [SerializeField] float m_InputActionsPerSecond = 10f, m_RepeatDelay = 0.5f;
        [SerializeField] bool m_ForceModuleActive;

        public string horizontalAxis { get { return m_HorizontalAxis; } set { m_HorizontalAxis = value; } }
        public string verticalAxis { get { return m_VerticalAxis; } set { m_VerticalAxis = value; } }
        public string submitButton { get { return m_SubmitButton; } set { m_SubmitButton = value; } }
        public string cancelButton { get { return m_CancelButton; } set { m_CancelButton = value; } }
        public float inputActionsPerSecond { get { return m_InputActionsPerSecond; } set { m_InputActionsPerSecond = value; } }
        public float repeatDelay { get { return m_RepeatDelay; } set { m_RepeatDelay = value; } }
        public bool forceModuleActive { get { return m_ForceModuleActive; } set { m_ForceModuleActive = value; } }

        public override void Process()
        {
            var es = eventSystem;
            if (es == null || es.currentSelectedGameObject == null) return;
            ExecuteEvents.Execute(es.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);
            if (!es.sendNavigationEvents || es.currentSelectedGameObject == null) return;
            // Unity also sends submit and cancel, repeats a held move at the configured rates and
            // skips navigation once the update event is used; none of these settings is read here.
            foreach (var (key, dir, vector) in Moves)
            {
                if (Input.GetKeyDown(key))
                {
                    ExecuteEvents.Execute(es.currentSelectedGameObject, new AxisEventData(es) { moveDir = dir, moveVector = vector }, ExecuteEvents.moveHandler);
                    return;
                }
            }
        }

        static readonly (KeyCode, MoveDirection, Vector2)[] Moves =
        {
            (KeyCode.LeftArrow, MoveDirection.Left, Vector2.left), (KeyCode.RightArrow, MoveDirection.Right, Vector2.right),
            (KeyCode.UpArrow, MoveDirection.Up, Vector2.up), (KeyCode.DownArrow, MoveDirection.Down, Vector2.down),
        };
    }
}
