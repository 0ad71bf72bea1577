/*
 * Side wind particles: each frame, three layers switch on when the absolute wind force reaches
 * their threshold. UpdateParameters places the emitter 20 units along -z from the grid's left
 * border and turns the pivot toward the source side.
 */
using UnityEngine;

public class FXWindSide : FXBasicParticles
{
    public GameObject sidePivot;

    public float LeafThreshold;
    public float WindThreshold;
    public float DustThreshold;

    public ParticleSystem LeafParticles;
    public ParticleSystem WindParticles;
    public ParticleSystem DustParticles;

    void Update()
    {
        // Because the absolute value is used, direction does not matter: a force of -3 with
        // thresholds 1, 2 and 4 shows leaf and wind but not dust.
        float force = Mathf.Abs(Game.I.WindHandler.WindForce);
        LeafParticles.SetActive(force >= LeafThreshold);
        WindParticles.SetActive(force >= WindThreshold);
        DustParticles.SetActive(force >= DustThreshold);
    }

    public override void UpdateParameters(GameObject parametersGo)
    {
        base.UpdateParameters(parametersGo);
        FXWindSideParams pars = parametersGo.GetComponent<FXWindSideParams>();
        ParticleSystem.ShapeModule shapeModule = ps.shape;
        Vector3 behind = Vector3.back * 20;
        ps.transform.localPosition = Game.I.grid.LEFT_BORDER_VECTOR + behind;

        // Only E and W are handled; any other direction leaves the pivot and shape as the prefab
        // set them.
        switch (pars.sourceDirection)
        {
            case Direction.E:
                sidePivot.transform.localEulerAngles = new Vector3(0, 0, 180);
                shapeModule.scale = new Vector3(1, 8, 1);
                break;
            case Direction.W:
                sidePivot.transform.localEulerAngles = new Vector3(0, 0, 0);
                shapeModule.scale = new Vector3(1, 8, 1);
                break;
        }
    }


}
