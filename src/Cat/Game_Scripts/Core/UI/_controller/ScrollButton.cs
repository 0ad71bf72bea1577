/*
 * A menu button that steps a scroll rect vertically by scrollDir/(discretePhases-1), which is 0.25
 * for five phases. The result is clamped to 0..1 and moved smoothly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollButton : AbstractMenuButton {
    public ScrollRect scrollRect;
    public int scrollDir = 1;
    public int discretePhases = 5;

    public ScrollRectSmoother scrollRectSmoother;

    public override void PerformLogic(bool isOn) {
        var smoothPosition = scrollRect.normalizedPosition;
        smoothPosition.y += scrollDir * 1f / (discretePhases - 1);
        smoothPosition.y = Mathf.Clamp01(smoothPosition.y);

        scrollRectSmoother.MoveTo(smoothPosition);
    }
}
