// Stand-in for smaller Unity engine types (not the engine): Camera (Camera.main), Cursor,
// ParticleSystem (kept settings, no particles), Renderer/LineRenderer/TrailRenderer with their
// materials, Material (kept colours), JsonUtility, and the UnityEngine.Profiling and
// Unity.Collections namespaces the game imports. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera in the scene.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A view of the system's main settings; its setters write through to the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve startDelay { get => system.startDelay; set => system.startDelay = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public bool startSize3D { get => system.startSize3D; set => system.startSize3D = value; }
            public MinMaxCurve startSizeX { get => system.startSizeX; set => system.startSizeX = value; }
            public MinMaxCurve startSizeY { get => system.startSizeY; set => system.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => system.startSizeZ; set => system.startSizeZ = value; }
        }

        /// <summary>A view of the system's emission shape; its setters write through to the system.</summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public float radius { get => system.shapeRadius; set => system.shapeRadius = value; }
        }

        [SerializeField] private MinMaxCurve startDelay;
        [SerializeField] private MinMaxCurve startSize = 1f;
        [SerializeField] private bool startSize3D;
        [SerializeField] private MinMaxCurve startSizeX = 1f;
        [SerializeField] private MinMaxCurve startSizeY = 1f;
        [SerializeField] private MinMaxCurve startSizeZ = 1f;
        [SerializeField] private float shapeRadius = 1f;

        [NonSerialized] private bool playing;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => playing;

        /// <summary>
        /// Play only sets a flag, so isPlaying stays true until Stop or deactivation. In Unity, a
        /// system that does not loop stops playing by itself once it has finished and its particles
        /// have died.
        /// </summary>
        public void Play() { playing = true; }

        public void Stop() { playing = false; }

        internal override void EngineDeactivated() => Stop();
    }

    public class Material : Object
    {
        [NonSerialized] private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        [NonSerialized] private Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();

        public Material() { name = "Material"; }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
        }

        /// <summary>The main colour, the "_Color" property.</summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string name, Color value) { colors[name] = value; }

        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : Color.white;

        public void SetTextureOffset(string name, Vector2 value) { textureOffsets[name] = value; }
    }

    public class Renderer : Component
    {
        /// <summary>The materials shared with other renderers, as set up by the scene.</summary>
        public Material[] sharedMaterials = new Material[0];

        [NonSerialized] private Material[] instances;

        /// <summary>This renderer's own copies of its materials, made on first use, as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                if (instances == null)
                {
                    instances = new Material[sharedMaterials.Length];
                    for (int i = 0; i < instances.Length; i++)
                        instances[i] = sharedMaterials[i] != null ? new Material(sharedMaterials[i]) : null;
                }
                return instances;
            }
            set => instances = value;
        }

        public Material material => materials.Length > 0 ? materials[0] : null;
    }

    public class LineRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    /// <summary>
    /// Public and [SerializeField] fields (not [NonSerialized]) of numbers, bools, strings, enums
    /// and nested [Serializable] types. Bad JSON throws ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json ?? ""); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                return (T)Read(doc.RootElement, typeof(T));
            }
        }

        // The fields Unity's serialiser keeps, as Instantiate copies them.
        private static IEnumerable<FieldInfo> Fields(Type type) =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(Engine.Serialised);

        private static void Write(StringBuilder sb, object value)
        {
            switch (value)
            {
                case bool b: sb.Append(b ? "true" : "false"); return;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case string s: sb.Append(JsonSerializer.Serialize(s)); return;
                case Enum e: sb.Append(Convert.ToInt64(e, CultureInfo.InvariantCulture)); return;
            }
            if (value.GetType().IsPrimitive) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(value.GetType()))
            {
                object fieldValue = f.GetValue(value);
                if (fieldValue == null || !Supported(f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                sb.Append('"').Append(f.Name).Append("\":");
                Write(sb, fieldValue);
            }
            sb.Append('}');
        }

        /// <summary>
        /// Arrays and generic types such as List&lt;T&gt; are left out here, so their fields are
        /// neither written nor read. Unity's JsonUtility serialises arrays and List&lt;T&gt;
        /// fields.
        /// </summary>
        private static bool Supported(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string)
            || ((t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsArray && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t));

        // Returns null when the JSON value does not fit the type; the field then keeps its value.
        private static object Read(JsonElement e, Type type)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return type == typeof(bool) ? e.GetBoolean() : null;
                case JsonValueKind.String:
                    return type == typeof(string) ? e.GetString() : null;
                case JsonValueKind.Number:
                    if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
                    if (type.IsPrimitive && type != typeof(bool) && type != typeof(char))
                        return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
                    return null;
                case JsonValueKind.Object:
                    if (type.IsPrimitive || type.IsEnum || !Supported(type)) return null;
                    object target = Activator.CreateInstance(type, true);
                    foreach (FieldInfo f in Fields(type))
                    {
                        if (!e.TryGetProperty(f.Name, out JsonElement v)) continue;
                        object value = Read(v, f.FieldType);
                        if (value != null) f.SetValue(target, value);
                    }
                    return target;
                default:
                    return null;
            }
        }
    }
}

namespace UnityEngine.Profiling
{
    // Imported by the game but not called: the namespace needs a type to exist.
    public static class Profiler { }
}

namespace Unity.Collections
{
    // Imported by the game but not called: the namespace needs a type to exist.
    public enum Allocator { Temp, TempJob, Persistent }
}
