// Stand-in for the Unity engine (UnityEngine): Canvas, CanvasGroup and CanvasRenderer, the engine side of Unity UI.
// Nothing is drawn; they keep their settings, and a canvas knows its root.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed partial class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_PlaneDistance = 100f;
        [SerializeField] bool m_PixelPerfect;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] int m_TargetDisplay;

        public static event Action willRenderCanvases;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }
        public bool pixelPerfect { get { return m_PixelPerfect; } set { m_PixelPerfect = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = SortingLayer.IDToName(SortingLayer.NameToID(value)); } }
        public int sortingLayerID { get { return SortingLayer.NameToID(m_SortingLayerName); } set { m_SortingLayerName = SortingLayer.IDToName(value); } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public int targetDisplay { get { return m_TargetDisplay; } set { m_TargetDisplay = value; } }
        /// <summary>
        /// Unity gives the order in which the canvas is drawn among all canvases; this stub just
        /// returns sortingOrder.
        /// </summary>
        public int renderOrder { get { return m_SortingOrder; } }

        Canvas ParentCanvas
        {
            get
            {
                for (Transform t = transform.parent; !(t is null); t = t.parent)
                    foreach (var c in t.gameObject.GetComponents<Canvas>()) if (c.enabled) return c;
                return null;
            }
        }

        public bool isRootCanvas { get { return ParentCanvas == null; } }
        public Canvas rootCanvas { get { Canvas c = this; for (Canvas p = ParentCanvas; p != null; p = p.ParentCanvas) c = p; return c; } }

        /// <summary>Laying out is done when values are read here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { willRenderCanvases?.Invoke(); }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }

    public sealed partial class CanvasRenderer : Component
    {
        [NonSerialized] Color m_Color = Color.white;
        [NonSerialized] float m_Alpha = 1f;
        [NonSerialized] Material m_Material;

        public bool cull { get; set; }
        /// <summary>
        /// Unity reports whether the renderer moved since the last draw; this stub always reports
        /// false.
        /// </summary>
        public bool hasMoved { get { return false; } }
        public int materialCount { get; set; } = 1;
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetAlpha() { return m_Alpha; }
        /// <summary>
        /// Unity keeps one material per index; this stub ignores the index and keeps a single
        /// material.
        /// </summary>
        public void SetMaterial(Material material, int index) { m_Material = material; }
        public Material GetMaterial() { return m_Material; }
        public void SetTexture(Texture texture) { }
        public void Clear() { }
    }
}
