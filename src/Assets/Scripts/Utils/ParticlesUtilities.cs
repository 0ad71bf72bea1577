/*
 * Sizes a particle system from its material's texture. Materials whose name contains Anim get a
 * 2x2 texture sheet, all others a single tile. Start size is texture width divided by 64 and then
 * by the tile count: a 128-pixel Anim texture gives 128 / 64 / 2 = 1.
 */
using UnityEngine;


public class ParticlesUtilities : MonoBehaviour
{
    public static void AutoFixParticlesSize(ParticleSystem ps)
    {
        var mainModule = ps.main;
        var r = ps.gameObject.GetComponent<ParticleSystemRenderer>();

        var textureSheetModule = ps.textureSheetAnimation;
        if (r.sharedMaterial.name.Contains("Anim"))
        {
            textureSheetModule.enabled = true;
            textureSheetModule.numTilesX = 2;
            textureSheetModule.numTilesY = 2;
        }
        else
        {
            textureSheetModule.enabled = false;
            textureSheetModule.numTilesX = 1;
            textureSheetModule.numTilesY = 1;
        }

        int tiles = 1;
        if (ps.textureSheetAnimation.enabled)
        {
            tiles = ps.textureSheetAnimation.numTilesX;
        }

        mainModule.startSize = r.sharedMaterial.mainTexture.width * (1f / 64f) / tiles;
    }
}
