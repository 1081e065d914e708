// Stand-ins for Unity's built-in components and assets (Camera, Animator, AudioSource, AudioClip,
// Sprite, ParticleSystem, Renderer, LineRenderer, AnimationCurve) and its script attributes. Nothing
// is drawn or heard: each keeps what it was last told, for the host program to show.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => Component.all.OfType<Camera>()
            .FirstOrDefault(c => c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public string state;
        public void Rebind() => state = null;
        /// <summary>
        /// Layer and fixedTime are ignored and only the state name is kept. Unity starts that state
        /// at the given time on that layer.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer, float fixedTime) => state = stateName;
    }

    public class AudioClip : Object
    {
        internal AudioClip(string name) => this.name = name;
    }

    public class Sprite : Object
    {
        internal Sprite(string name) => this.name = name;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip lastClip;
        public float lastVolume;
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastClip = clip;
            lastVolume = volumeScale;
        }
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public class ParticleSystem : Component
    {
        public int timesPlayed;
        [SerializeField] ParticleSystemScalingMode scalingMode;
        public void Play() => timesPlayed++;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public void SetPositions(Vector3[] positions) => this.positions = (Vector3[])positions.Clone();
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>Linear between keys, clamped at the ends.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            // Keys made with new Keyframe(time, value) have flat tangents in Unity, so Unity eases
            // between them where this stub draws a straight line. For a curve from Linear both
            // give the same values.
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)] public class ReadOnlyAttribute : Attribute { }
}

namespace Unity.VisualScripting
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeAttribute : Attribute { }
}

namespace UnityEngine.Rendering { internal class NamespacePlaceholder { } }
namespace UnityEngine.EventSystems { internal class NamespacePlaceholder { } }
