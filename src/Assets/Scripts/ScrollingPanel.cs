/*
 * Scrolls a GameVisualElement vertically, either from a pointer drag that starts inside this
 * object's collider or from the scroll wheel when PC input is enabled. UpdateScrolling runs every
 * frame. It moves a target position, clamps its y between dragDownLimit and dragUpLimit, and eases
 * the element a fifth of the way toward it. After a release, the last drag velocity decays as
 * inertia for 1.5 seconds. After that, the target goes back to following the element. DragStart,
 * DragRelease and ReleaseInertiaDragging switch between these modes.
 */
using UnityEngine;

public class ScrollingPanel : MonoBehaviour
{
    public float dragUpLimit = 10;
    public float dragDownLimit;
    public GameVisualElement targetVisualElement;

    public System.Action OnScrollStart;

    private bool _dragging;
    /// <summary>
    /// True when the current drag came from a pointer press, false when it came from the wheel;
    /// this decides which input moves the target.
    /// </summary>
    private bool _dragTouch;
    private Vector3 lastMousePos;
    private Vector3 targetTmpPos;

    static float CLICK_DRAG_SPEED = 1.5f;
    static float MOUSEWHEEL_DRAG_SPEED = 50.0f;
    static float INERTIA_DRAG_STOP_SPEED = 5.0f;
    /// <summary>
    /// Sign applied to wheel input; at -1 a positive wheel delta moves the target down.
    /// </summary>
    public static int DRAG_DIRECTION = -1;

    private Vector3 dragDirection;
    private bool _inertiaDragging;

    Vector3 initialMousePos;

    void Start()
    {
        if (targetVisualElement == null)
            targetVisualElement = gameObject.GetComponent<GameVisualElement>();
        _dragging = false;
        _inertiaDragging = false;

        targetTmpPos = targetVisualElement.transform.position;
    }

    public void UpdateScrolling()
    {
        // The bounds centre and the mouse world point are both flattened to z = 0, so Contains
        // tests only x and y.
        Bounds b = GetComponent<Collider>().bounds;
        b.center = new Vector3(b.center.x, b.center.y, 0.0f);
        Vector3 wpm = Game.I.MainCamera.ScreenToWorldPoint(Input.mousePosition);
        wpm.z = 0.0f;

        if (StaticInput.ButtonMainDown && b.Contains(wpm))
        {
            DragStart();
            _dragTouch = true;
        }
        else if (StaticInput.ButtonMainUp)
        {
            DragRelease();
        }

        float d = 0;
        if (PCInputController.ENABLED)
        {
            d = StaticInput.ScrollAxisDelta(true);
            if (d != 0.0f)
            {
                if (_dragging == false)
                {
                    DragStart();
                    _dragTouch = false;
                }
            }
            else
            {
                // A wheel drag ends on the first frame with zero wheel delta; a pointer drag waits
                // for ButtonMainUp instead.
                if (_dragging && !_dragTouch)
                    DragRelease();
            }
        }

        if (_dragging)
        {
            Vector3 mousePos = new Vector3();
            if (_dragTouch)
            {
                mousePos = Input.mousePosition;
                dragDirection = mousePos - lastMousePos;
                // The pixel delta since last frame is scaled by deltaTime and CLICK_DRAG_SPEED, so
                // the target moves the same way as the pointer.
                targetTmpPos += Vector3.up * (dragDirection.y * Time.deltaTime * CLICK_DRAG_SPEED);
            }
            else
            {
                dragDirection = Vector3.up * (d * MOUSEWHEEL_DRAG_SPEED);
                dragDirection *= DRAG_DIRECTION;
                targetTmpPos += dragDirection * Time.deltaTime;
            }

            if (targetTmpPos.y > dragUpLimit)
                targetTmpPos.y = dragUpLimit;
            if (targetTmpPos.y < dragDownLimit)
                targetTmpPos.y = dragDownLimit;

            if (_dragTouch)
                lastMousePos = mousePos;
        }
        else if (_inertiaDragging)
        {
            // Velocity shrinks by deltaTime times 5 each frame, for example about 8% per frame at
            // 60 fps.
            dragDirection.y -= dragDirection.y * Time.deltaTime * INERTIA_DRAG_STOP_SPEED;
            targetTmpPos += (Vector3.up * (dragDirection.y * Time.deltaTime));

            if (targetTmpPos.y > dragUpLimit)
                targetTmpPos.y = dragUpLimit;
            if (targetTmpPos.y < dragDownLimit)
                targetTmpPos.y = dragDownLimit;
        }
        else
        {
            // When idle the target tracks the element, so the Lerp below leaves it in place.
            targetTmpPos = targetVisualElement.transform.position;
        }

        // Covers 20% of the remaining gap each frame: a 10-unit gap becomes 8, then 6.4.
        targetVisualElement.SetPos(Vector3.Lerp(targetVisualElement.transform.position, targetTmpPos, 0.2f), true);
    }

    public void DragStart()
    {
        // Cancels a pending inertia stop from an earlier release, so this drag's inertia is not
        // cut short.
        CancelInvoke("ReleaseInertiaDragging");
        _dragging = true;
        // Inertia is armed here but takes effect only once _dragging is cleared.
        _inertiaDragging = true;
        lastMousePos = Input.mousePosition;
        
        // Starting from the current position keeps the element from jumping toward an old target.
        targetTmpPos = targetVisualElement.transform.position;
        
        OnScrollStart?.Invoke();
    }

    public void DragRelease()
    {
        // Inertia runs for 1.5 seconds, then Invoke calls ReleaseInertiaDragging by name.
        Invoke("ReleaseInertiaDragging", 1.5f);
        _dragging = false;
    }

    public void ReleaseInertiaDragging()
    {
        _inertiaDragging = false;
    }

    public void ResetPosition()
    {
        // Stops inertia first, so leftover velocity cannot move the element after the reset.
        ReleaseInertiaDragging();
        
        var targetPos = targetVisualElement.transform.position;
        targetPos.y = dragDownLimit;
        
        targetVisualElement.SetPos(targetPos, false);
        targetTmpPos = targetVisualElement.transform.position;
    }

    private void Update()
    {
        UpdateScrolling();
    }
}
