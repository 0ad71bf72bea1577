// Stand-in for UniGif's UniGifImage: reads the GIF at the address it is given (a file path, or a name in the folder),
// decodes every frame into a texture with a served GIF decoder (Sdcb.SimdCodecs.Gif), and calls back when it is loaded;
// nothing is drawn here.
using System;
using System.Collections.Generic;
using System.IO;
using Sdcb.SimdCodecs.Abstractions;
using Sdcb.SimdCodecs.Gif;
using UnityEngine;

public class UniGifImage : MonoBehaviour
{
    public string loadingUrl { get; private set; }
    public bool autoPlay { get; private set; }

    /// <summary>The decoded frames, in order.</summary>
    public readonly List<Texture2D> frames = new List<Texture2D>();

    public Action OnLoadCompleted;

    public void SetGifFromUrl(string url, bool autoPlay, string folder)
    {
        loadingUrl = url;
        this.autoPlay = autoPlay;
        byte[] data = File.ReadAllBytes(Path.IsPathRooted(url) ? url : Path.Combine(folder, url));
        GifInfo info = GifDecoder.ReadInfo(data);
        frames.Clear();
        if (!GifImageDecoder.TryOpenFrames(data, out IImageFrameReader reader))
            throw new InvalidDataException("not a GIF: " + url);
        using (reader)
        {
            var buffer = new byte[info.Width * info.Height * 4];
            foreach (FrameTiming frame in reader.EnumerateFramesInto(buffer, 0, PixelFormat.Rgba32))
            {
                var texture = new Texture2D(info.Width, info.Height, TextureFormat.RGBA32, false);
                texture.LoadRawTextureData(buffer);
                frames.Add(texture);
            }
        }
        Debug.Log("UniGif: " + frames.Count + " frames of " + info.Width + "x" + info.Height + " loaded from " + url);
        OnLoadCompleted?.Invoke();
    }
}
