using UnityEngine;

/// <summary>
/// An animated tile drawn in layers of colour (the terrain's base colour, its detail colour...): colours are set
/// per layer and given to the layers' sprites when applied.
/// </summary>
public class ColorizedTile : MonoBehaviour
{
    /// <summary> The sprites of each colour layer, in layer order. </summary>
    public SpriteRenderer[] layers;
    public Color[] colors = new Color[0];

    /// <summary> Sets the colour of a layer; with apply, all the layers' colours go to their sprites. </summary>
    public void SetColor(Color color, int layer, bool apply = false)
    {
        if (colors.Length <= layer) System.Array.Resize(ref colors, layer + 1);
        colors[layer] = color;
        if (apply) Apply();
    }

    public void Apply()
    {
        for (int i = 0; i < layers.Length && i < colors.Length; i++)
        {
            layers[i].color = colors[i];
        }
    }
}
