// Stand-in for UnityEngine, the engine: plain objects, components and values, enough for the plug-in's code to run outside the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// There is no Unity == overload here, so a destroyed object does not compare equal to null.
    /// </summary>
    public class Object
    {
        private static int lastInstanceId;
        private int instanceId = ++lastInstanceId;

        public string name { get; set; }

        public int GetInstanceID() => instanceId;

        /// <summary>A new object at the given place, holding a copy of each of the prefab's components.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(original.name + "(Clone)");
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var component in original.components)
            {
                // A shallow copy of every field, private ones included, with reference fields
                // shared with the prefab. Unity copies only serialized fields and gives the clone
                // its own lists and plain objects.
                var copy = (Component)component.MemberwiseClone();
                copy.instanceId = ++lastInstanceId;
                clone.Attach(copy);
            }
            return clone;
        }

        /// <summary>
        /// Destroys at once here, whereas Unity waits until the end of the frame and calls
        /// OnDisable before OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                foreach (var component in gameObject.components.ToArray()) Destroy(component);
            else if (obj is Component component)
            {
                Message(component, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
        }

        /// <summary>Calls a component's engine message (Awake, OnDestroy) when it has one.</summary>
        internal static void Message(Component component, string method)
            => component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name = "GameObject") => this.name = name;

        public Transform transform { get; } = new();

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            // Copied once here, whereas in Unity a component's name is always its GameObject's
            // current name.
            component.name = name;
            components.Add(component);
            Message(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public sealed class Transform
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

        public override string ToString() => FormattableString.Invariant($"({x:0.00}, {y:0.00}, {z:0.00})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new(0, 0, 0, 1);

        /// <summary>The rotation that turns forward (0, 0, 1) towards the direction, keeping up upwards: a turn about y, then a tilt about x.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            float yaw = MathF.Atan2(forward.x, forward.z) / 2, pitch = MathF.Atan2(-forward.y, Mathf.Sqrt(forward.x * forward.x + forward.z * forward.z)) / 2;
            return new(MathF.Cos(yaw) * MathF.Sin(pitch), MathF.Sin(yaw) * MathF.Cos(pitch), -MathF.Sin(yaw) * MathF.Sin(pitch), MathF.Cos(yaw) * MathF.Cos(pitch));
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum TextureFormat { RGBA32 }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Takes the size from the PNG's header; data that is not a PNG is refused.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            // Only the size is read, and only from PNG data, whereas Unity decodes the pixels and
            // also accepts JPG.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)) return false;
            static int BigEndian(byte[] bytes, int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect, pivot = pivot, name = texture.name };
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, object> assets = new();

        /// <summary>Makes an asset loadable under its key; the game's content is registered this way.</summary>
        public static void Register(string key, object asset) => assets[key] = asset;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) where TObject : class
            => new(assets.TryGetValue(key.ToString(), out var asset) ? asset as TObject : null);
    }

    public readonly struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;
        internal AsyncOperationHandle(TObject result) => this.result = result;
        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>Whether this game is the server; set by the host.</summary>
        public static bool active { get; set; }

        /// <summary>Every object spawned for the clients, in order.</summary>
        public static List<GameObject> spawned { get; } = new();

        /// <summary>
        /// Adds the object without checks, whereas Unity's NetworkServer.Spawn needs an active
        /// server and a NetworkIdentity on the object.
        /// </summary>
        public static void Spawn(GameObject obj) => spawned.Add(obj);
    }
}
