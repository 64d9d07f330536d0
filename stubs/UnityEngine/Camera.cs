// Stand-in for UnityEngine (core module): Camera projects and unprojects points and rays for real; nothing is rendered.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    // Looks along its transform's +Z (left-handed, as Unity); the viewport is (0,0) bottom-left to (1,1) top-right.
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_Depth;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        private float _aspect = -1f; // < 0: from the screen

        public static Camera main
        {
            get
            {
                Camera best = null;
                foreach (Camera c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (c == null || !c.isActiveAndEnabled || c.gameObject.tag != "MainCamera") continue;
                    if (best == null || c.depth > best.depth) best = c;
                }
                return best;
            }
        }

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = Mathf.Clamp(value, 1e-5f, 179f); }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }

        public float aspect
        {
            get => _aspect > 0f ? _aspect : pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f;
            set => _aspect = value;
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // Copies the settings, the pose and the layer of another camera, as Unity's CopyFrom.
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_CullingMask = other.m_CullingMask;
            m_Depth = other.m_Depth;
            m_ClearFlags = other.m_ClearFlags;
            m_BackgroundColor = other.m_BackgroundColor;
            _aspect = other._aspect;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
            gameObject.layer = other.gameObject.layer;
        }

        // Half sizes of the view at one unit of depth (perspective) or of the view volume (orthographic).
        private Vector2 HalfExtent()
        {
            if (m_Orthographic) return new Vector2(m_OrthographicSize * aspect, m_OrthographicSize);
            float t = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector2(t * aspect, t);
        }

        // Viewport point with z = depth along the view direction.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtent();
            float sx = local.x, sy = local.y;
            if (!m_Orthographic)
            {
                // A point on the camera plane has no projection; Unity returns huge values there too.
                float z = Math.Abs(local.z) < 1e-7f ? 1e-7f : local.z;
                sx /= z; sy /= z;
            }
            return new Vector3(0.5f + 0.5f * sx / half.x, 0.5f + 0.5f * sy / half.y, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3(pixelWidth > 0 ? position.x / pixelWidth : 0f, pixelHeight > 0 ? position.y / pixelHeight : 0f, position.z);

        // The ray starts on the near plane (as Unity's) and goes through the viewport point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector2 half = HalfExtent();
            float nx = (position.x - 0.5f) * 2f * half.x, ny = (position.y - 0.5f) * 2f * half.y;
            Quaternion rot = transform.rotation;
            if (m_Orthographic)
                return new Ray(transform.position + rot * new Vector3(nx, ny, m_NearClipPlane), rot * Vector3.forward);
            Vector3 dir = rot * new Vector3(nx, ny, 1f);
            return new Ray(transform.position + dir * m_NearClipPlane, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
