/*
 * Calls CloseSiparioOn on the special scene, waits five seconds, jumps the camera to the elder,
 * calls OpenSiparioOn on the elder and waits five more seconds. CameraToSpecialSceneMiniAnim runs
 * the same steps in reverse.
 */
using Cat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraToMainGameMiniAnim : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        var specialScene = FindObjectOfType<SpecialScene>();

        yield return Game.I.GameCutscenesHandler.CloseSiparioOn(specialScene.transform);

        yield return new WaitForSeconds(5);

        CameraMover.Instance.ForcePos(Game.I.elder.tr.position);

        yield return Game.I.GameCutscenesHandler.OpenSiparioOn(Game.I.elder.tr);

        yield return new WaitForSeconds(5);
    }
}
