/*
 * Drives a terrain selection marker with two layers. The buildability overlay uses one fixed
 * sprite per state. The main highlight is an animated frame set, picked by goodness or tinted with
 * an explicit colour. Initialise must run first, because it records the tiled size that every
 * later sprite swap reapplies. Reachability is only stored here as a flag.
 */
#region

using System;
using UnityEngine;

#endregion

public class TerrainSelection : MonoBehaviour {
    #region Public Fields

    public Sprite[]                goodSprites;
    public Sprite[]                neutralSprites;
    public Sprite[]                badSprites;
    public Sprite[]                whiteSprites;

    public SpriteRenderer          reachability;
    public SpriteRenderer          buildability;
    public SpriteRenderer          spriteRenderer;
    public SpriteSwapAnimation     ssAnimation;

    public Sprite                  unbuildableSprite;
    public Sprite                  buildableGoodSprite;
    public Sprite                  buildableSprite;
    public Sprite                  upgradeSprite;

    #endregion
    #region Non-Public Fields

    /// <summary>
    /// Stays zero unless the renderer was Tiled or Sliced at Initialise; SetSprites writes it back
    /// each time, so new frames keep that size.
    /// </summary>
    private                 Vector2       tiledSize;

    #endregion

    public bool isReachable;

    public TerrainSelectionState BuildabilityState;

    #region Public Methods

    public void Initialise() {
        if (spriteRenderer.drawMode == SpriteDrawMode.Tiled ||
            spriteRenderer.drawMode == SpriteDrawMode.Sliced) {
            tiledSize = spriteRenderer.size;
        }

        SetNone();
    }

    /// <summary>
    /// Only records the flag; the reachability renderer is not changed here.
    /// </summary>
    public void SetReachability(bool choice) {
        isReachable = choice;
    }

    /// <summary>
    /// Only None and the four build states are accepted; any other value, such as Good, throws.
    /// </summary>
    public void SetBuildability(TerrainSelectionState state) {
        BuildabilityState = state;
        switch (state) {
            case TerrainSelectionState.None:
                buildability.enabled = false;
                break;
            case TerrainSelectionState.Unbuildable:
                buildability.enabled = true;
                buildability.sprite  = unbuildableSprite;
                break;
            case TerrainSelectionState.Buildable:
                buildability.enabled = true;
                buildability.sprite  = buildableSprite;
                break;
            case TerrainSelectionState.BuildableGood:
                buildability.enabled = true;
                buildability.sprite  = buildableGoodSprite;
                break;
            case TerrainSelectionState.Upgrade:
                buildability.enabled = true;
                buildability.sprite  = upgradeSprite;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    /// <summary>
    /// The tint is reset to white first, so a colour set by the other overload does not linger.
    /// </summary>
    public void SetGoodness(TerrainSelectionState state) {
        spriteRenderer.color = Color.white;

        switch (state) {
            case TerrainSelectionState.None:
                SetNone();
                break;
            case TerrainSelectionState.Neutral:
                SetSprites(neutralSprites);
                break;
            case TerrainSelectionState.White:
                SetSprites(whiteSprites);
                break;
            case TerrainSelectionState.Good:
                SetSprites(goodSprites);
                break;
            case TerrainSelectionState.Bad:
                SetSprites(badSprites);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    /// <summary>
    /// Uses the white frames, so the tint produces the given colour itself.
    /// </summary>
    public void SetGoodness(Color color) {
        SetSprites(whiteSprites);
        spriteRenderer.color = color;
    }

    #endregion

    #region Non-Public Methods

    private void SetNone() {
        // When the marker is already hidden, the redundant animation disable is skipped.
        if (spriteRenderer.enabled == false) return;

        spriteRenderer.enabled = false;
        ssAnimation.DisableAnimation();
    }

    /// <summary>
    /// The array must hold at least one sprite; the first is shown immediately while the animation
    /// cycles through all of them.
    /// </summary>
    private void SetSprites(Sprite[] sprites) {
        spriteRenderer.enabled = true;
        ssAnimation.EnableAnimation();

        spriteRenderer.sprite  = sprites[0];
        ssAnimation.frames     = sprites;
        spriteRenderer.size    = tiledSize;
    }

    #endregion
}
