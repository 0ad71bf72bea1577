using UnityEngine;

/// <summary>
/// The sea under the intro menus: it scrolls up or down while the intro moves between its panels,
/// and settles back at its rest place when it stops.
/// </summary>
public class IntroSeaArea : MonoBehaviour
{
    public float scrollSpeed = 2f;
    public float maxOffset = 1f;

    private Vector3 restPos;
    private int direction;
    private bool moving;

    private void Awake()
    {
        restPos = transform.localPosition;
    }

    public bool IsMoving => moving;

    /// <summary> Scrolls the sea one way: -1 down, 1 up. </summary>
    public void StartMoving(int _direction)
    {
        direction = _direction;
        moving = true;
    }

    /// <summary> Ends the scrolling of a move in a direction and puts the sea back at rest. </summary>
    public void StopMoving(int _direction)
    {
        direction = _direction;
        moving = false;
        transform.localPosition = restPos;
    }

    private void Update()
    {
        if (!moving) return;
        Vector3 p = transform.localPosition;
        p.y += direction * scrollSpeed * Time.deltaTime;
        if (Mathf.Abs(p.y - restPos.y) > maxOffset) p.y = restPos.y;
        transform.localPosition = p;
    }
}
