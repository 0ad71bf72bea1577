/*
 * Empty MonoSingleton subclass whose only role is exposing one shared instance.
 */
using UnityEngine;

public class UICanvasesMain : MonoSingleton<UICanvasesMain> {}
