// Stand-in for UnityEngine.Camera and Gizmos (Unity engine): a camera's settings and its screen/viewport/world conversions,
// with real math for orthographic (the default here, as in a 2D project) and perspective cameras; nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] bool orthographicValue = true;
        [SerializeField] float orthographicSizeValue = 5f;
        [SerializeField] float fieldOfViewValue = 60f;
        [SerializeField] float nearClip = 0.3f;
        [SerializeField] float farClip = 1000f;
        [SerializeField] float depthValue;
        [SerializeField] Rect viewportRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] CameraClearFlags clearFlagsValue = CameraClearFlags.Skybox;
        [SerializeField] Color background = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] int cullingMaskValue = -1;
        [SerializeField] RenderTexture target;

        Camera()
        {
        }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public static Camera[] allCameras
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depthValue).ToArray(); }
        }

        public bool orthographic
        {
            get { return orthographicValue; }
            set { orthographicValue = value; }
        }

        public float orthographicSize
        {
            get { return orthographicSizeValue; }
            set { orthographicSizeValue = value; }
        }

        public float fieldOfView
        {
            get { return fieldOfViewValue; }
            set { fieldOfViewValue = value; }
        }

        public float nearClipPlane
        {
            get { return nearClip; }
            set { nearClip = value; }
        }

        public float farClipPlane
        {
            get { return farClip; }
            set { farClip = value; }
        }

        public float depth
        {
            get { return depthValue; }
            set { depthValue = value; }
        }

        public Rect rect
        {
            get { return viewportRect; }
            set { viewportRect = value; }
        }

        public Rect pixelRect
        {
            get
            {
                return new Rect(viewportRect.x * TargetWidth, viewportRect.y * TargetHeight, viewportRect.width * TargetWidth, viewportRect.height * TargetHeight);
            }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        public float aspect
        {
            // This is always computed from the pixel rectangle, and is 1 when that rectangle has
            // no height. Unity's Camera.aspect can also be set, which overrides the computed value
            // until ResetAspect is called; this stub has no setter.
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        public CameraClearFlags clearFlags
        {
            get { return clearFlagsValue; }
            set { clearFlagsValue = value; }
        }

        public Color backgroundColor
        {
            get { return background; }
            set { background = value; }
        }

        public int cullingMask
        {
            get { return cullingMaskValue; }
            set { cullingMaskValue = value; }
        }

        public RenderTexture targetTexture
        {
            get { return target; }
            set { target = value; }
        }

        int TargetWidth
        {
            get { return target != null ? target.width : Screen.width; }
        }

        int TargetHeight
        {
            get { return target != null ? target.height : Screen.height; }
        }

        // Nothing is drawn headless; the camera's scripts get OnPostRender as after a real render.
        public void Render()
        {
            // Only OnPostRender is sent. Unity's Camera.Render also sends OnPreCull and
            // OnPreRender to the camera's scripts before it renders.
            gameObject.SendMessage("OnPostRender", null, SendMessageOptions.DontRequireReceiver);
        }

        // Half the view's height and width in world units at the given distance in front of the camera.
        void HalfExtents(float distance, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographicValue ? orthographicSizeValue : distance * (float)Math.Tan(fieldOfViewValue * 0.5f * Mathf.Deg2Rad);
            halfWidth = halfHeight * aspect;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            HalfExtents(position.z, out var hw, out var hh);
            var local = new Vector3((position.x * 2f - 1f) * hw, (position.y * 2f - 1f) * hh, position.z);
            var t = transform;
            return t.position + t.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            HalfExtents(local.z, out var hw, out var hh);
            var x = hw == 0f ? 0.5f : (local.x / hw + 1f) * 0.5f;
            var y = hh == 0f ? 0.5f : (local.y / hh + 1f) * 0.5f;
            return new Vector3(x, y, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }
    }

    // Editor drawing aids: nothing is drawn headless.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
