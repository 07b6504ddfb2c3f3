// Stand-in for the Unity engine (namespace UnityEngine), which no registry serves: a plain replacement
// holding only the members that src/ calls, plus what the example needs to play the host. It does the
// maths, the transform hierarchy and the components for real; devices (sound, particles) only record
// what was asked of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>A GameObject goes with its components and children, leaving its parent.</summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, where Destroy takes effect only after the current Update loop, the
            // object here is destroyed at once, children first. Only OnDestroy is sent, without
            // the OnDisable that Unity also sends to an active object's scripts.
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                gameObject.SendMessage("OnDestroy");
                gameObject.transform.parent = null;
                gameObject.components.ForEach(c => c.destroyed = true);
            }
            // A component passed alone is only flagged and stays in its object's list, so
            // GetComponent still returns it, unlike Unity, which removes it.
            obj.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Below(transform, includeInactive).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        private static IEnumerable<Transform> Below(Transform t, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return new Transform[0];
            return new[] { t }.Concat(t.children.SelectMany(c => Below(c, includeInactive)));
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;
            // Only this object's own components get OnEnable or OnDisable, unlike Unity, which
            // also reaches its active children.
            SendMessage(value ? "OnEnable" : "OnDisable");
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Unity runs Awake and OnEnable inside AddComponent on an active object; here nothing
            // is called, so the host must send Awake and Start itself.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Calls the method of that name, public or private and without arguments, on each component that has it.</summary>
        public void SendMessage(string methodName)
        {
            // A method found on no component is silently skipped, whereas Unity's default
            // SendMessage logs an error when nothing receives it. Only methods without parameters
            // are matched here.
            foreach (Component component in components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                method?.Invoke(component, null);
            }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>Setting it keeps the local values, so the host sets them after parenting.</summary>
        public Transform parent
        {
            get => _parent;
            set
            {
                // Unity's parent setter keeps the world position, rotation and scale and changes
                // the local ones; here the local values stay and the world ones move.
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get
            {
                if (parent == null) return localPosition;
                Vector3 s = parent.lossyScale, p = localPosition, o = parent.position;
                Vector3 turned = parent.rotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
                return new Vector3(o.x + turned.x, o.y + turned.y, o.z + turned.z);
            }
        }

        private Vector3 lossyScale
        {
            get
            {
                if (parent == null) return localScale;
                Vector3 s = parent.lossyScale;
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        /// <summary>Degrees in [0, 360), read back from localRotation in the engine's z, x, y order.</summary>
        public Vector3 localEulerAngles
        {
            get
            {
                Quaternion q = localRotation;
                float sinX = Math.Clamp(2f * (q.w * q.x - q.y * q.z), -1f, 1f);
                float x = MathF.Asin(sinX);
                float y = MathF.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                float z = MathF.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
                return new Vector3(Degrees(x), Degrees(y), Degrees(z));
            }
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        private static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;

        public Vector3 up => rotation * Vector3.up;

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == other) return true;
            }
            return false;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 right => new Vector2(1f, 0f);
        public float magnitude => MathF.Sqrt(x * x + y * y);

        /// <summary>The unsigned angle in degrees between the two directions.</summary>
        public static float Angle(Vector2 from, Vector2 to)
        {
            float lengths = from.magnitude * to.magnitude;
            if (lengths < 1e-15f) return 0f;
            return MathF.Acos(Math.Clamp((from.x * to.x + from.y * to.y) / lengths, -1f, 1f)) * 180f / MathF.PI;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Turns z degrees about z, then x about x, then y about y.</summary>
        public static Quaternion Euler(float x, float y, float z) => About(0f, 1f, 0f, y) * About(1f, 0f, 0f, x) * About(0f, 0f, 1f, z);

        private static Quaternion About(float ax, float ay, float az, float degrees)
        {
            float half = degrees * MathF.PI / 360f, s = MathF.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + w t + q x t, with t = 2 (q x v)
            float tx = 2f * (q.y * v.z - q.z * v.y), ty = 2f * (q.z * v.x - q.x * v.z), tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + q.y * tz - q.z * ty,
                v.y + q.w * ty + q.z * tx - q.x * tz,
                v.z + q.w * tz + q.x * ty - q.y * tx);
        }

        /// <summary>The shorter way from a to b, t clamped to [0, 1].</summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w, sign = 1f;
            if (cos < 0f)
            {
                cos = -cos;
                sign = -1f;
            }
            float wa = 1f - t, wb = t;
            if (cos < 0.9995f)
            {
                float angle = MathF.Acos(cos), sin = MathF.Sin(angle);
                wa = MathF.Sin(wa * angle) / sin;
                wb = MathF.Sin(wb * angle) / sin;
            }
            wb *= sign;
            Quaternion q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        /// <summary>max is excluded.</summary>
        public static int Range(int min, int max) => max <= min ? min : source.Next(min, max);

        /// <summary>max is included.</summary>
        public static float Range(float min, float max) => min + (max - min) * (float)source.NextDouble();
    }

    /// <summary>The host sets both each frame.</summary>
    public static class Time
    {
        /// <summary>
        /// These are plain fields the host writes, unlike Unity's read-only Time.time and
        /// Time.deltaTime.
        /// </summary>
        public static float time;
        public static float deltaTime;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Plays nothing: each clip asked for is recorded in Played.</summary>
    public class AudioSource : Component
    {
        public static readonly List<(AudioClip clip, Vector3 position, float volume)> Played = new List<(AudioClip, Vector3, float)>();

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => Played.Add((clip, position, volume));
    }

    /// <summary>Draws nothing: counts the times it is played.</summary>
    public class ParticleSystem : Component
    {
        public int PlayCount;

        public void Play() => PlayCount++;
    }

    public class TrailRenderer : Component
    {
        public Gradient colorGradient;
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys;
        public GradientAlphaKey[] alphaKeys;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Linear between its keys and flat past the first and the last.</summary>
    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys.OrderBy(k => k.time).ToArray();
        }

        /// <summary>
        /// Unity evaluates each segment as a cubic Hermite curve from the keys' tangents. Here it
        /// is a straight line, so only curves with linear keys agree.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time <= b.time) return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
            }
            return keys[keys.Length - 1].value;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }
}
