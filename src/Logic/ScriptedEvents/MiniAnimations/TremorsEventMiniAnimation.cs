using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Will shake the camera.
/// </summary>
public class TremorsEventMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     The maximum duration of the tremble effect.
    /// </summary>
    public float duration = 1f;

    /// <summary>
    ///     The maximum amplitude of the camera shake.
    /// </summary>
    public float range = 0.2f;

    /// <summary>
    ///     The delay between the camera jolts.
    /// </summary>
    private readonly float shakeDelay = 0.05f;

    /// <summary>
    ///     Whether the animation should wait till the end of the
    ///     shaking before terminating itself.
    /// </summary>
    public bool waitForEnd = true;

    /// <summary>
    ///     The position of the camera at the beginning of the animation.
    /// </summary>
    private Vector3 startCameraPos;

    //------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        startCameraPos = Game.I.MainCamera.transform.position;

        if (waitForEnd && !TConfig.I.SuperFastPassTurn_RemoveWaits)
            yield return ShakeScreen(range);
        else StartCoroutine(ShakeScreen(range));
    }

    public IEnumerator ShakeScreen(float range)
    {
        if (OConfig.Instance.disableTrembles)
            yield break;

        var t = 0f;

        Game.I.cameraZoomer.PauseFollowing();

        while (t < duration)
        {
            Game.I.MainCamera.transform.position = ViewGrid.Align(startCameraPos +
                                                                  new Vector3(
                                                                      CRandom.I.Float(-range, range),
                                                                      CRandom.I.Float(-range, range)), true);

            yield return new WaitForSecondsRealtime(shakeDelay);

            t += shakeDelay;
        }

        Time.timeScale = Game.debugTimeScale;

        Game.I.cameraZoomer.PausedFollow = false;

        Game.I.MainCamera.transform.position = startCameraPos;
    }
}
