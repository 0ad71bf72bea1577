/*
 * Camera image effect that draws the rendered frame through a palette-swap shader material,
 * handing the shader the chosen swap index and swap texture each frame before blitting source to
 * destination.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Palette Swap")]
public class PaletteSwapPostProcess : PostEffectsBase
{
	public int swapIndex = 1;

	public Texture2D swapTexture;

	private Material psMaterial;

	public Shader psShader;

	public override bool CheckResources()
	{
		if (psMaterial)
		{
			return true;
		}

		psMaterial = CheckShaderAndCreateMaterial(psShader, psMaterial);

		return true;
	}

	// Called by camera to apply image effect
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// OnRenderImage uses psMaterial directly, so the material must already have been created
		// through CheckResources.
		psMaterial.SetInt("_SwapIndex", swapIndex);

		psMaterial.SetTexture("_SwapTex", swapTexture);

		Graphics.Blit(source, destination, psMaterial);
	}
}
