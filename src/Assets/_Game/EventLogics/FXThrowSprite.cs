/*
 * Throws a sprite along an arc from one target to another, both resolved from the latest data of
 * the enclosing start-sequence animation. UpdateParameters copies the timing, picks the sprite and
 * endpoints, then starts AnimateCO, which shows the element, runs the shared parabolic tween and
 * destroys the effect.
 */
using System.Collections;
using UnityEngine;

public class FXThrowSprite : ParameterizedFX
{
    Transform fromTr;
    Transform toTr;
    int offsetY = 0;
    public GameVisualElement movingElement;
    float period = 0.25f;
    float height = 0.05f;

    public override void UpdateParameters(GameObject parametersGo)
    {
        FXThrowSpriteParams pars = parametersGo.GetComponent<FXThrowSpriteParams>();
        period = pars.period;
        height = pars.height;
        offsetY = pars.offsetY;
        // LatestData comes from a StartSequenceGeneralAnimation above the parameter object; the
        // indexes below must fall within its lists.
        SSGAData data = parametersGo.GetComponentInParent<StartSequenceGeneralAnimation>().LatestData;
        SpriteRenderer renderer = movingElement.GetComponent<SpriteRenderer>();
        renderer.color = Color.white;
        if (pars.fromIsCreatures)
        {
            fromTr = data.selectedCreatures[pars.fromTargetIndex].transform;
        }
        else
        {
            fromTr = data.currentTargets[pars.fromTargetIndex].transform;
        }
        if (pars.toIsCreatures)
        {
            toTr = data.selectedCreatures[pars.toTargetIndex].transform;
        }
        else
        {
            toTr = data.currentTargets[pars.toTargetIndex].transform;
        }
        // A shared target overrides whichever destination was chosen above.
        if (pars.toSharedTarget)
        {
            toTr = data.sharedTargetGO.transform;
        }
        if (pars.usePipHeldResource)
        {
            renderer.sprite = data.selectedCreatures[pars.fromTargetIndex].FirstTransportedResource.sprite;
        }
        else if (pars.useSprite != null)
        {
            renderer.sprite = pars.useSprite;
        }

        // Hidden here and shown again when AnimateCO begins.
        movingElement.SetActive(false);
        StartCoroutine(AnimateCO());
    }

    public IEnumerator AnimateCO()
    {
        movingElement.SetActive(true);
        yield return AnimateParabolicCO(movingElement, period, height, offsetY, () => fromTr.position, () => toTr.position);
        CleanDestroy(true);
    }

    /// <summary>
    /// Static so other effects can reuse the arc. t rises by deltaTime/period and is clamped to 1,
    /// so a 0.25 s period at 60 fps takes about 15 frames and ends exactly on the target. Endpoints
    /// are re-read every frame, so moving targets are followed; the lift sin(tπ)·height is zero at
    /// both ends and peaks at t = 0.5, on top of a constant pixel offset.
    /// </summary>
    public static IEnumerator AnimateParabolicCO(GameVisualElement element, float period, float height, int offsetY, System.Func<Vector3> from, System.Func<Vector3> to)
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / period;
            t = Mathf.Clamp01(t);
            float y = Mathf.Sin(t * Mathf.PI) * height + ViewGrid.PixelToWorld(offsetY);
            Vector3 pos = Vector3.Lerp(from(), to(), t);
            pos.y += y;
            element.SetPos(pos, true);
            yield return null;
        }
    }


}
