using System;
using UnityEngine;

/// <summary>
/// Keeps the smooth (unsnapped) position of a transform and puts the transform itself on the pixel grid,
/// so that moving things don't shimmer between pixels.
/// </summary>
public class PixelTransform : MonoBehaviour
{
    public static bool HALF_PIXEL_ON_SNAP = false;

    [NonSerialized] public Vector3 smoothPos;
    [NonSerialized] public Vector3 smoothLocalPos;
    [NonSerialized] private bool initialised;

    void Awake()
    {
        InitFromTransform();
    }

    public void InitFromTransform()
    {
        smoothPos = transform.position;
        smoothLocalPos = transform.localPosition;
        initialised = true;
    }

    public void SetPos(Vector3 p, bool moving = false)
    {
        transform.position = ViewGrid.Align(p, HALF_PIXEL_ON_SNAP);
        // A still element sits on its pixel; a moving one keeps the fraction for the next step.
        smoothPos = moving ? p : transform.position;
        smoothLocalPos = transform.parent == null ? smoothPos : transform.parent.InverseTransformPoint(smoothPos);
        initialised = true;
    }

    public void SetLocalPos(Vector3 p, bool moving = false)
    {
        transform.localPosition = ViewGrid.Align(p, HALF_PIXEL_ON_SNAP);
        smoothLocalPos = moving ? p : transform.localPosition;
        smoothPos = transform.parent == null ? smoothLocalPos : transform.parent.TransformPoint(smoothLocalPos);
        initialised = true;
    }

    public Vector3 SmoothPos => initialised ? smoothPos : transform.position;
    public Vector3 SmoothLocalPos => initialised ? smoothLocalPos : transform.localPosition;

    /// <summary> Places a layer on the grid: pixel-aligned, with the depth of its row, moved forward by its pixel depth. </summary>
    public static void SetOnGridPosST(GameObject go, Vector3 p, int pxDepth)
    {
        p = Grid.FixPosDepthOnGridST(p);
        p.z -= pxDepth * Grid.DEPTH_PER_PIXEL;
        go.GetOrAddComponent<PixelTransform>().SetPos(p);
    }

    public static void SetLocalPosST(GameObject go, Vector3 p)
    {
        go.GetOrAddComponent<PixelTransform>().SetLocalPos(p);
    }
}
