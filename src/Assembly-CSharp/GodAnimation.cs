using UnityEngine;

// The god in the sky during the apocalypse cutscene: eyes closed, open, or angry, with rays behind it.
public class GodAnimation : MonoSingleton<GodAnimation>
{
    public SpriteRenderer godRenderer;
    public Sprite godClosed;
    public Sprite godOpen;
    public Sprite godAngry;
    public GameObject raysGO;

    public void ShowGodClosed() => godRenderer.sprite = godClosed;

    public void ShowGodOpen() => godRenderer.sprite = godOpen;

    public void ShowGodAngry() => godRenderer.sprite = godAngry;
}
