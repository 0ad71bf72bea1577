// Stand-in for the Unity engine (UnityEngine): Camera. Renders nothing; keeps its settings and does the real
// screen/viewport/world conversions from its transform, orthographicSize (or fieldOfView) and the Screen size.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public partial class Camera : Behaviour
    {
        [NonSerialized] static readonly List<Camera> s_Cameras = new List<Camera>();

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f, m_FarClipPlane = 1000f;
        [SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] float m_Depth;
        [SerializeField] RenderTexture m_TargetTexture;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [NonSerialized] float m_Aspect = -1f;

        public Camera() { s_Cameras.Add(this); }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

        /// <summary>The first enabled camera tagged "MainCamera" whose GameObject is active.</summary>
        public static Camera main
        {
            get { s_Cameras.RemoveAll(c => c.m_Destroyed); return s_Cameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")); }
        }
        /// <summary>
        /// Unity gives the camera that is rendering during render callbacks; this stub never
        /// renders, so it is always null.
        /// </summary>
        public static Camera current { get { return null; } }
        public static Camera[] allCameras
        {
            get { s_Cameras.RemoveAll(c => c.m_Destroyed); return s_Cameras.Where(c => c.isActiveAndEnabled).ToArray(); }
        }
        public static int allCamerasCount { get { return allCameras.Length; } }

        // ---- Pixels --------------------------------------------------------------------------------------------------

        int TargetWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        int TargetHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth, h = TargetHeight;
                float x0 = Mathf.Clamp01(m_Rect.xMin), y0 = Mathf.Clamp01(m_Rect.yMin), x1 = Mathf.Clamp01(m_Rect.xMax), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
            set { m_Rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
        }
        public int pixelWidth { get { return Mathf.RoundToInt(pixelRect.width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(pixelRect.height); } }
        /// <summary>
        /// Unity scales these by the dynamic resolution factor; this stub has no such scaling and
        /// gives the plain pixel size.
        /// </summary>
        public int scaledPixelWidth { get { return pixelWidth; } }
        public int scaledPixelHeight { get { return pixelHeight; } }

        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set { m_Aspect = value; }
        }
        public void ResetAspect() { m_Aspect = -1f; }

        // ---- Conversions ---------------------------------------------------------------------------------------------

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (p.x - r.x) / r.width, r.height == 0f ? 0f : (p.y - r.y) / r.height, p.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        /// <summary>Half the height of the view at a distance along the camera's forward axis.</summary>
        float HalfHeight(float distance)
        {
            return m_Orthographic ? m_OrthographicSize : distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>z is the distance from the camera along its forward axis.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float halfH = HalfHeight(v.z), halfW = halfH * aspect;
            Vector3 local = new Vector3((v.x * 2f - 1f) * halfW, (v.y * 2f - 1f) * halfH, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeight(local.z), halfW = halfH * aspect;
            return new Vector3(halfW == 0f ? 0.5f : (local.x / halfW + 1f) * 0.5f, halfH == 0f ? 0.5f : (local.y / halfH + 1f) * 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        /// <summary>
        /// Unity renders the camera's view into its target here; this stub draws nothing, so
        /// targetTexture stays unchanged.
        /// </summary>
        public void Render() { }
    }
}
