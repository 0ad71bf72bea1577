/*
 * Snaps positions to a pixel grid of 64 pixels per world unit and converts between world units and
 * whole pixels. Align and AlignWorld both go to single-pixel snapping, with or without a
 * half-pixel offset; coarser helpers snap to multi-pixel steps. Only x and y are snapped, except
 * in AlignParticles.
 */
using UnityEngine;

public class ViewGrid : MonoBehaviour
{
    /// <summary>
    /// One pixel is 1/64 = 0.015625 world units.
    /// </summary>
    public const float PIXEL = 1 / 64f;

    public static float ONE_STEP = 0.5f;
    /// <summary>
    /// From ONE_STEP 0.5 these are 0.25, 0.125, 0.0625 and 0.03125, that is 16, 8, 4 and 2 pixels.
    /// They are computed once at type initialisation, so later changes to ONE_STEP do not update
    /// them.
    /// </summary>
    public static float ALIGNMENT_RESOLUTION_16X = ONE_STEP / 2f;
    public static float ALIGNMENT_RESOLUTION_8X = ONE_STEP / 4f;
    public static float ALIGNMENT_RESOLUTION_4X = ONE_STEP / 8f;
    public static float ALIGNMENT_RESOLUTION_2X = ONE_STEP / 16f;
	public const float ALIGNMENT_RESOLUTION_1X = 1 / 64f;

	public static Vector3 Align(Vector3 v, bool addHalf = true)
	{
		return Align1x(v, addHalf);
	}
	public static Vector3 AlignWorld(Vector3 v)
	{
		return Align(v, false);
	}

	public static Vector3 AlignParticles(Vector3 v)
	{
		bool addHalf = false;
		// addHalf is fixed to false, and z is snapped too: 0.02 / 0.015625 = 1.28 rounds to 1,
		// giving 0.015625.
		v.x = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.x / 0.015625f) * 0.015625f;
		v.y = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.y / 0.015625f) * 0.015625f;
		v.z = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.z / 0.015625f) * 0.015625f;
		return v;
	}

	protected static Vector3 Align4x(Vector3 v, bool addHalf = true)
    {
        // Snaps to a 4-pixel step, but the optional offset is half of one pixel, not half a step.
        v.x = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.x / ALIGNMENT_RESOLUTION_4X) * ALIGNMENT_RESOLUTION_4X;
        v.y = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.y / ALIGNMENT_RESOLUTION_4X) * ALIGNMENT_RESOLUTION_4X;
        return v;
    }

    protected static Vector3 Align2x(Vector3 v, bool addHalf = true)
    {
        v.x = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.x / ALIGNMENT_RESOLUTION_2X) * ALIGNMENT_RESOLUTION_2X;
        v.y = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.y / ALIGNMENT_RESOLUTION_2X) * ALIGNMENT_RESOLUTION_2X;
        return v;
    }

    protected static Vector3 Align1x(Vector3 v, bool addHalf = true)
    {
		// With addHalf, 0.1 / 0.015625 = 6.4 rounds to 6, giving 0.09375 + 0.0078125 = 0.1015625;
		// z is left unchanged.
		v.x = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.x / ALIGNMENT_RESOLUTION_1X) * ALIGNMENT_RESOLUTION_1X;
		v.y = (addHalf ? ALIGNMENT_RESOLUTION_1X / 2 : 0) + Cat.Math.Round(v.y / ALIGNMENT_RESOLUTION_1X) * ALIGNMENT_RESOLUTION_1X;

        return v;
    }

    public static Vector3 AlignUI(Vector3 v, bool addHalf = true)
    {
        // Snaps to whole units, optionally offset by 0.5.
        v.x = (addHalf ? 0.5f : 0) + Cat.Math.Round(v.x);
        v.y = (addHalf ? 0.5f : 0) + Cat.Math.Round(v.y);
        return v;
    }

    public static Vector2 WorldToPixel(Vector2 w)
    {
        Vector2 px = w;
        px /= PIXEL;

        // Rounds to whole pixels, so PixelToWorld(WorldToPixel(w)) returns w snapped to the pixel
        // grid.
        px.x = Cat.Math.Round(px.x);
        px.y = Cat.Math.Round(px.y);
        return px;
    }

    public static Vector2 PixelToWorld(Vector2 p)
    {
        return p * PIXEL;
    }

    public static Vector3 PixelToWorld(Vector3 p)
    {
        // Scales only x and y; z passes through unchanged.
        return new Vector3(p.x * PIXEL, p.y * PIXEL, p.z);
    }

    public static int WorldToPixel(float f)
    {
        int px = Cat.Math.Round(f / PIXEL);
        return px;
    }

    public static float PixelToWorld(int f)
    {
        return f * PIXEL;
    }
}
