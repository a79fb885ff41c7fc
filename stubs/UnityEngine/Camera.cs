// Stand-in for the Unity engine's Camera: it keeps its settings and does the screen-to-world maths; it renders nothing.
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        private float aspectRatio = -1f;
        private Rect viewport = new Rect(0, 0, 1, 1);

        /// <summary>The first enabled camera tagged "MainCamera" in an active object.</summary>
        public static Camera main => EngineHost.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }

        /// <summary>The normalised viewport rect (0..1) of the target (the screen, or the target texture).</summary>
        public Rect rect { get => viewport; set => viewport = value; }

        private float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        private float PixelWidth => TargetWidth * viewport.width;
        private float PixelHeight => TargetHeight * viewport.height;

        /// <summary>Width over height of the viewport, unless set.</summary>
        public float aspect
        {
            get => aspectRatio > 0 ? aspectRatio : PixelHeight > 0 ? PixelWidth / PixelHeight : 1f;
            set => aspectRatio = value;
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        /// <summary>A screen point (pixels; z = distance in front of the camera) to world space, through the perspective or orthographic frustum.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = PixelWidth > 0 ? (position.x - viewport.x * TargetWidth) / PixelWidth : 0f;
            float vy = PixelHeight > 0 ? (position.y - viewport.y * TargetHeight) / PixelHeight : 0f;
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            var local = new Vector3((vx - 0.5f) * 2f * halfH * aspect, (vy - 0.5f) * 2f * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>A world point to screen pixels, z the distance in front of the camera: the inverse of ScreenToWorldPoint.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            float vx = halfH != 0 ? local.x / (2f * halfH * aspect) + 0.5f : 0.5f;
            float vy = halfH != 0 ? local.y / (2f * halfH) + 0.5f : 0.5f;
            return new Vector3(viewport.x * TargetWidth + vx * PixelWidth, viewport.y * TargetHeight + vy * PixelHeight, local.z);
        }
    }
}
