using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Shows the sky: tints the background sky color, optionally moves
///     the camera up and shows a sky object and clouds.
/// </summary>
public class ShowSkyMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     Which object to display.
    /// </summary>
    public SkyObjectType skyObjectType;

    /// <summary>
    ///     Which sky pano to use.
    /// </summary>
    public BackSky.Choice backSkyChoice;

    /// <summary>
    ///     The tint color of the sky.
    /// </summary>
    public Color backSkyColor;

    /// <summary>
    ///     An optional sound effect to play.
    /// </summary>
    public AudioClipContainer sfx;

    /// <summary>
    ///     Should add the clouds?
    /// </summary>
    public bool withClouds;

    //----------------------------------------------------------------------------------

    [Header("Options")]
    public bool changeSkyColor = true;
    public bool moveUp = true;
    public bool showObject = true;

    //----------------------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        if (changeSkyColor)
            Game.I.skyScreen.backSky.SetColor(backSkyColor);

        if (moveUp)
            Game.I.cameraIntroController.MoveToSky(false);

        if (showObject)
            Game.I.skyScreen.ShowSkyObject(skyObjectType);

        if (withClouds)
            Game.I.skyScreen.ShowClouds(withClouds);

        if (moveUp)
            yield return new WaitForSeconds(1.5f);

        data.PlaySFX(sfx, false);
    }
}
