using System.Collections;
using UnityEngine;

// A class picture floating over the cutscenes and messages, moving smoothly to the places it is sent to.
public class FloatingClassUI : GameUIElement
{
    public ClassImageUI classUI;
    public float movePeriod = 0.5f;

    private Coroutine moveCO;

    public void GoTo(Vector3 targetPos)
    {
        if (moveCO != null)
        {
            StopCoroutine(moveCO);
        }
        if (!isActiveAndEnabled)
        {
            SetPos(targetPos, false);
            return;
        }
        moveCO = StartCoroutine(GoToCO(targetPos));
    }

    private IEnumerator GoToCO(Vector3 targetPos)
    {
        Vector3 startPos = RectTr.anchoredPosition3D;
        for (float t = 0f; t < 1f; t += Time.deltaTime / movePeriod)
        {
            SetPos(Vector3.Lerp(startPos, targetPos, GConfig.I.messageAppearCurve.Evaluate(t)));
            yield return null;
        }
        SetPos(targetPos, false);
        moveCO = null;
    }
}
