/*
 * Drives a decorative building in a cutscene. It cycles through the CutsceneBuildingParams
 * components on the same object, and each step switches sprite animation and smoke on or off for
 * its set duration. Awake loads the building definition, collects the steps and applies the first.
 * Update advances and wraps around the sequence.
 */
using UnityEngine;

public class CutsceneBuilding : GameWorldElement
{
    [Header("Parameters")]
    public BuildingDefinition buildingDef;

    private CutsceneBuildingParams[] cutsceneParams;
    private int currentParamsIndex;

    public ParticleSystem smokePS;

    public BuildingCompositeSprite BuildingCompositeSprite;
    private float loopDuration;
    private CutsceneBuildingParams[] CutsceneBuildingParams;
    private BuildingDefinition currentDefinition;
    private BuildingSpriteFeedback buildingSpriteFeedback;



    private void Awake()
    {
        SetDefinition(buildingDef);
        // Only parameter components on this same GameObject are used, in the order GetComponents
        // returns them.
        cutsceneParams = GetComponents<CutsceneBuildingParams>();
        currentParamsIndex = 0;
        if (cutsceneParams.Length != 0)
        {
            SetParameters(cutsceneParams[currentParamsIndex]);
        }
        SetPos(transform.position, false);
    }

    private void Update()
    {
        // Worked example: with durations 1 and 2, the second step starts just after 1 second and
        // the first returns just after 2 more seconds. Overshoot is discarded when the timer
        // resets.
        if (cutsceneParams.Length != 0)
        {
            loopDuration += Time.deltaTime;
            if (loopDuration > cutsceneParams[currentParamsIndex].duration)
            {
                loopDuration = 0f;
                currentParamsIndex++;
                if (currentParamsIndex == cutsceneParams.Length)
                {
                    currentParamsIndex = 0;
                }
                SetParameters(cutsceneParams[currentParamsIndex]);
            }
        }
    }

    private void SetParameters(CutsceneBuildingParams cutsceneParams)
    {
        if (cutsceneParams.animated)
        {
            this.BuildingCompositeSprite.EnableAnim(true,false);
        }
        else
        {
            this.BuildingCompositeSprite.EnableAnim(false, false);
        }
        // Smoke plays only when a step is both activated and animated, and it stops otherwise.
        if (cutsceneParams.activated && cutsceneParams.animated)
        {
            if (smokePS)
            {
                smokePS.Play();
            }
        }
        else if (smokePS)
        {
            smokePS.Stop();
        }
    }

    public void SetDefinition(BuildingDefinition definition)
    {
        currentDefinition = definition;
        BuildingCompositeSprite.LoadDefinition(definition,false,false,0);
    }
}
