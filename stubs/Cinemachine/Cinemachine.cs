// Stand-in for Cinemachine 2.x: virtual cameras hold their lens, orbits and offsets; the brain picks the live camera by priority and copies its pose and lens to the Camera.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
    }

    /// <summary>The virtual cameras that are active and enabled, in the order they became so.</summary>
    internal static class CinemachineCore
    {
        private static readonly List<CinemachineVirtualCameraBase> active = new List<CinemachineVirtualCameraBase>();

        static CinemachineCore()
        {
            EngineHost.OnReset += () => active.Clear();
        }

        internal static void Add(CinemachineVirtualCameraBase vcam)
        {
            active.Remove(vcam);
            active.Add(vcam);
        }

        internal static void Remove(CinemachineVirtualCameraBase vcam) => active.Remove(vcam);

        /// <summary>The highest priority wins; between equals, the one that became active last.</summary>
        internal static CinemachineVirtualCameraBase Live()
        {
            active.RemoveAll(v => v == null);
            CinemachineVirtualCameraBase best = null;
            foreach (var v in active)
                if (best == null || v.Priority >= best.Priority) best = v;
            return best;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int m_Priority = 10;
        public Transform m_LookAt;
        public Transform m_Follow;

        public string Name => name;

        public int Priority { get => m_Priority; set => m_Priority = value; }

        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }

        public Transform Follow { get => m_Follow; set => m_Follow = value; }

        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        public bool IsValid => this != null;

        /// <summary>The virtual camera that manages this one (the object's parent's), or null.</summary>
        public ICinemachineCamera ParentCamera => transform.parent == null ? null : transform.parent.GetComponent<CinemachineVirtualCameraBase>();

        internal abstract LensSettings Lens { get; }

        protected virtual void OnEnable() => CinemachineCore.Add(this);

        protected virtual void OnDisable() => CinemachineCore.Remove(this);
    }

    [Serializable]
    public struct LensSettings
    {
        public enum OverrideModes { None, Orthographic, Perspective, Physical }

        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;
        public OverrideModes ModeOverride;

        public LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip, float dutch)
        {
            FieldOfView = verticalFOV;
            OrthographicSize = orthographicSize;
            NearClipPlane = nearClip;
            FarClipPlane = farClip;
            Dutch = dutch;
            ModeOverride = OverrideModes.None;
        }

        public static LensSettings Default => new LensSettings(40f, 10f, 0.1f, 5000f, 0f);

        /// <summary>True when the lens is set to orthographic.</summary>
        public bool Orthographic => ModeOverride == OverrideModes.Orthographic;
    }

    /// <summary>An input axis of a camera rig: its value, and the input axis that would drive it (empty: none).</summary>
    [Serializable]
    public struct AxisState
    {
        public float Value;
        public string m_InputAxisName;
    }

    /// <summary>A pipeline stage of a virtual camera (body, aim...).</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour { }

    /// <summary>Body stage that keeps the camera at an offset from its Follow target.</summary>
    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;

        internal override LensSettings Lens => m_Lens;

        /// <summary>The pipeline stage of that type, on this object or under it.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }

    /// <summary>A camera on three orbits (top, middle, bottom rig) around its target, steered by an X and a Y axis.</summary>
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;

            public Orbit(float h, float r)
            {
                m_Height = h;
                m_Radius = r;
            }
        }

        public LensSettings m_Lens = LensSettings.Default;
        public AxisState m_XAxis;
        public AxisState m_YAxis = new AxisState { Value = 0.5f };
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };

        internal override LensSettings Lens => m_Lens;
    }

    /// <summary>Shifts the camera by an offset in its own space, after the pipeline.</summary>
    public class CinemachineCameraOffset : MonoBehaviour
    {
        public Vector3 m_Offset = Vector3.zero;
    }

    /// <summary>Custom blends between named cameras (an asset).</summary>
    public class CinemachineBlenderSettings : ScriptableObject { }

    /// <summary>Sits on the Camera: the live virtual camera drives it (pose and lens), each LateUpdate.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        public ICinemachineCamera ActiveVirtualCamera => CinemachineCore.Live();

        private void LateUpdate()
        {
            var live = CinemachineCore.Live();
            if (live == null) return;
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;
            var cam = GetComponent<Camera>();
            if (cam == null) return;
            var lens = live.Lens;
            cam.fieldOfView = lens.FieldOfView;
            cam.orthographicSize = lens.OrthographicSize;
            cam.nearClipPlane = lens.NearClipPlane;
            cam.farClipPlane = lens.FarClipPlane;
            if (lens.ModeOverride == LensSettings.OverrideModes.Orthographic) cam.orthographic = true;
            else if (lens.ModeOverride == LensSettings.OverrideModes.Perspective) cam.orthographic = false;
        }
    }
}
