using UnityEngine;

/// <summary>
/// A prop standing in the world (on a terrain), registered with the WorldPropsHandler: it sits on the pixel grid
/// with the depth of its row, and may sway with the sea's waves.
/// </summary>
public class WorldProp : MonoBehaviour
{
    /// <summary> Whether the prop moves with the sea's waves. </summary>
    public bool Wavy;
    /// <summary> Pixels the prop stands in front of its row. </summary>
    public int pixelDepth;

    public void InitPosition()
    {
        PixelTransform.SetOnGridPosST(gameObject, transform.position, pixelDepth);
    }
}
