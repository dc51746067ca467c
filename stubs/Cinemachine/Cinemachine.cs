// Stand-in for the Cinemachine package (not the real package): virtual cameras, their body/noise
// components and extensions, the brain on the real camera, and target groups. A virtual camera with a
// Follow target moves to the target's x/y each LateUpdate (keeping its own z; a framing transposer's
// dead zone holds it still while the target stays inside, a 2D confiner keeps the view inside its
// shape's bounds). The brain puts its camera where the live virtual camera is, blending over 2 s when
// the live one changes. Noise is a stored value only.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        Transform Follow { get; set; }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        static int activationCount;
        internal int activationStamp;
        int updatedFrame = -1;

        public int m_Priority = 10;

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public abstract Transform Follow { get; set; }

        protected virtual void OnEnable() => activationStamp = ++activationCount;

        void LateUpdate() => UpdateCameraState();

        /// <summary>Moves the virtual camera for this frame (once per frame, whoever asks first).</summary>
        internal void UpdateCameraState()
        {
            if (updatedFrame == Time.frameCount) return;
            updatedFrame = Time.frameCount;
            UpdatePosition();
        }

        protected abstract void UpdatePosition();
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_Follow;

        public override Transform Follow { get => m_Follow; set => m_Follow = value; }

        /// <summary>The body, aim or noise component of this camera (kept on the camera's own object here).</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();

        protected override void UpdatePosition()
        {
            if (m_Follow == null) return;
            var position = transform.position;
            var target = m_Follow.position;
            var view = CinemachineBrain.ViewSize();
            var transposer = GetComponent<CinemachineFramingTransposer>();
            if (transposer != null && transposer.enabled)
            {
                position.x = Track(position.x, target.x, transposer.m_DeadZoneWidth * view.x / 2f);
                position.y = Track(position.y, target.y, transposer.m_DeadZoneHeight * view.y / 2f);
            }
            else
            {
                position.x = target.x;
                position.y = target.y;
            }
            var confiner = GetComponent<CinemachineConfiner2D>();
            if (confiner != null && confiner.enabled && confiner.m_BoundingShape2D != null)
            {
                var bounds = confiner.m_BoundingShape2D.bounds;
                position.x = Confine(position.x, bounds.min.x, bounds.max.x, view.x / 2f);
                position.y = Confine(position.y, bounds.min.y, bounds.max.y, view.y / 2f);
            }
            transform.position = position;
        }

        // The camera stays put while the target is within halfZone of it, else it moves just enough.
        static float Track(float camera, float target, float halfZone)
        {
            if (target > camera + halfZone) return target - halfZone;
            if (target < camera - halfZone) return target + halfZone;
            return camera;
        }

        // Keeps [value - halfView, value + halfView] inside [min, max]; centred when the view is wider.
        static float Confine(float value, float min, float max, float halfView)
        {
            if (max - min <= 2f * halfView) return (min + max) / 2f;
            return Mathf.Clamp(value, min + halfView, max - halfView);
        }
    }

    /// <summary>Base of the components a virtual camera drives (body, aim, noise).</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    /// <summary>Body that keeps the target inside a dead zone given in fractions of the screen (0 to 2).</summary>
    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance = 10f;
        public float m_DeadZoneWidth;
        public float m_DeadZoneHeight;
        public float m_SoftZoneWidth = 0.8f;
        public float m_SoftZoneHeight = 0.8f;
    }

    /// <summary>Camera shake settings; nothing moves the camera by them here.</summary>
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
    }

    /// <summary>Keeps the camera view inside a 2D shape (its bounds here).</summary>
    public class CinemachineConfiner2D : CinemachineExtension
    {
        public Collider2D m_BoundingShape2D;
    }

    /// <summary>Sits on the real camera and moves it to the live virtual camera.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>Seconds a cut between two virtual cameras takes.</summary>
        const float DefaultBlendTime = 2f;

        ICinemachineCamera live;
        Vector3 blendFrom;
        float blendStart = float.NegativeInfinity;

        /// <summary>The enabled virtual camera of highest priority, the most recently enabled among equals.</summary>
        public ICinemachineCamera ActiveVirtualCamera => FindLive();

        public bool IsBlending => Time.time - blendStart < DefaultBlendTime;

        static CinemachineVirtualCameraBase FindLive() =>
            FindObjectsOfType<CinemachineVirtualCameraBase>()
                .OrderByDescending(c => c.Priority).ThenByDescending(c => c.activationStamp).FirstOrDefault();

        void LateUpdate()
        {
            var next = FindLive();
            if (next == null) return;
            if (!ReferenceEquals(next, live))
            {
                if (live != null)
                {
                    blendFrom = transform.position;
                    blendStart = Time.time;
                }
                live = next;
            }
            next.UpdateCameraState();
            var target = next.transform.position;
            if (IsBlending)
            {
                float t = Mathf.Clamp01((Time.time - blendStart) / DefaultBlendTime);
                t = t * t * (3f - 2f * t);
                target = Vector3.Lerp(blendFrom, target, t);
            }
            transform.position = new Vector3(target.x, target.y, transform.position.z);
        }

        /// <summary>World width and height the main camera shows; zero when there is none.</summary>
        internal static Vector2 ViewSize()
        {
            var camera = Camera.main;
            if (camera == null) return Vector2.zero;
            float height = 2f * camera.orthographicSize;
            return new Vector2(height * camera.aspect, height);
        }
    }

    /// <summary>A weighted set of transforms a camera can frame together.</summary>
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [System.Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public List<Target> m_Targets = new List<Target>();

        public void AddMember(Transform t, float weight, float radius) =>
            m_Targets.Add(new Target { target = t, weight = weight, radius = radius });

        public void RemoveMember(Transform t) => m_Targets.RemoveAll(m => m.target == t);
    }
}
