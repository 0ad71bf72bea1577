/*
 * Holds material references set in the inspector and maps a PulseColor to one of them through two
 * lookups: one for the plain pulsing materials, and one for outlined and special UI materials. If
 * a lookup has no case for a color, it returns null.
 */
using UnityEngine;

public class MaterialHelper : MonoBehaviour {

    /// <summary>
    /// Neither lookup below returns any of the world materials.
    /// </summary>
    [Header("World")]
    public Material baseWorldMaterial;
    public Material windyWorldMaterial;
    public Material shadeWorldMaterial;
    public Material highlightedWorldMaterialOn;
    public Material highlightedWorldMaterialOff;

    [Header("Pulsing")]
    public Material whiteMaterial;
    public Material blackMaterial;
    public Material greenMaterial;
    public Material redMaterial;
    public Material grayMaterial;
    public Material graydarkMaterial;
    public Material yellowMaterial;

    [Header("Outlined")]
    public Material whiteMaterial_Outlined;
    public Material blackMaterial_Outlined;
    public Material greenMaterial_Outlined;
    public Material redMaterial_Outlined;
    public Material grayMaterial_Outlined;
    public Material graydarkMaterial_Outlined;
    public Material yellowMaterial_Outlined;
    public Material blueMaterial_Outlined;
    public Material plannedMaterial;
    public Material grayedoutMaterial_Outlined;
    public Material desaturatedMaterial;

    /// <summary>
    /// Neither lookup returns buildingsMaterial or uiPipsMaterial; GetUIMaterial returns uiMaterial
    /// for BASE.
    /// </summary>
    [Header("Correct")]
    public Material buildingsMaterial;
    public Material uiMaterial;
    public Material uiPipsMaterial;

    /// <summary>
    /// This field is static, so every MaterialHelper shares one value.
    /// </summary>
    public static bool DESATURATED_MODE_ON;

    /// <summary>
    /// Covers seven colors: black, white, yellow, red, green, gray and dark gray. BLUE, PLANNED,
    /// GRAYED_OUT, DESATURATED, BASE and any other value return null.
    /// </summary>
    public Material GetPulseMaterial(PulseColor color) {
        Material matToUse = null;

        switch (color) {
            case PulseColor.BLACK:
                matToUse = blackMaterial;
                break;
            case PulseColor.WHITE:
                matToUse = whiteMaterial;
                break;
            case PulseColor.YELLOW:
                matToUse = yellowMaterial;
                break;
            case PulseColor.RED:
                matToUse = redMaterial;
                break;
            case PulseColor.GREEN:
                matToUse = greenMaterial;
                break;
            case PulseColor.GRAY:
                matToUse = grayMaterial;
                break;
            case PulseColor.GRAYDARK:
                matToUse = graydarkMaterial;
                break;
        }

        return matToUse;
    }

    /// <summary>
    /// Covers the seven pulse colors in their outlined form, plus BLUE, PLANNED, GRAYED_OUT,
    /// DESATURATED, and BASE, which maps to uiMaterial. Any other value, such as NONE, returns
    /// null.
    /// </summary>
    public Material GetUIMaterial(PulseColor color) {
        Material matToUse = null;

        switch (color) {
            case PulseColor.BLACK:
                matToUse = blackMaterial_Outlined;
                break;
            case PulseColor.WHITE:
                matToUse = whiteMaterial_Outlined;
                break;
            case PulseColor.RED:
                matToUse = redMaterial_Outlined;
                break;
            case PulseColor.GREEN:
                matToUse = greenMaterial_Outlined;
                break;
            case PulseColor.GRAY:
                matToUse = grayMaterial_Outlined;
                break;
            case PulseColor.GRAYDARK:
                matToUse = graydarkMaterial_Outlined;
                break;
            case PulseColor.YELLOW:
                matToUse = yellowMaterial_Outlined;
                break;
            case PulseColor.BLUE:
                matToUse = blueMaterial_Outlined;
                break;
            case PulseColor.PLANNED:
                matToUse = plannedMaterial;
                break;
            case PulseColor.GRAYED_OUT:
                matToUse = grayedoutMaterial_Outlined;
                break;
            case PulseColor.DESATURATED:
                matToUse = desaturatedMaterial;
                break;
            case PulseColor.BASE:
                matToUse = uiMaterial;
                break;
        }

        return matToUse;
    }
}
