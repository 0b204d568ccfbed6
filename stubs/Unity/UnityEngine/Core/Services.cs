// Stand-in for Unity's static services: Time, Screen, Input, Debug (logs go to standard error),
// Application, SystemInfo, and Resources, which reads JSON assets from Resources/ beside the
// program: text assets, materials and prefabs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// The device is imitated with fixed values or values from the .NET runtime: the screen size
    /// follows only the orientation, memory and language come from the process and its culture, and
    /// the input arrays are set through internal members and cleared by ClearEdges and Reset.
    /// Resources turns JSON files under the program's folder into assets and caches each one by
    /// file path until Reset marks them all destroyed.
    /// </summary>
    public static class Time
    {
        /// <summary>Seconds since the last frame (at most a third of a second).</summary>
        public static float deltaTime { get; internal set; }
        /// <summary>Seconds at the start of this frame, the sum of the frames' deltaTime.</summary>
        public static float time { get; internal set; }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    /// <summary>A 1080x1920 device screen, 1920x1080 when turned to landscape.</summary>
    public static class Screen
    {
        static ScreenOrientation current = ScreenOrientation.Portrait;
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static ScreenOrientation orientation
        {
            get => current;
            set
            {
                current = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                if (portrait || value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight)
                    (width, height) = portrait ? (1080, 1920) : (1920, 1080);
            }
        }

        internal static void Reset() => (current, width, height) = (ScreenOrientation.Portrait, 1080, 1920);
    }

    /// <summary>The mouse, driven by the stand-in player's tap command; there are no touches.</summary>
    public static class Input
    {
        internal static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => 0;
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];

        internal static void ClearEdges() { Array.Clear(down); Array.Clear(up); }
        internal static void Reset() { ClearEdges(); Array.Clear(held); mousePosition = Vector3.zero; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        void Log(string tag, object message);
        void Log(LogType logType, string tag, object message);
        void LogException(Exception exception);
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new ConsoleLogger();

        public static void Log(object message) => unityLogger.Log(LogType.Log, null, message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, null, message);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, null, message);
        public static void LogException(Exception exception) => unityLogger.LogException(exception);

        sealed class ConsoleLogger : ILogger
        {
            public void Log(string tag, object message) => Log(LogType.Log, tag, message);

            public void Log(LogType logType, string tag, object message) =>
                Console.Error.WriteLine((logType == LogType.Log ? "" : logType + ": ") + (tag == null ? "" : tag + ": ") + message);

            public void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    public static class Application
    {
        /// <summary>$UNITY_PERSISTENT_DATA_PATH, else a folder named after the program under the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                        Assembly.GetEntryAssembly()?.GetName().Name ?? "player");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The language of the current UI culture (from LANG).</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (culture.TwoLetterISOLanguageName == "zh")
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO")
                        ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                while (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture)) culture = culture.Parent;
                return Enum.TryParse(culture.EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>Megabytes of graphics memory, as a typical device reports.</summary>
        public static int graphicsMemorySize => 2048;
        /// <summary>
        /// Unity reports the device's system memory, while this stub reports the memory the .NET
        /// garbage collector gives as available to the process, shifted right by 20 to turn bytes
        /// into megabytes.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly (string suffix, Type type)[] kinds = { (".prefab.json", typeof(GameObject)), (".mat.json", typeof(Material)), (".json", typeof(TextAsset)) };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>The asset at the path under Resources/, loaded once; null when there is none.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var (suffix, type) in kinds)
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + suffix);
                if (!systemTypeInstance.IsAssignableFrom(type) || !File.Exists(file)) continue;
                if (!loaded.TryGetValue(file, out var asset))
                {
                    var text = File.ReadAllText(file);
                    var name = Path.GetFileName(path);
                    loaded[file] = asset = type == typeof(TextAsset) ? new TextAsset(text) { name = name }
                        : type == typeof(Material) ? new Material(Shader.Find((string)JObject.Parse(text)["shader"])) { name = name }
                        : Prefab.Build(name, JObject.Parse(text));
                }
                return asset;
            }
            return null;
        }

        /// <summary>
        /// Nothing is unloaded in this stub and the returned operation is already done, while Unity
        /// unloads the assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };

        internal static void Reset()
        {
            foreach (var asset in loaded.Values) asset.destroyed = true;
            loaded.Clear();
        }
    }

    /// <summary>
    /// Builds a prefab asset from its JSON form: hierarchy path ("" the root, "a/b" child b of child a)
    /// to {"components": [type names], "size": [w, h], "active": bool}. Then every script field of
    /// GameObject or Component type still null is bound to the child named after it, made when
    /// missing, until nothing is left to bind.
    /// </summary>
    static class Prefab
    {
        internal static GameObject Build(string name, JObject spec)
        {
            var root = new GameObject(name, false) { isAsset = true };
            foreach (var entry in spec.Properties().OrderBy(p => p.Name.Length == 0 ? 0 : p.Name.Split('/').Length))
            {
                var go = root;
                if (entry.Name.Length > 0) foreach (var part in entry.Name.Split('/')) go = Child(go, part);
                var o = (JObject)entry.Value;
                foreach (var typeName in o["components"]?.Values<string>() ?? Enumerable.Empty<string>())
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                    if (type == null) Debug.LogError($"Prefab {name}: no type {typeName}");
                    else if (go.GetComponent(type) == null) go.AddComponent(type);
                }
                if (o["size"] is JArray size) ((RectTransform)go.transform).sizeDelta = new Vector2((float)size[0], (float)size[1]);
                if (o["active"] != null) go.activeSelf = (bool)o["active"];
            }
            for (int pass = 0; pass < 16 && Bind(root); pass++) { }
            return root;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var found = parent.transform.children.Find(t => t.name == name);
            if (found != null) return found.gameObject;
            var child = new GameObject(name, false);
            child.transform.Attach(parent.transform);
            return child;
        }

        static bool Bind(GameObject root)
        {
            bool bound = false;
            foreach (var go in GameObject.Walk(root).ToList())
                foreach (var c in go.components.ToList())
                    foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    {
                        var ft = f.FieldType;
                        if (!(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) || f.GetValue(c) != null
                            || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector))
                            || f.DeclaringType.Namespace?.StartsWith("UnityEngine") == true && !f.IsDefined(typeof(AutoBindAttribute)))
                            continue;
                        var child = Child(go, f.Name);
                        var value = ft == typeof(GameObject) ? child : child.GetComponent(ft) ?? (ft.IsAbstract ? null : (Object)child.AddComponent(ft));
                        if (value == null) continue;
                        f.SetValue(c, value);
                        bound = true;
                    }
            return bound;
        }
    }
}
