/*
 * Places and shows or hides a detail sprite (such as a tool) on an animated creature, driven by
 * animation-swap events. An initialise call picks the male or female data container, walks its
 * baseFrom chain and merges the entries into a lookup keyed by animation choice. On each swap
 * event, the frame data for that choice picks an anchor (head, hand, over-head hand or plain
 * position), and the code moves and rotates the detail transform in pixel steps. Four flags decide
 * together whether every child SpriteRenderer is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class PipDetailAnimation : MonoBehaviour
{
    /// <summary>
    /// Holds one entry per animation choice. InitialiseSwapEvent rebuilds it each time.
    /// </summary>
    private Dictionary<AnimChoice, DetailAnimationData> datasDict = new Dictionary<AnimChoice, DetailAnimationData>();

    public bool verbose = false;
    public Transform detailTransform;
    public Ref<GameObject> detailTransformGo;
    public bool isUI;
    protected bool isMale;

    protected Vector2 JobOffset;
    public Vector2 CreatureOffset;
    
    /// <summary>
    /// Pixel offset of the pivot. It is added only when not in UI mode.
    /// </summary>
    private static Vector2 StaticPivotOffset = new Vector2(0, 7);

    public DetailAnimationDataContainer datasContainer_M;
    public DetailAnimationDataContainer datasContainer_F;
    /// <summary>
    /// For a non-UI detail with zero job and creature offsets this is (0, 7).
    /// </summary>
    protected Vector2 PixelOffset => (isUI ? Vector2.zero : StaticPivotOffset) + JobOffset + CreatureOffset;


    private Ref<SpriteRenderer> SpriteRendererRef;

    private bool showGraphics = true;

    public SpriteRenderer SpriteRenderer
    {
        get
        {
            // Fetches the component on first access and reuses it after that.
            if (SpriteRendererRef.isNull)
            {
                SpriteRendererRef.Set(GetComponent<SpriteRenderer>());
            }

            return SpriteRendererRef.reference;
        }
    }


    protected virtual int y_offset => 0;
    protected virtual float RELATIVE_DEPTH => -0.021f;
    /// <summary>
    /// One pixel in world units (1/64). Non-UI positions are scaled by it.
    /// </summary>
    protected static float PIXEL_STEP = 0.015625f;

    private SpriteSwapAnimator ssa;
    private AnimCursor animCursor;

    private Vector3 pCache = new Vector3();

    public void InitialiseSwap(Creature c, bool _isMale)
    {
        // Must be set before InitialiseSwapEvent, because the flag selects which container is
        // merged.
        isMale = _isMale;
        
        detailTransformGo.Set(detailTransform.gameObject);

        InitialiseSwapEvent(c);
    }

    public void InitialiseSwapEvent(Creature c) => InitialiseSwapEvent(c.ssAnimator, c.animCursor);

    public void InitialiseSwap(AnimCursor animCursor, bool _isMale)
    {
        isMale = _isMale;

        // There is no sprite swap animator here, so only the cursor registration can take effect.
        InitialiseSwapEvent(null, animCursor);
    }
    
    public void InitialiseSwap(SpriteSwapAnimator ssa, AnimCursor animCursor, bool _isMale)
    {
        isMale = _isMale;
        InitialiseSwapEvent(ssa, animCursor);
    }
    
    public void InitialiseSwapEvent(SpriteSwapAnimator ssa, AnimCursor animCursor)
    {
        this.ssa = ssa;
        this.animCursor = animCursor;
        // Cleared so that entries from a previous initialisation cannot remain.
        datasDict.Clear();

        // Build from the primer upward to supersede previous datas
        DetailAnimationDataContainer container = isMale ? datasContainer_M : datasContainer_F;

        List<DetailAnimationDataContainer> primer = new List<DetailAnimationDataContainer>();

        var con = container;
        primer.Add(con);

        // With a null container the primer holds one null, which the loop skips. The lookup stays
        // empty, so every swap hides the detail.
        if (con == null)
        {
            Debug.LogWarning($"Data container null on {name}", this);
        }
        else
        {
            // collapse upward into one container
            while (con.baseFrom != null)
            {
                con = con.baseFrom;
                primer.Add(con);
            }
        }

        // Reversing primer so we deal with the bottom of the container hierarchy first
        primer.Reverse();

        for (int i = 0; i < primer.Count; i++)
        {
            DetailAnimationDataContainer dataContainer = primer[i];
            if (dataContainer == null) continue;
            
            for (int iA = 0; iA < dataContainer.datas.Count; iA++)
            {
                var animationData = dataContainer.datas[iA];
                datasDict[animationData.animChoice] = animationData;
            }
        }

        // When inactive, the subscription is left to OnEnable.
        if (gameObject.activeInHierarchy) InitEvents();
    }

    public void InitEvents()
    {
        if (ssa != null)
        {
            // Removing before adding keeps a single subscription when both initialisation and
            // OnEnable call this.
            ssa.onAnimationSwap -= HandleSpriteSwap;
            ssa.onAnimationSwap += HandleSpriteSwap;
        }

        // The Contains check stops duplicate entries. OnDisable does not remove this from the
        // cursor list.
        if (animCursor != null && !animCursor.onAnimationSwapList.Contains(this))
            animCursor.onAnimationSwapList.Add(this);
    }

    public void OnEnable() => InitEvents();

    public void OnDisable()
    {
        if (ssa != null)
        {
            ssa.onAnimationSwap -= HandleSpriteSwap;
        }
    }

    public void HandleSpriteSwap(AnimChoice animChoice, int iFrame)
    {
        if (verbose)
    {
            Debug.LogError($"Sprite swap {name} hidden? {isHidden}", gameObject);
        }

        // This checks only the private hidden flag. While it is set, the position and internal
        // visibility stay frozen.
        if (isHidden) return;
        if (!isActiveAndEnabled) return;

        SetDataAnim(animChoice, iFrame);
    }

    private void SetDataAnim(AnimChoice animChoice, int iFrame)
    {
        DetailAnimationData data;
        // A choice without data hides the detail through the internal visibility flag.
        if (!datasDict.TryGetValue(animChoice, out data))
        {
            SetInternalVisible(false);
            return;
        }

        SetInternalVisible(true);

        // Redirects to another entry's frames, one level only. The indexer throws if that choice
        // is absent from the lookup.
        if (data.copyFromChoice != AnimChoice.NONE)
        {
            data = datasDict[data.copyFromChoice];
        }

        // Clamps to the last frame. For example, frame 5 with 3 frames becomes 2. An empty array
        // gives -1, which the catch below logs before returning.
        iFrame = Mathf.Min(iFrame, data.frameDatas.Length - 1);

        DetailAnimationFrameData detailFrameData;
        try
        {
            detailFrameData = data.frameDatas[iFrame];
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError($"animChoice: {animChoice}   iFrame: {iFrame} length {data.frameDatas.Length}");
            return;
        }

        // Ground and Absolute only reposition the detail and leave the rotation as it was.
        switch (detailFrameData.pos)
        {
            case DetailPos.Head:
                SetHead(detailFrameData.dX, detailFrameData.dY, detailFrameData.dir, detailFrameData.mirror);
                break;
            case DetailPos.Hand:
                SetHand(detailFrameData.dX, detailFrameData.dY, detailFrameData.dir, detailFrameData.mirror);
                break;
            case DetailPos.OverHeadHand:
                SetOverHeadHand(detailFrameData.dX, detailFrameData.dY, detailFrameData.dir, detailFrameData.mirror);
                break;
            case DetailPos.Ground:
                SetPos(detailFrameData.dX, detailFrameData.dY);
                break;
            case DetailPos.Absolute:
                SetPos(detailFrameData.dX, detailFrameData.dY);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected void SetHead(int nFront, int nUp, Direction dir = Direction.E, bool mirror = false)
    {
        SetInternalVisible(true);
        SetRotDirection(dir, mirror);
        // The head anchor sits 8 pixels up, with no forward shift.
        SetPos(nFront, 8 + nUp);
    }

    protected void SetHand(int nFront, int nUp, Direction dir = Direction.E, bool mirror = false)
    {
        SetInternalVisible(true);
        SetRotDirection(dir, mirror);
        // The hand anchor sits 10 pixels forward and 3 up.
        SetPos(10 + nFront, 3 + nUp);
    }

    protected void SetOverHeadHand(int nFront, int nUp, Direction dir = Direction.E, bool mirror = false)
    {
        SetInternalVisible(true);
        SetRotDirection(dir, mirror);
        // The over-head hand anchor sits 12 pixels up.
        SetPos(nFront, 12 + nUp);
    }

    private Vector3 DirToRotation(Direction dir)
    {
        // Each enum step turns 90° about z, starting at -90°. The value 1 gives 0°.
        return new Vector3(0f, 0f, ((int) dir) * 90f - 90f);
    }

    private void SetPos(int nFront, int nUp)
    {
        pCache = detailTransform.localPosition;
        // Example, non-UI: SetHead(2, 1) with zero offsets gives x=2 and y=9+7=16. With z=-0.021
        // and the 1/64 scale, the position becomes (0.03125, 0.25, -0.000328125).
        pCache.x = nFront + (isUI ? 0f : StaticPivotOffset.x) + JobOffset.x + CreatureOffset.x;
        pCache.y = nUp + y_offset + (isUI ? 0f : StaticPivotOffset.y) + JobOffset.y + CreatureOffset.y;
        pCache.z = RELATIVE_DEPTH;

        // UI positions stay in raw pixels, and so does their depth.
        if (!isUI)
            pCache *= PIXEL_STEP;

        if (GameVisualElement.CONTINUOUS_ALIGN_TO_VIEW)
        {
            // Added after scaling, so the shift is in world units.
            pCache += Vector3.forward * -0.01f;
        }

        detailTransform.localPosition = pCache;
    }

    private Direction currentDir = Direction.S;
    private bool currentMirror = false;

    private void SetRotDirection(Direction dir, bool mirror)
    {
        // Skips the transform write when nothing changed. Because the state starts as S and not
        // mirrored, a first call with those values also leaves the transform untouched.
        if (currentDir == dir && mirror == currentMirror) return;

        detailTransform.localEulerAngles = DirToRotation(dir);
        if (mirror)
        {
            // Mirroring adds 180° about y on top of the z rotation.
            detailTransform.localEulerAngles = new Vector3(0f, detailTransform.localEulerAngles.y + 180f, detailTransform.localEulerAngles.z);
        }

        currentDir = dir;
        currentMirror = mirror;
    }

    private bool setupRenderers = false;

    private SpriteRenderer[] renderers;

    private bool isRemoved;

    /// <summary>
    /// Recomputes the enabled state of every cached renderer from all four flags.
    /// </summary>
    private void CheckVisibility()
    {
        // The graphics show only when internally visible, not hidden, not removed and graphics are
        // allowed.
        bool showGraphics = isInternalVisible && !isHidden && !isRemoved && this.showGraphics;

        if (!setupRenderers)
        {
            setupRenderers = true;
            // Gathered once, including inactive children. Renderers added later are never toggled.
            renderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
        }

        if (!detailTransformGo.isSet)
            detailTransformGo.Set(detailTransform.gameObject);

        foreach (var spriteRenderer in renderers)
        {
            spriteRenderer.enabled = showGraphics;
        }
        
        if (verbose)
            Debug.Log($"{name} CheckVisibility visible: {showGraphics} hidden {isHidden} removed {isRemoved} internalVisible {isInternalVisible} showGraphics {this.showGraphics}");
    }

    private bool isHidden;
    private bool isInternalVisible = true;
    /// <summary>
    /// Leaves out internal visibility, unlike the check in CheckVisibility.
    /// </summary>
    public bool IsHidden => isHidden || isRemoved || !showGraphics;

    public void SetRemoved(bool choice)
    {
        isRemoved = choice;
        CheckVisibility();
    }

    public void SetShown(bool choice)
    {
        isHidden = !choice;
        CheckVisibility();
    }

    public void ShowGraphics(bool choice)
    {
        this.showGraphics = choice;
        CheckVisibility();
    }
    
    private void SetInternalVisible(bool choice)
    {
        isInternalVisible = choice;
        if(verbose) Debug.LogError($"Set internal visible {choice}");
        CheckVisibility();
    }
}

/// <summary>
/// Adds a tool sprite animation whose offset and frames come from a job definition.
/// </summary>
public class ToolAnimation : PipDetailAnimation
{
    public SpriteSwapAnimation ssaTool;
    JobDefinition jobDefinition = null;


    public void SetToolFor(JobDefinition jobDefinition)
    {
        this.jobDefinition = jobDefinition;

        // A null job leaves the previous offset in place.
        if (ObjectUtils.NotNull(jobDefinition)) this.JobOffset = jobDefinition.toolOffset;

        // The tool animates between two frames only when the alternate sprite exists. Otherwise
        // its animation is switched off.
        if (ObjectUtils.NotNull(jobDefinition) && jobDefinition.toolSpriteA1 != null)
        {
            ssaTool.frames = new Sprite[] { jobDefinition.toolSprite, jobDefinition.toolSpriteA1 };
            ssaTool.EnableAnim(true);
        }
        else
        {
            ssaTool.EnableAnim(false);
        }
    }
}
