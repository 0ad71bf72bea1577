using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which input layers are open: a layer takes the input from every layer below it while it is open.
/// Layers open and close by count, so two panels opening the same layer keep it open until both close.
/// A layer may have a panel that hides what is below it while the layer is open (the loading curtain).
/// </summary>
public class InputEnabler : MonoBehaviour
{
    public enum InputLayer
    {
        GAME,
        FRONT_COVER,
        TUTORIAL,
        LOADING,
    }

    private static InputEnabler instance;
    public static InputEnabler Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<InputEnabler>();
            return instance;
        }
    }

    public InputLayer[] hideBelowLayers = new InputLayer[0];
    public SiparioPanelController[] hideBelowPanels = new SiparioPanelController[0];
    public Dictionary<InputLayer, SiparioPanelController> hideBelowPanelDict = new Dictionary<InputLayer, SiparioPanelController>();

    private readonly Dictionary<InputLayer, int> openCounts = new Dictionary<InputLayer, int>();

    private void Awake()
    {
        instance = this;
        for (int i = 0; i < hideBelowLayers.Length && i < hideBelowPanels.Length; i++)
        {
            hideBelowPanelDict[hideBelowLayers[i]] = hideBelowPanels[i];
        }
    }

    private bool IsOpen(InputLayer layer)
    {
        return layer == InputLayer.GAME || (openCounts.TryGetValue(layer, out int n) && n > 0);
    }

    public void OpenLayer(InputLayer layer)
    {
        openCounts.TryGetValue(layer, out int n);
        SetCount(layer, n + 1);
    }

    public void CloseLayer(InputLayer layer)
    {
        openCounts.TryGetValue(layer, out int n);
        SetCount(layer, Mathf.Max(0, n - 1));
    }

    // Opens the layer once, whether or not it is open already.
    public void ForceOpenLayer(InputLayer layer)
    {
        openCounts.TryGetValue(layer, out int n);
        SetCount(layer, Mathf.Max(1, n));
    }

    // Closes the layer however many times it was opened.
    public void ForceCloseLayer(InputLayer layer)
    {
        SetCount(layer, 0);
    }

    private void SetCount(InputLayer layer, int n)
    {
        bool wasOpen = IsOpen(layer);
        openCounts[layer] = n;
        bool isOpen = IsOpen(layer);
        if (wasOpen != isOpen && hideBelowPanelDict.TryGetValue(layer, out SiparioPanelController panel) && panel != null)
        {
            if (isOpen) panel.Show();
            else panel.Hide();
        }
    }

    public InputLayer CurrentOpenHighestLayer()
    {
        for (InputLayer layer = InputLayer.LOADING; layer > InputLayer.GAME; layer--)
        {
            if (IsOpen(layer)) return layer;
        }
        return InputLayer.GAME;
    }

    // True when no layer above this one is open.
    public bool CanInteract(InputLayer layer)
    {
        return CurrentOpenHighestLayer() <= layer;
    }

    public bool CanInteractInGame => CanInteract(InputLayer.GAME);
}
