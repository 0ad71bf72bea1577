/*
 * Steam helpers: the local player's Steam ID, or Nil before the platform is initialised, and
 * conversion of a Steam image handle into a Unity texture.
 */
using Steamworks;
using UnityEngine;

internal static class MySteamUtils
{

    public static CSteamID PlayerSteamId
    {
        get
        {
            if (!PlatformManager.Initialized) return CSteamID.Nil;

            return SteamUser.GetSteamID();
        }
    }

    public static Texture2D GetSteamImageAsTexture2D(int iImage)
    {
        Texture2D texture = null;

        uint ImageWidth;
        uint ImageHeight;
        bool isImageValid = SteamUtils.GetImageSize(iImage, out ImageWidth, out ImageHeight);

        if (isImageValid)
        {

            byte[] Image;
            // Four bytes per pixel for RGBA, so a 64 by 64 image needs 16384 bytes. Null is
            // returned if either the size read or the pixel read fails.
            Image = new byte[ImageWidth * ImageHeight * 4];

            isImageValid = SteamUtils.GetImageRGBA(iImage, Image, (int)(ImageWidth * ImageHeight * 4));

            if (isImageValid)
            {
                texture = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, true);
                texture.LoadRawTextureData(Image);
                texture.Apply();
            }
        }

        return texture;
    }
}
