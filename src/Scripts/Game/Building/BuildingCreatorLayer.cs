/*
 * One editable layer of a building rig, holding the sprites, motion and optional and show settings
 * that BuildingCreator copies into a piece. OnValidate fills Frames if empty, shows the first
 * frame and renames the object from its sibling order and settings. Update previews the layer by
 * shifting its child renderer by Anim on a sine wave and placing it in depth. Every 10 seconds it
 * steps to the next variant and frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BuildingCreatorLayer : MonoBehaviour
{
    public Sprite[] Frames;
    public Sprite[] Variants;
    public PixelAnim pixelAnim;
    public Vector2Int Anim;
    public Vector2Int AnimPhase;
    public Vector2Int DeltaOffset;
    public Vector2Int PosTolerance;
    public bool Flat; // lay down and face east for water
    public int Depth;
    public bool WindAffected;
    public int OptionalIndex;
    public BuildingPiece.ShowType Show;

    public int OptionalSequentialIndex;
    public int OptionalN;

    private bool _grayOut;
    /// <summary>
    /// Multiplying white by 0.5 halves every channel including alpha, so grayed layers look dim and
    /// half transparent.
    /// </summary>
    public bool GrayOut
    {
        get
        {
            return _grayOut;
        }
        set
        {
            _grayOut = value;
            GetComponentInChildren<SpriteRenderer>().color = Color.white * (_grayOut ? 0.5f : 1f);
        }
    }
    
    /// <summary>
    /// Local position in pixels; BuildingCreator truncates it to whole pixels.
    /// </summary>
    public Vector2 Offset
    {
        get
        {
            return ViewGrid.WorldToPixel(transform.localPosition);
        }
    }

    public void OnValidate()
    {
        SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
        // An empty Frames is seeded from the renderer's sprite, or from SpriteSwapAnimation frames
        // when that component exists.
        if (!Frames.HasElements())
        {
            Frames = new Sprite[1];
            Frames[0] = sr.sprite;
            SpriteSwapAnimation anim = GetComponent<SpriteSwapAnimation>();
            if (anim != null)
            {
                Frames = anim.frames;
            }
        }

        sr.sprite = Frames[0];

        int order = transform.GetSiblingIndex();
        // For example, the third child with sprite "roof", optional group 2 and Show Built becomes
        // "L2_roof_opt2_Built".
        name = $"L{order}_{sr.sprite.name}";
        if (OptionalIndex > 0)
        {
            name += "_opt" + OptionalIndex;
        }

        if (Show != default)
        {
            name += $"_{Show}";
        }
    }

    public int AnimPeriod = 1;

    /// <summary>
    /// Positive half the time; with AnimPeriod 1 the sign flips about every 0.31 seconds.
    /// </summary>
    float Sine => Mathf.Sin(Time.realtimeSinceStartup / AnimPeriod * 10);
    public float time;
    public void Update()
    {
        time += Time.unscaledDeltaTime;
        if (sr == null)
        {
            sr = GetComponentInChildren<SpriteRenderer>();
        }
        
        Vector3 offset = Vector3.zero;
        if (Sine > 0)
        {
            offset.x += Anim.x;
            offset.y += Anim.y;
        }
        
        // z uses Depth at -0.01 per step and subtracts the layer's own z before the vector goes
        // through PixelToWorld.
        offset.z = (Depth * -0.01f) - transform.localPosition.z;
        sr.transform.localPosition = ViewGrid.PixelToWorld(offset);

        // Sprite cycling runs once per 10 seconds of unscaled time.
        if (time < 10f)
        {
            return;
        }
        time = 0f;
        
        if (Variants != null && Variants.Length > 1)
        {
            variantIndex++;
            if (variantIndex >= Variants.Length)
            {
                variantIndex = 0;
            }
            sr.sprite = Variants[variantIndex];
        }
        // When both arrays hold several sprites, the frame runs last and wins.
        if (Frames != null && Frames.Length > 1)
        {
            frameIndex++;
            if (frameIndex >= Frames.Length)
            {
                frameIndex = 0;
            }
            sr.sprite = Frames[frameIndex];
        }
    }

    private SpriteRenderer sr;
    private int variantIndex;
    private int frameIndex;
}
