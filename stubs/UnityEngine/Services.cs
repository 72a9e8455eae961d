// Stand-in for the Unity engine: Application, Resources, PlayerPrefs, Debug, Time, Screen, Input, SystemInfo, Handheld, WWW/WWWForm and the yield types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Escape = 27, RightShift = 303, LeftShift = 304 }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner; internal Stack<System.Collections.IEnumerator> stack = new Stack<System.Collections.IEnumerator>();
        internal object wait; internal int frame; internal bool done;
    }
    public class AsyncOperation : YieldInstruction
    {
        internal bool done = true;
        public bool isDone => done;
        public float progress => done ? 1 : 0;
    }

    public static class Application
    {
        /// <summary>
        /// Platform, language and reachability are fixed values here, whatever the host runs on;
        /// Unity reports the real device and connection.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string dataPath => EngineHost.DataPath;
        public static string persistentDataPath => EngineHost.PersistentDataPath;
        public static string loadedLevelName { get; internal set; } = "";
        static string Name(int i) => i >= 0 && i < EngineHost.SceneOrder.Count ? EngineHost.SceneOrder[i] : "#" + i;
        public static void LoadLevel(string name) => LoadLevelAsync(name);
        public static void LoadLevel(int index) => LoadLevel(Name(index));
        public static AsyncOperation LoadLevelAsync(string levelName) { var op = new AsyncOperation { done = false }; Engine.levels.Add((levelName, op)); return op; }
        public static AsyncOperation LoadLevelAsync(int index) => LoadLevelAsync(Name(index));
        public static void OpenURL(string url) => EngineHost.Output.WriteLine("[Application] OpenURL " + url);
        public static void Quit() { EngineHost.Output.WriteLine("[Application] Quit"); Engine.quit = true; }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
        public static Object Load(string path) => Load(path, null);
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        static Object Load(string path, Type type)
        {
            var key = path + "|" + type;
            if (cache.TryGetValue(key, out var hit) && hit) return hit;
            Object o = null;
            if ((type == null || !typeof(TextAsset).IsAssignableFrom(type)) && EngineHost.Prefabs.TryGetValue(path, out var build))
            {
                Engine.building++;
                try { o = build(); } finally { Engine.building--; }
                if (type != null && typeof(Component).IsAssignableFrom(type)) o = ((GameObject)o).GetComponent(type);
            }
            else if (type == null || type.IsAssignableFrom(typeof(TextAsset)))
            {
                var file = new[] { ".bytes", ".txt", ".json", ".xml", ".csv", "" }.Select(e => Path.Combine(EngineHost.ResourcesPath, path + e)).FirstOrDefault(File.Exists);
                if (file != null) o = new TextAsset { name = Path.GetFileName(path), data = File.ReadAllBytes(file) };
            }
            else if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                // Any other concrete asset type is made up with the path's file name whether or
                // not such a resource exists; Unity returns null for a path it cannot find.
                o = type == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileName(path);
            }
            if (o) cache[key] = o;
            return o;
        }
        /// <summary>
        /// The operation is finished at once; Unity's runs over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> prefs = new Dictionary<string, string>();
        public static string GetString(string key) => prefs.TryGetValue(key, out var v) ? v : "";
    }

    public static class Debug
    {
        static void Out(string p, object m) => EngineHost.Output.WriteLine(p + (m ?? "Null"));
        public static void Log(object message) => Out("[Log] ", message);
        /// <summary>
        /// The context object is ignored; Unity uses it to select that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Out("[Log] ", message);
        public static void LogWarning(object message) => Out("[Warning] ", message);
        public static void LogError(object message) => Out("[Error] ", message);
        public static void LogException(Exception exception) => Out("[Exception] ", exception.GetType().FullName + ": " + exception.Message + " " + exception.StackTrace?.Split('\n')[0].Trim());
        /// <summary>
        /// Draws nothing; Unity draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed thirtieth of a second per frame, so time is the frame count over 30; Unity
        /// measures the real frame time.
        /// </summary>
        public static float deltaTime => 1f / 30f;
        public static float time => Engine.frame * deltaTime;
    }

    public static class Screen
    {
        public static int width => EngineHost.ScreenWidth;
        public static int height => EngineHost.ScreenHeight;
    }

    public struct Touch
    {
        public TouchPhase phase { get; internal set; }
        public Vector2 position { get; internal set; }
    }

    public static class Input
    {
        internal static List<Action> steps = new List<Action>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static TouchPhase? phase, phase2;
        static Vector3 mouse, mouse2;
        static bool held, pressed, lifted;
        internal static void Clear() { steps.Clear(); keys.Clear(); phase = phase2 = null; mouse = mouse2 = default; held = pressed = lifted = false; }
        // Ages last frame's edges, then applies the next queued host input (one a frame).
        internal static void Advance()
        {
            keys.Clear(); pressed = lifted = false;
            if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) phase = null;
            else if (phase != null) phase = TouchPhase.Stationary;
            if (phase2 == TouchPhase.Ended || phase == null) phase2 = null;
            else if (phase2 != null) phase2 = TouchPhase.Stationary;
            if (steps.Count > 0) { var s = steps[0]; steps.RemoveAt(0); s(); }
        }
        internal static void Press(float x, float y) { phase = TouchPhase.Began; mouse = new Vector3(x, y, 0); held = pressed = true; }
        internal static void Move(float x, float y) { if (phase == null) Press(x, y); else { phase = TouchPhase.Moved; mouse = new Vector3(x, y, 0); } }
        internal static void Lift(float x, float y) { if (phase == null) return; phase = TouchPhase.Ended; mouse = new Vector3(x, y, 0); held = false; lifted = true; if (phase2 != null) phase2 = TouchPhase.Ended; }
        // A second finger, down only while the first is.
        internal static void Press2(float x, float y) { if (phase == null) return; phase2 = TouchPhase.Began; mouse2 = new Vector3(x, y, 0); }
        internal static void Move2(float x, float y) { if (phase2 == null) Press2(x, y); else { phase2 = TouchPhase.Moved; mouse2 = new Vector3(x, y, 0); } }
        public static int touchCount => phase == null ? 0 : phase2 == null ? 1 : 2;
        public static Touch GetTouch(int index)
        {
            if (index >= touchCount) throw new ArgumentException("Index out of bounds.");
            return index == 0 ? new Touch { phase = phase.Value, position = mouse } : new Touch { phase = phase2.Value, position = mouse2 };
        }
        public static Vector3 mousePosition => mouse;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && lifted;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// Both read the same set, which Advance clears every frame, so a key counts as held only
        /// in the one frame a queued step adds it; Unity's GetKey stays true for as long as the key
        /// is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed device details; Unity reads them from the running device.
        /// </summary>
        public static string deviceUniqueIdentifier => "0123456789abcdef0123456789abcdef";
        public static string graphicsDeviceVersion => "OpenGL ES 2.0";
        public static int graphicsMemorySize => 256;
        public static string operatingSystem => "Android OS 4.4.2 / API-19";
    }

    public static class Handheld
    {
        /// <summary>
        /// Ignores the style; Unity sets the Android activity indicator with it.
        /// </summary>
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() => EngineHost.Output.WriteLine("[Handheld] StartActivityIndicator");
        public static void StopActivityIndicator() => EngineHost.Output.WriteLine("[Handheld] StopActivityIndicator");
    }

    public sealed class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> parts = new List<(string, byte[], string, string)>();
        readonly string boundary = "stand-in-boundary-" + Guid.NewGuid().ToString("N").Substring(0, 16);
        public void AddField(string fieldName, string value) => parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) => parts.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        bool Multi => parts.Any(p => p.file != null);
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = Multi ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" };
        public byte[] data
        {
            get
            {
                if (!Multi) return Encoding.UTF8.GetBytes(string.Join("&", parts.Select(p => WWW.EscapeURL(p.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(p.data)))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var p in parts)
                {
                    W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.name + "\"" + (p.file != null ? "; filename=\"" + p.file + "\"\r\nContent-Type: " + p.mime : "\r\nContent-Type: text/plain; charset=\"utf-8\"") + "\r\n\r\n");
                    ms.Write(p.data, 0, p.data.Length); W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    // A request is answered when it is made (file:// from disk, http(s) by the GameServers stand-in) and reports done from the next frame on (never, when a silent server got it).
    public class WWW : IDisposable
    {
        readonly int madeFrame = Engine.frame;
        byte[] data = new byte[0];
        Texture2D tex;
        public string error { get; }
        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (url.StartsWith("file://"))
            {
                var path = Uri.UnescapeDataString(url.Substring(7));
                if (File.Exists(path)) data = File.ReadAllBytes(path); else error = "Couldn't open file " + path;
            }
            else if (GameServers.Handle(url, postData, headers ?? new Dictionary<string, string>(), out var reply, out var err) && err == null) data = reply ?? new byte[0];
            else error = err ?? "Couldn't resolve host";
        }
        public bool isDone => Engine.frame > madeFrame && error != GameServers.NoAnswer;
        public byte[] bytes => data;
        public string text => Encoding.UTF8.GetString(data);
        public Texture2D texture { get { if (tex == null) { tex = new Texture2D(2, 2); tex.LoadImage(data); } return tex; } }
        public void Dispose() { }
        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
    }
}
