// Stand-in for UniGif's UniGifImage: keeps the address of the GIF it is asked to show, and shows nothing.
using UnityEngine;

public class UniGifImage : MonoBehaviour
{
    public string loadingUrl { get; private set; }
    public bool autoPlay { get; private set; }

    public void SetGifFromUrl(string url, bool autoPlay, string folder)
    {
        loadingUrl = url;
        this.autoPlay = autoPlay;
    }
}
