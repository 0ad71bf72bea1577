/*
 * Bobs a UI element between its rest position and a point 10 units along direction, and restarts
 * the loop each time the element is enabled.
 */
using System.Collections;
using UnityEngine;

public class UpDownPopUp : GameUIElement
{
    public Vector2 startPos;
    Vector2 end => startPos;
    Vector2 start => startPos + direction * 10;

    public bool inverted = false;
    public bool upDownAnimEnabled = true;
    public Vector2 direction = Vector2.up;
    public override void Awake()
    {
        // The rest position is read once, in Awake; later moves by the animation do not change it.
        startPos = GetAnchoredPos();
        base.Awake();
    }

    public void OnEnable()
    {
        StartCoroutine(AnimateCO());
    }

    IEnumerator AnimateCO()
    {
        var t = 0f;
        var speed = GConfig.I.upDownPopUpSpeed;
        Vector2 pos = GetAnchoredPos();

        while (true)
        {
            if (upDownAnimEnabled)
            {
                // PingPong makes the lerp factor rise from 0 to 1 and fall back, one leg every
                // 1/speed seconds; inverted only swaps the ends.
                t += Time.deltaTime * speed;
                if (!inverted)
                {
                    pos = Vector3.Lerp(start, end, Mathf.PingPong(t, 1.0f));
                }
                else
                {
                    pos = Vector3.Lerp(end, start, Mathf.PingPong(t, 1.0f));
                }
                SetPos(pos);
            }
            else
            {
                pos = start;
                SetPos(pos, false);
            }
            yield return null;
        }
    }
}
