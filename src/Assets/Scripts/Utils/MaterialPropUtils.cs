using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets shader properties on the sprite renderer's own material (renderer.material is a per-renderer copy),
/// or on the image's material (DuplicateMaterial gives an image its own copy first)
/// </summary>
public static class MaterialPropUtils
{
    public static void SetMaterialFloat(this SpriteRenderer r, string property, float value)
        => r.material.SetFloat(property, value);

    public static void SetMaterialColor(this SpriteRenderer r, string property, Color value)
        => r.material.SetColor(property, value);

    public static void SetMaterialFloat(this Image image, string property, float value)
        => image.material.SetFloat(property, value);

    public static void SetMaterialColor(this Image image, string property, Color value)
        => image.material.SetColor(property, value);

    public static void SetMaterialBool(this Image image, string property, bool value)
        => image.material.SetFloat(property, value ? 1f : 0f);

    public static void DuplicateMaterial(this Image image)
        => image.material = new Material(image.material);
}
