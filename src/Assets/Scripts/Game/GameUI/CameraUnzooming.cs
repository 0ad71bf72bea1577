using UnityEngine;

// Marks the camera that never zooms: the UI canvasses render with it (UICanvas)
public class CameraUnzooming : MonoSingleton<CameraUnzooming> {}
