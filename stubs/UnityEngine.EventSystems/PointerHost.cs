// Not a Unity API: the host's pointer (player/ or a test). It sends pointer enter, exit, down, up and click to a
// GameObject as Unity's StandaloneInputModule does for the mouse's left button: enter and exit reach the object and
// its parents up to the common parent with what the pointer left; down goes up the parents to the first down (else
// click) handler; up goes to what was pressed, and a click follows when the release is over the pressed object.
// An object drawn over the whole screen (Cover) takes the pointer from what lies under it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class PointerHost
    {
        static PointerEventData s_Data;
        static EventSystem s_System;

        /// <summary>Screen position given to the events.</summary>
        public static Vector2 position;

        /// <summary>The GameObject that the pointer last entered and hasn't left (null if none, or destroyed).</summary>
        public static GameObject Over { get { var d = s_Data; return d != null && d.pointerEnter != null ? d.pointerEnter : null; } }

        /// <summary>An object drawn over the whole screen (an overlay's panel): while it is active, the pointer reaches it
        /// instead of anything outside it, as the topmost raycast target takes the pointer in Unity.</summary>
        public static GameObject Cover;

        static GameObject Reached(GameObject go)
        {
            return Cover != null && Cover.activeInHierarchy && (go == null || !go.transform.IsChildOf(Cover.transform)) ? Cover : go;
        }

        static PointerEventData Data()
        {
            if (s_Data == null || s_System != EventSystem.current) { s_System = EventSystem.current; s_Data = new PointerEventData(s_System); }
            s_Data.Reset();
            s_Data.hovered.RemoveAll(g => g == null);
            s_Data.delta = position - s_Data.position;
            s_Data.position = position;
            s_Data.button = PointerEventData.InputButton.Left;
            s_Data.scrollDelta = Vector2.zero;
            return s_Data;
        }

        /// <summary>The pointer moves onto go (null: onto nothing): exits what it leaves, enters what it reaches.</summary>
        static void MoveTo(PointerEventData data, GameObject go)
        {
            if (go == null || data.pointerEnter == null)
            {
                foreach (var h in data.hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear();
                if (go == null) { data.pointerEnter = null; return; }
            }
            if (data.pointerEnter == go && go != null) return;
            Transform common = null;
            for (Transform t = data.pointerEnter != null ? data.pointerEnter.transform : null; t != null && common == null; t = t.parent)
                if (go.transform.IsChildOf(t)) common = t;
            for (Transform t = data.pointerEnter != null ? data.pointerEnter.transform : null; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Remove(t.gameObject);
            }
            data.pointerEnter = go;
            for (Transform t = go.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }

        public static void Enter(GameObject go) { MoveTo(Data(), Reached(go)); }

        /// <summary>The pointer leaves go: if the pointer was over it, it leaves everything it was over.</summary>
        public static void Exit(GameObject go)
        {
            var data = Data();
            go = Reached(go);
            if (data.hovered.Contains(go)) { MoveTo(data, null); return; }
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
        }

        public static void Down(GameObject go)
        {
            go = Reached(go);
            var data = Data();
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            var es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            float time = Time.unscaledTime;
            if (pressed == data.lastPress && pressed != null && time - data.clickTime < 0.3f) data.clickCount++;
            else data.clickCount = 1;
            data.clickTime = time;
            data.pointerPress = pressed;
            data.rawPointerPress = go;
        }

        /// <summary>The button is released over go: up to what was pressed (else to go's first up handler), then a
        /// click if go leads to the pressed object's click handler.</summary>
        public static void Up(GameObject go)
        {
            go = Reached(go);
            var data = Data();
            if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            else ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
        }

        public static void Click(GameObject go) { Down(go); Up(go); }

        /// <summary>Forgets the pointer's state (a new world).</summary>
        public static void Reset() { s_Data = null; s_System = null; }
    }
}
