/*
 * RefreshArrow sets the arrow's stages and records the drawn fill ratio. RefreshAnimation then
 * sets the marks and the opacity, and moves the fill to the new ratio, either at once or through a
 * coroutine. shownRatio is shared by both methods and by the coroutine, so each animation starts
 * from whatever ratio was last drawn.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The production arrow over a building: its stages filled up to the current one (moving to a new stage is animated),
// the marks of a dynamic production, of a blocked production and of a building starving of food or work,
// grayed while the building is not activated.
public class DynamicProductionArrowPopUp : GameUIElement
{
    public ProductionArrowUI arrowUI;
    public GameObject dynamicGO;
    public Image blockedIcon;
    public GameObject starvingFoodGO;
    public GameObject starvingWorkGO;
    public CanvasGroup canvasGroup;
    public float stagePeriod = 0.5f;
    public float inactiveAlpha = 0.5f;

    /// <summary>
    /// Fill ratio currently drawn (stage / stage count); the start point of the next animation.
    /// </summary>
    private float shownRatio;
    private Coroutine stageCO;

    public bool IsAnimatingStage { get; private set; }

    public void RefreshArrow(int currentStage, int futureStage, int nStages, ProductionType type = ProductionType.Products)
    {
        arrowUI.SetProduction(currentStage, futureStage, nStages, type);
        // Zero stages gives 0 instead of dividing by zero; for example, stage 2 of 4 gives 0.5.
        shownRatio = nStages > 0 ? currentStage * 1f / nStages : 0f;
    }

    public void RefreshAnimation(int currentStage, int maxStage, bool dynamic, bool activated, bool blocked,
        bool starvingFood, bool starvingWork, ProductionType productionType)
    {
        dynamicGO.SetActive(dynamic);
        blockedIcon.SetActive(blocked);
        starvingFoodGO.SetActive(starvingFood);
        starvingWorkGO.SetActive(starvingWork);
        if (canvasGroup != null) canvasGroup.alpha = activated ? 1f : inactiveAlpha;

        float targetRatio = maxStage > 0 ? currentStage * 1f / maxStage : 0f;
        // Stops any running animation, so two coroutines never write the fill together; shownRatio
        // keeps its midway value.
        if (stageCO != null) StopCoroutine(stageCO);
        // An inactive object cannot start coroutines, and an unchanged ratio needs no animation,
        // so both cases snap to the target.
        if (!isActiveAndEnabled || Mathf.Approximately(targetRatio, shownRatio))
        {
            shownRatio = targetRatio;
            arrowUI.SetStageValue(targetRatio, maxStage);
            IsAnimatingStage = false;
            return;
        }
        stageCO = StartCoroutine(AnimateStageCO(targetRatio, maxStage));
    }

    private IEnumerator AnimateStageCO(float targetRatio, int nStages)
    {
        IsAnimatingStage = true;
        float startRatio = shownRatio;
        // t grows by frame time over stagePeriod, so the move lasts about stagePeriod seconds: 0.5
        // s at 60 fps is about 30 frames.
        for (float t = 0f; t < 1f; t += Time.deltaTime / stagePeriod)
        {
            shownRatio = Mathf.Lerp(startRatio, targetRatio, t);
            arrowUI.SetStageValue(shownRatio, nStages);
            yield return null;
        }
        // The loop can end before t reaches 1, so the exact target is drawn last.
        shownRatio = targetRatio;
        arrowUI.SetStageValue(targetRatio, nStages);
        IsAnimatingStage = false;
        stageCO = null;
    }

    public void PulseBlocked()
    {
        blockedIcon.SetActive(true);
        if (isActiveAndEnabled) StartCoroutine(PulseMaterialCO(blockedIcon, PulseColor.RED, PulseColor.NONE, 0f, 2, true));
    }
}
