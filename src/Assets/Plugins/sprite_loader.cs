using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Helper class for easy loading of sprites from a SS sprite sheet.
/// This avoids duplicating images in the game resources folder.
///
/// Dictionary will save loaded as the load function is pretty slow.
/// </summary>
public class SpriteRepository
{
    public static Dictionary<string, Sprite[]> dict = new Dictionary<string, Sprite[]>();

    /// <summary>
    /// Get a sprite from a given sprite sheet. First time this loads the sprite data,
    /// and then further sprites come from the dict (cached).
    /// </summary>
    /// <param name="atlasName">File name</param>
    /// <param name="spriteName">Sprite name (not case sensitive)</param>
    /// <returns>Sprite or null</returns>
    public static Sprite GetSpriteFromSheet(string atlasName, string spriteName)
    {
        spriteName = spriteName.ToLower();

        // Not loaded already, go fetch it:
        if (!dict.TryGetValue(atlasName, out _))
        {
            dict[atlasName] = Resources.LoadAll<Sprite>(atlasName);
        }

        foreach (var sprite in dict[atlasName])
        {
            if (sprite != null)
            {
                if (sprite.name.ToLower() == spriteName)
                {
                    return sprite;
                }
            }
        }

        return null;
    }
}
