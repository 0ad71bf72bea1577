using UnityEngine;
using UnityEngine.UI;

public static class ImageExtensions
{
    /// <summary>
    /// Sets the sprite only when it changes (a new sprite dirties the image's layout and mesh)
    /// </summary>
    public static void AssignSprite(this Image image, Sprite sprite)
    {
        if (image.sprite != sprite)
            image.sprite = sprite;
    }

    /// <summary>
    /// Sizes the image to its sprite's pixel size
    /// </summary>
    public static void ForceNativeSize(this Image image)
    {
        image.SetNativeSize();
    }
}
