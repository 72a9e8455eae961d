// Stand-in for the Unity engine: the player loop (messages, coroutines, Instantiate, destroys, scene loads) and EngineHost, the host's handle on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static TextWriter Output = Console.Out;
        public static string ResourcesPath = "Resources", PersistentDataPath = ".", DataPath = ".";
        public static int ScreenWidth = 720, ScreenHeight = 1280;
        public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static List<string> SceneOrder = new List<string>();
        public static Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
        public static bool QuitRequested;
        public static string Clipboard;

        public static void Reset()
        {
            foreach (var g in Engine.objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            Engine.objects.Clear(); Engine.keep.Clear(); Engine.pendingDestroy.Clear(); Engine.deferred.Clear(); Engine.cos.Clear(); Engine.posted.Clear();
            Engine.building = Engine.defer = 0; Engine.levels.Clear(); Engine.quit = false;
            Engine.frame = 0; Engine.hover = Engine.down = null;
            Application.loadedLevelName = ""; Resources.cache.Clear(); PlayerPrefs.prefs.Clear();
            Input.Clear(); GUI.Clear(); AudioListener.pause = false; Random.rng = new System.Random(0);
            QuitRequested = false; Clipboard = null;
        }
        public static void LoadScene(string name) => Engine.Load(name);
        public static void Frame() => Engine.Frame();
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
        public static void RunSeconds(float s) => RunFrames(Mathf.CeilToInt(s / Time.deltaTime - 1e-3f));
        public static void Touch(float x, float y) => Input.steps.Add(() => Input.Press(x, y));
        public static void Drag(float x, float y) => Input.steps.Add(() => Input.Move(x, y));
        // Two fingers in one frame: the first at (x, y), the second at (x2, y2).
        public static void Touch(float x, float y, float x2, float y2) => Input.steps.Add(() => { Input.Press(x, y); Input.Press2(x2, y2); });
        public static void Drag(float x, float y, float x2, float y2) => Input.steps.Add(() => { Input.Move(x, y); Input.Move2(x2, y2); });
        public static void Release(float x, float y) => Input.steps.Add(() => Input.Lift(x, y));
        public static void Click(float x, float y) { Touch(x, y); Release(x, y); }
        public static void Key(KeyCode k) => Input.steps.Add(() => Input.keys.Add(k));
        public static void Pause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
        // The animator's current state and its integer parameters, as the art would show them.
        public static string AnimatorState(Animator animator) => animator.GetCurrentAnimatorStateInfo(0).name
            + string.Concat(animator.ints.OrderBy(p => p.Key).Select(p => " " + p.Key + "=" + p.Value));
        public static void PressGuiButton(string label) => GUI.pendingPress = label;
        // Typed text goes to the next TextField drawn (after a Label with that text, when a label is given).
        public static void TypeGuiText(string text) => GUI.pendingText.Add((null, text));
        public static void TypeGuiText(string label, string text) => GUI.pendingText.Add((label, text));
        // As the Android plugin's UnitySendMessage: every component of the named active object that has the method gets the string.
        public static void SendMessage(string objectName, string methodName, string arg)
        {
            var go = GameObject.Find(objectName);
            if (!go) { Debug.LogError("SendMessage: object " + objectName + " not found!"); return; }
            bool got = false;
            foreach (var c in go.comps.OfType<MonoBehaviour>().ToArray())
            {
                var m = Engine.Method(c.GetType(), methodName, 1) ?? Engine.Method(c.GetType(), methodName, 0);
                if (m == null) continue;
                got = true; Engine.Invoke(c, m, m.GetParameters().Length == 1 ? new object[] { arg } : null);
            }
            if (!got) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        // The plug-in's UnitySendMessage from its own thread: delivered on the main thread at the start of the
        // next frame, or of the first frame after DELAY seconds (a dialog of the device's that the user answers).
        public static void PostMessage(string objectName, string methodName, string arg, float delay = 0) => Engine.posted.Add((Time.time + delay, () => SendMessage(objectName, methodName, arg)));
    }

    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static HashSet<GameObject> keep = new HashSet<GameObject>();
        internal static List<Object> pendingDestroy = new List<Object>();
        internal static List<Component> deferred = new List<Component>();
        internal static List<Coroutine> cos = new List<Coroutine>();
        internal static List<(float due, Action send)> posted = new List<(float, Action)>();
        internal static int building, defer, frame;
        // Scene loads asked for, in order; one is carried out at the end of each frame.
        internal static List<(string name, AsyncOperation op)> levels = new List<(string, AsyncOperation)>();
        internal static bool quit;
        internal static GameObject hover, down;

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo Method(Type t, string name, int args)
        {
            if (methods.TryGetValue((t, name, args), out var m)) return m;
            for (var b = t; b != null && b != typeof(MonoBehaviour) && m == null; b = b.BaseType)
                m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[(t, name, args)] = m;
        }
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
            return null;
        }
        internal static object Call(Component c, string name, object[] args)
        {
            var m = Method(c.GetType(), name, args?.Length ?? 0);
            return m == null ? null : Invoke(c, m, args);
        }
        internal static void Send(Component c, string msg, params object[] args)
        {
            if (c is MonoBehaviour && !c.destroyed && Call(c, msg, args.Length == 0 ? null : args) is IEnumerator e) Start((MonoBehaviour)c, e);
        }
        static IEnumerable<Behaviour> Live() => objects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy)
            .SelectMany(g => g.comps.ToArray()).OfType<Behaviour>().Where(b => b.enabledState && !b.destroyed);
        internal static void Broadcast(string msg, params object[] args) { foreach (var b in Live().OfType<MonoBehaviour>().ToArray()) Send(b, msg, args); }

        // Awake once and OnEnable when a component's object is active (deferred while a scene, prefab or clone is being built).
        internal static void Woken(Component c)
        {
            if (defer > 0) { deferred.Add(c); return; }
            if (!(c is Behaviour b) || b.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awake) { b.awake = true; Send(b, "Awake"); }
            if (b.on && !b.enabledState && !b.destroyed && b.go.activeInHierarchy) { b.enabledState = true; b.Enabled(); Send(b, "OnEnable"); }
        }
        static void Flush()
        {
            if (--defer > 0) return;
            var l = deferred.ToArray(); deferred.Clear();
            foreach (var c in l) Woken(c);
        }
        internal static void Refresh(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            foreach (var c in go.comps.ToArray()) if (now) Woken(c); else c.Sleep();
            foreach (Transform t in go.transform.kids.ToArray()) if (t.go.active) Refresh(t.go, was);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            if (routine == null) return co;
            co.stack.Push(routine);
            if (Step(co)) cos.Add(co);
            return co;
        }
        // Runs the coroutine to its next yield; false when it has finished.
        static bool Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var e = co.stack.Peek(); bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); break; }
                if (!more) { co.stack.Pop(); continue; }
                if (e.Current is IEnumerator inner) { co.stack.Push(inner); continue; }
                co.wait = e.Current; co.frame = frame;
                return true;
            }
            co.done = true; return false;
        }
        static bool Ready(object w) => w is WWW www ? www.isDone : w is AsyncOperation op ? op.isDone : !(w is Coroutine c) || c.done;

        internal static void Frame()
        {
            frame++;
            Input.Advance();
            var messages = posted.Where(m => m.due <= Time.time).ToArray(); posted.RemoveAll(messages.Contains); foreach (var m in messages) m.send();
            MouseEvents();
            // Objects made by a Start are started too before this frame's Updates, as in the engine.
            for (Behaviour[] due; (due = Live().Where(b => !b.started).ToArray()).Length > 0;) foreach (var b in due) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live().Where(b => b.started)) Send(b, "Update");
            foreach (var co in cos.ToArray())
            {
                if (co.done || !co.owner || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (co.frame < frame && Ready(co.wait)) Step(co);
            }
            cos.RemoveAll(c => c.done);
            foreach (var a in Live().OfType<Animator>()) a.Tick();
            foreach (var b in Live().Where(b => b.started)) Send(b, "LateUpdate");
            foreach (var b in Live().OfType<Camera>()) foreach (var c in b.go.comps.ToArray()) { Send(c, "OnPreRender"); Send(c, "OnPostRender"); }
            GUI.Begin();
            bool up = GUI.press != null || Input.GetMouseButtonUp(0);
            Vector2 at = GUI.press != null || !up ? Vector2.zero : new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            // Each behaviour gets one OnGUI a frame, as either MouseUp or Repaint; Unity calls
            // OnGUI once per event, with a Layout event before each.
            foreach (var b in Live().Where(b => b.started)) { Event.current = new Event { type = up ? EventType.MouseUp : EventType.Repaint, mousePosition = at }; Send(b, "OnGUI"); }
            GUI.End();
            EndOfFrame();
        }
        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0) { var l = pendingDestroy.ToArray(); pendingDestroy.Clear(); foreach (var o in l) Object.DestroyImmediate(o); }
            objects.RemoveAll(g => g.destroyed);
            if (levels.Count > 0) { var l = levels[0]; levels.RemoveAt(0); Load(l.name); l.op.done = true; }
            if (quit && !EngineHost.QuitRequested) { EngineHost.QuitRequested = true; Broadcast("OnApplicationQuit"); }
        }

        internal static void Load(string name)
        {
            if (!EngineHost.Scenes.TryGetValue(name, out var build)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parent == null && !keep.Contains(g)) g.Kill();
            objects.RemoveAll(g => g.destroyed);
            EngineHost.Output.WriteLine("[Application] LoadLevel " + name);
            Application.loadedLevelName = name;
            defer++;
            try { build(); } finally { Flush(); }
        }

        static void MouseEvents()
        {
            GameObject go = null;
            foreach (var cam in Live().OfType<Camera>().OrderByDescending(c => c.depth))
                if (Physics.Cast(cam.ScreenPointToRay(Input.mousePosition), float.MaxValue, cam.cullingMask, out var hit)) { go = hit.collider.gameObject; break; }
            // Only enter, exit, down and up are sent; Unity also sends OnMouseOver each frame
            // while over, OnMouseDrag while held and OnMouseUpAsButton on release over the pressed
            // object.
            if (go != hover) { if (hover) SendAll(hover, "OnMouseExit"); if (go) SendAll(go, "OnMouseEnter"); hover = go; }
            if (Input.GetMouseButtonDown(0)) { down = go; if (go) SendAll(go, "OnMouseDown"); }
            if (Input.GetMouseButtonUp(0)) { if (down) SendAll(down, "OnMouseUp"); down = null; }
        }
        static void SendAll(GameObject go, string msg) { foreach (var b in go.comps.ToArray().OfType<MonoBehaviour>()) if (b.enabledState) Send(b, msg); }

        // Instantiate: copies the object tree and the components' serialized fields; references into the copied tree go to the copies.
        internal static Object Clone(Object original, Vector3? pos, Quaternion rot)
        {
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            defer++;
            try
            {
                var copy = CopyTree(src, null, map);
                copy.name = src.name + "(Clone)";
                copy.transform.localPosition = pos ?? src.transform.position;
                copy.transform.localRotation = pos.HasValue ? rot : src.transform.rotation;
                foreach (var kv in map) if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, c.GetType(), map, 0);
                return map[original];
            }
            finally { Flush(); }
        }
        static GameObject CopyTree(GameObject src, GameObject parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, active = src.active };
            Transform s = src.transform, t = g.transform;
            map[src] = g; map[s] = t;
            t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
            if (parent != null) t.SetParentLocal(parent.transform);
            foreach (var c in src.comps.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g; g.comps.Add(n); map[c] = n; deferred.Add(n);
            }
            foreach (Transform k in s.kids) CopyTree(k.go, g, map);
            return g;
        }
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var r)) return r;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngine(t) || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))) l.Add(f);
            return fieldCache[type] = l.ToArray();
        }
        static bool IsEngine(Type t) => t.Namespace == "UnityEngine";
        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (src is Behaviour b) ((Behaviour)dst).on = b.on;
            foreach (var f in Fields(type))
                if (Copy(f.GetValue(src), map, depth, IsEngine(f.DeclaringType), out var v)) f.SetValue(dst, v);
        }
        static bool Copy(object v, Dictionary<Object, Object> map, int depth, bool all, out object r)
        {
            r = v;
            // Delegates are passed on by reference, so a clone shares the original's public
            // delegate fields, whereas Unity does not serialize delegates and copies none on
            // Instantiate.
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) r = m; return true; }
            var t = v.GetType();
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { if (!Copy(a.GetValue(i), map, depth, all, out var e)) return false; n.SetValue(e, i); }
                r = n; return true;
            }
            if (v is IList l && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in l) { if (!Copy(x, map, depth, all, out var e)) return false; n.Add(e); }
                r = n; return true;
            }
            if (all)
            {
                if (v is IDictionary d) { var n = (IDictionary)Activator.CreateInstance(t); foreach (DictionaryEntry x in d) n[x.Key] = x.Value; r = n; }
                return true;
            }
            // Nested serializable classes are copied to at most seven levels below the component,
            // where Unity's serialization limit is ten.
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly || depth >= 7) return false;
            var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            r = c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, r, t, map, depth + 1);
            return true;
        }
    }
}
