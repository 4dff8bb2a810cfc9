// Stand-in for the Unity engine: the rest (renderers, sprites, materials, colliders, animator, audio,
// particles, gizmos, inspector attributes, the Android bridge, analytics). They hold their values; nothing is
// drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material material;

        /// <summary>
        /// Reads and writes the same field as material, so the stub never copies a material; in
        /// Unity, reading material gives the renderer its own copy of the shared one.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }

        /// <summary>A flat box at the object's position, as large as its scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), 0));
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        internal Vector3[] positions_ = new Vector3[0];

        public void SetVertexCount(int count)
        {
            Array.Resize(ref positions_, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions_[index] = position;
        }
    }

    /// <summary>A blank sprite one unit square.</summary>
    public class Sprite : Object
    {
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(1, 1, 0)); } }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> textureScale_ = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> textureOffset_ = new Dictionary<string, Vector2>();

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            textureScale_[propertyName] = scale;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            textureOffset_[propertyName] = offset;
        }
    }

    public class Collider : Behaviour
    {
    }

    public class BoxCollider : Collider
    {
    }

    public class Animator : Behaviour
    {
        internal string state_;

        public void Play(string stateName)
        {
            state_ = stateName;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Stays true after Play until Stop is called, unlike Unity, where it turns false by itself
        /// once a non-looping clip has finished.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    /// <summary>Plays from its creation for `duration` seconds, or until stopped when it loops (Unity's defaults: 5 s, looping).</summary>
    public class ParticleSystem : Component
    {
        public float duration = 5;
        public bool loop = true;
        readonly double start_ = Time.time_;
        bool stopped_;

        public bool isPlaying { get { return !stopped_ && (loop || Time.time_ - start_ < duration); } }
        public bool isStopped { get { return !isPlaying; } }

        public void Stop()
        {
            stopped_ = true;
        }

        public bool IsAlive()
        {
            return isPlaying;
        }
    }

    /// <summary>Editor drawing; the stand-in draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>A private field that is serialized (prefab values, Instantiate copies).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName)
        {
            menuItem = itemName;
        }
    }

    /// <summary>The Java bridge, answering as a device with OpenGL ES: GLES20 constants, glGetIntegerv of GL_MAX_TEXTURE_SIZE (4096) and IntBuffer.</summary>
    public class AndroidJavaObject : IDisposable
    {
        const int GL_MAX_TEXTURE_SIZE = 0x0D33;
        protected readonly string className_;
        int[] buffer_;

        protected AndroidJavaObject(string className)
        {
            className_ = className;
        }

        public void Dispose()
        {
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (className_ == "android.opengl.GLES20" && fieldName == "GL_MAX_TEXTURE_SIZE")
            {
                return (FieldType)(object)GL_MAX_TEXTURE_SIZE;
            }
            throw new InvalidOperationException("No static field " + fieldName + " in " + className_);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            if (className_ == "java.nio.IntBuffer" && methodName == "allocate")
            {
                return (ReturnType)(object)new AndroidJavaObject("java.nio.IntBuffer") { buffer_ = new int[(int)args[0]] };
            }
            throw new InvalidOperationException("No static method " + methodName + " in " + className_);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            if (className_ == "android.opengl.GLES20" && methodName == "glGetIntegerv")
            {
                ((AndroidJavaObject)args[1]).buffer_[0] = (int)args[0] == GL_MAX_TEXTURE_SIZE ? 4096 : 0;
                return;
            }
            throw new InvalidOperationException("No static method " + methodName + " in " + className_);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            if (buffer_ != null && methodName == "get")
            {
                return (ReturnType)(object)buffer_[(int)args[0]];
            }
            throw new InvalidOperationException("No method " + methodName + " in " + className_);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Exposed mixer parameters: a cleared (or never set) one reads as its default, 0 dB.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values_ = new Dictionary<string, float>();

        /// <summary>
        /// Stores any name and returns true, unlike Unity, which returns false for a name that is
        /// not an exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values_[name] = value;
            return true;
        }

        /// <summary>
        /// Returns true even for a name never set, unlike Unity, which returns false when the mixer
        /// has no exposed parameter of that name.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            value = values_.TryGetValue(name, out float v) ? v : 0;
            return true;
        }

        public bool ClearFloat(string name)
        {
            values_.Remove(name);
            return true;
        }
    }
}

namespace UnityEngine.Cloud.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    /// <summary>Analytics: each call writes a log line.</summary>
    public static class UnityAnalytics
    {
        public static AnalyticsResult StartSDK(string appId)
        {
            Debug.Log("Analytics: started for " + appId);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var parts = new List<string>();
            foreach (KeyValuePair<string, object> kv in eventData)
            {
                parts.Add(kv.Key + "=" + kv.Value);
            }
            Debug.Log("Analytics: " + customEventName + " " + string.Join(", ", parts));
            return AnalyticsResult.Ok;
        }
    }
}
