/*
 * Parameter holders that push their stored values into mini-animation components under a
 * StartSequenceGeneralAnimation, so one shared animation setup can be reused with different skies,
 * colours, jobs or effects. Each subclass's Apply looks up its component types under the ssga and
 * overwrites their fields; where a type is looked up as an array, finding none changes nothing for
 * that type.
 */
using UnityEngine;

public class AgeCopiedPars : CopiedPars
{
    public SkyObjectType SkyObjectType;
    public BackSky.Choice BackSkyChoice;
    public Gradient Gradient;
    public SideMistsController.SideMistsData SideMistsData;
    public SideMistsController.SideMistsType SideMistsType;

    public override void Apply(StartSequenceGeneralAnimation ssga)
    {
        // Only the first ShowSkyMiniAnimation found receives the sky settings, and one must exist;
        // every particle and side-mist component found gets the gradient and mist settings.
        var showSky = ssga.GetComponentInChildren<ShowSkyMiniAnimation>();
        showSky.skyObjectType = SkyObjectType;
        showSky.backSkyChoice = BackSkyChoice;
        // The default lookup skips components on inactive objects, so those keep their own values.
        var basicParticlesParams = ssga.GetComponentsInChildren<FXBasicParticlesParams>();
        foreach (var part in basicParticlesParams)
        {
            part.gradient = Gradient;
        }
        var sideMistsParams = ssga.GetComponentsInChildren<SideMistsMiniAnimation>();
        foreach (var sideMists in sideMistsParams)
        {
            sideMists.customSideMistsData = SideMistsData;
            sideMists.sideMistsType = SideMistsType;
        }
    }
}

public class CloudyCopiedPars : CopiedPars
{
    public Color CloudsColor;

    public override void Apply(StartSequenceGeneralAnimation ssga)
    {
        var sideMistsParams = ssga.GetComponentsInChildren<SideMistsMiniAnimation>();
        foreach (var sideMists in sideMistsParams)
        {
            sideMists.color = CloudsColor;
        }
    }
}

public abstract class CopiedPars : MonoBehaviour
{
    /// <summary>
    /// Called with the animation whose children are to be reconfigured; the implementations here
    /// only write fields and start nothing.
    /// </summary>
    public abstract void Apply(StartSequenceGeneralAnimation ssga);
}


public class DuelPieceCopiedPars : CopiedPars
{
    public JobDefinition JobDefinition;

    public override void Apply(StartSequenceGeneralAnimation ssga)
    {
        var setToolHatParams = ssga.GetComponentsInChildren<SetToolHatMiniAnimation>();
        foreach (var toolHat in setToolHatParams)
        {
            toolHat.jobDefinition = JobDefinition;
        }
    }
}

public class MurderPieceCopiedPars : CopiedPars
{
    public JobDefinition JobDefinition;
    public GameObject specificFXPrefab;

    public override void Apply(StartSequenceGeneralAnimation ssga)
    {
        var setToolHatParams = ssga.GetComponentsInChildren<SetToolHatMiniAnimation>();
        foreach (var toolHat in setToolHatParams)
        {
            toolHat.jobDefinition = JobDefinition;
        }
        // Besides setting the job on every tool-hat mini, the murder variant also sets the effect
        // prefab on every parameterized FX mini.
        var xPartParams = ssga.GetComponentsInChildren<ParameterizedFXMiniAnimation>();
        foreach (var xPart in xPartParams)
        {
            xPart.specificFXPrefab = specificFXPrefab;
        }
    }
}
public class StopAndMorphCopiedPars : CopiedPars
{
    public Color CloudsColor;

    public override void Apply(StartSequenceGeneralAnimation ssga)
    {
        var sideMistsParams = ssga.GetComponentsInChildren<SideMistsMiniAnimation>();
        foreach (var sideMists in sideMistsParams)
        {
            sideMists.color = CloudsColor;
        }
    }
}
