/*
 * Calls CloseSiparioOn on the elder, waits five seconds, jumps the camera to the special scene,
 * calls OpenSiparioOn there and waits five more seconds. This is the reverse of
 * CameraToMainGameMiniAnim.
 */
using Cat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraToSpecialSceneMiniAnim : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        var specialScene = FindObjectOfType<SpecialScene>();

        yield return Game.I.GameCutscenesHandler.CloseSiparioOn(Game.I.elder.tr);

        yield return new WaitForSeconds(5);

        CameraMover.Instance.ForcePos(specialScene.transform.position);

        yield return Game.I.GameCutscenesHandler.OpenSiparioOn(specialScene.transform);

        yield return new WaitForSeconds(5);
    }
}
