/*
 * Configures a wave: shows the whale only when requested, sets the wave curve's height, and
 * staggers every child SineMove by its world x, so x = 5 gives phase 1.
 */
using UnityEngine;

public class FXWaterWave : ParameterizedFX
{
    FXWaterWaveParams pars;

    public MoveCurve waveMoveCurve;
    public GameObject whaleGo;


    public override void UpdateParameters(GameObject parametersGo)
    {
        pars = parametersGo.GetComponent<FXWaterWaveParams>();

        whaleGo.SetActive(pars.withWhale);

        waveMoveCurve.direction = Vector3.up * pars.maxHeight;

        foreach (SineMove sineMove in gameObject.GetComponentsInChildren<SineMove>())
        {
            sineMove.phase = sineMove.transform.position.x * 0.2f;
        }
    }
}
