/*
 * Renders the main camera once into an off-screen texture scaled by resolutionMultiplier, copies
 * it into a readable texture and restores the camera before saving. After writing the file it
 * counts the screenshot in the statistics and shows a short message.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Takes a screenshot of the main camera at a multiple of the screen's resolution and writes it as a PNG into SaveFolder
/// (set by MediaHandler).
/// </summary>
public class HiResScreenShots : MonoBehaviour
{
    public int resolutionMultiplier = 2;

    public string SaveFolder { get; set; }

    public void GrabScreenshot()
    {
        Camera cam = Game.I.MainCamera;
        // A multiplier of 2 on a 1920 by 1080 screen gives a 3840 by 2160 image.
        int width = Screen.width * resolutionMultiplier;
        int height = Screen.height * resolutionMultiplier;

        RenderTexture rt = new RenderTexture(width, height, 24);
        // Put back after the read, so normal rendering goes on as before.
        RenderTexture previousTarget = cam.targetTexture;
        cam.targetTexture = rt;
        cam.Render();
        RenderTexture.active = rt;
        Texture2D shot = new Texture2D(width, height, TextureFormat.RGB24, false);
        // ReadPixels copies from the active render texture, so rt must be active first.
        shot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        cam.targetTexture = previousTarget;
        RenderTexture.active = null;
        Destroy(rt);

        Directory.CreateDirectory(SaveFolder);
        string path = Path.Combine(SaveFolder, $"screenshot_{width}x{height}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.png");
        File.WriteAllBytes(path, shot.EncodeToPNG());
        Destroy(shot);

        Game.I.statisticsHandler.Increment(StatisticType.N_SCREENSHOTS);
        ShortMessageGUI.AddMessage(Cat.Localization.LocalizationEngine.GetText("msg_screenshot_saved"), "screenshot");
        Debug.Log("Screenshot saved to " + path);
    }
}
