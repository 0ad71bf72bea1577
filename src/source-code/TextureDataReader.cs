using System.Collections.Generic;
using UnityEngine;

public static class TextureDataReader
{
    /// <summary>
    /// Every non transparent pixel of the texture, tagged by its colour, at its position in pixels from the
    /// texture's centre (the sprites' pivot)
    /// </summary>
    public static IEnumerable<TaggedPixelData> ReadTextureData(Texture2D texture)
    {
        Color32[] pixels = texture.GetPixels32();
        int w = texture.width, h = texture.height;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                Color32 c = pixels[y * w + x];
                if (c.a == 0) continue;
                yield return new TaggedPixelData(TaggedPixelData.ColToHash(c.r, c.g, c.b, c.a),
                    new Vector2(x - w / 2, y - h / 2));
            }
    }
}
