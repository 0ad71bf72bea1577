/*
 * Sets or clears a temporary state icon on the first target, whether it is a map terrain or a
 * building, then refreshes that target's warning display so the change shows. The whole change
 * happens at once, in the same frame the coroutine starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Show a sprite on the target (terrain or building).
/// </summary>
public class ShowTargetMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    /// If true, we remove the sprite.
    /// </summary>
    public bool revert;

    /// <summary>
    /// Sprite to show.
    /// </summary>
    public Sprite icon;
    
    //---------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, 
        List<GameWorldElement> targets, SSGAData data)
    {
        // Only targets[0] is used; any other targets in the list are left untouched.
        var mapTerrain = targets[0] as MapTerrain;

        if (mapTerrain != null)
        {
            if (revert)
            {
                mapTerrain.InfoUI.TemporaryStateIcon.Unset();
            }
            else
            {
                mapTerrain.InfoUI.TemporaryStateIcon.Set(icon);
            }
            // The refresh runs after both setting and clearing, so the terrain warning display
            // matches the new state.
            mapTerrain.InfoUI.RefreshTempWarning();
        }
        else
        {
            // A target that is neither terrain nor building is left unchanged.
            var building = targets[0] as Building;

            if (building != null)
            {
                if (revert)
                {
                    // Clearing is done by assigning null; the sprite in icon is ignored in this
                    // case.
                    building.TemporaryStateIcon = null;
                }
                else
                {
                    building.TemporaryStateIcon = icon;
                }
                // The warning signs are rechecked after the icon changes, whichever way it
                // changed.
                building.feedback.CheckShowWarningSigns();
            }
        }

        yield break;
    }
}
