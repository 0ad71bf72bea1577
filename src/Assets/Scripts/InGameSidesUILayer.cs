using UnityEngine;

// Marks the layer that holds the in-game side panels (InGameSidesUIPanel parents itself here)
public class InGameSidesUILayer : MonoSingleton<InGameSidesUILayer> {}
