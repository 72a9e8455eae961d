// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => id;
        internal Object CloneAsset() { var o = (Object)MemberwiseClone(); o.id = ++nextId; o.name = name + "(Clone)"; return o; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => id;
        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !Dead(exists);

        public static void Destroy(Object obj) { if (obj) Engine.pendingDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            // A Transform is silently left in place here. Unity refuses to destroy a Transform and
            // logs an error.
            if (obj is GameObject go) go.Kill();
            else if (obj is Component c) { if (c is Transform) return; c.Sleep(); c.destroyed = true; c.gameObject.comps.Remove(c); }
            else obj.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity only honours this call on a root object and warns otherwise. Here a child
            // makes its whole root hierarchy survive.
            if (go) Engine.keep.Add(go.transform.root.gameObject);
        }
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        // As in the engine, the array's own type is the type asked for, so (Camera[]) casts work.
        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found = Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => type.IsAssignableFrom(typeof(GameObject)) ? new Object[] { g } : g.comps.Where(type.IsInstanceOfType).Cast<Object>()).ToArray();
            Object[] typed = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(typed, 0);
            return typed;
        }
        public static Object Instantiate(Object original) => Engine.Clone(original, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, position, rotation);
    }

    public class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool asset, active = true;
        Transform tr;
        public string tag = "Untagged";
        public int layer { get; set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            asset = Engine.building > 0;
            if (!asset) Engine.objects.Add(this);
            tr = new Transform(); tr.go = this; comps.Add(tr);
        }
        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !asset && !destroyed && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy; active = value;
            Engine.Refresh(this, was);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this; comps.Add(c);
            Engine.Woken(c);
            return c;
        }
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type);
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public T[] GetComponents<T>() where T : Component => comps.OfType<T>().ToArray();
        internal IEnumerable<Component> InChildren(Type t)
        {
            if (!active) yield break;
            foreach (var c in comps) if (t.IsInstanceOfType(c)) yield return c;
            foreach (Transform ch in tr.kids.ToArray()) foreach (var c in ch.go.InChildren(t)) yield return c;
        }
        public Component GetComponentInChildren(Type t) => InChildren(t).FirstOrDefault();
        public T GetComponentInChildren<T>() where T : Component => (T)GetComponentInChildren(typeof(T));
        public T[] GetComponentsInChildren<T>() where T : Component => InChildren(typeof(T)).Cast<T>().ToArray();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Camera camera => GetComponent<Camera>();
        public Collider collider => GetComponent<Collider>();
        public GUITexture guiTexture => GetComponent<GUITexture>();

        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in Engine.objects)
                if (!g.destroyed && g.activeInHierarchy && g.name == parts[0] && (parts.Length == 1 || g.tr.parent == null))
                {
                    var t = parts.Length == 1 ? g.tr : g.tr.Find(string.Join("/", parts.Skip(1)));
                    if (t && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }
        /// <summary>
        /// A tag that was never defined simply matches nothing here. Unity throws for an undefined
        /// tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        internal void Kill()
        {
            bool was = activeInHierarchy;
            foreach (Transform ch in tr.kids.ToArray()) ch.go.Kill();
            if (was) foreach (var c in comps) c.Sleep();
            foreach (var c in comps) c.destroyed = true;
            destroyed = true;
            if (tr.parent != null) tr.parent.kids.Remove(tr);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public Component GetComponent(Type type) => go.GetComponent(type);
        public Component GetComponent(string type) => go.GetComponent(type);
        public T GetComponent<T>() where T : Component => go.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => go.GetComponents<T>();
        public Component GetComponentInChildren(Type t) => go.GetComponentInChildren(t);
        public T GetComponentInChildren<T>() where T : Component => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => go.GetComponentsInChildren<T>();
        public Renderer renderer => go.renderer;
        public Animation animation => go.animation;
        public AudioSource audio => go.audio;
        public Camera camera => go.camera;
        public Collider collider => go.collider;
        public GUITexture guiTexture => go.guiTexture;
        internal virtual void Sleep() { }
    }

    public class Behaviour : Component
    {
        internal bool on = true, awake, enabledState, started;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (value) Engine.Woken(this); else Sleep(); }
        }
        internal virtual void Enabled() { }
        internal override void Sleep() { if (!enabledState) return; enabledState = false; Engine.Send(this, "OnDisable"); }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
        public Coroutine StartCoroutine(string methodName) => Engine.Start(this, Engine.Call(this, methodName, null) as IEnumerator);
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> kids = new List<Transform>();
        Transform up;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent
        {
            get => up;
            set
            {
                if (value == up) return;
                Vector3 p = position, s = lossyScale; Quaternion r = rotation; bool was = go.activeInHierarchy;
                up?.kids.Remove(this); up = value; up?.kids.Add(this);
                position = p; rotation = r;
                if (up != null) { var ps = up.lossyScale; s = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z); }
                localScale = s;
                Engine.Refresh(go, was);
            }
        }
        internal void SetParentLocal(Transform p) { up = p; p.kids.Add(this); }
        internal Transform root => up == null ? this : up.root;
        internal Vector3 lossyScale => up == null ? localScale : Vector3.Scale(up.lossyScale, localScale);
        public Vector3 position
        {
            get => up == null ? localPosition : up.rotation * Vector3.Scale(up.lossyScale, localPosition) + up.position;
            set
            {
                if (up == null) { localPosition = value; return; }
                Vector3 s = up.lossyScale, v = up.rotation.Inverse * (value - up.position);
                localPosition = new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
            }
        }
        public Quaternion rotation
        {
            get => up == null ? localRotation : up.rotation * localRotation;
            set => localRotation = up == null ? value : up.rotation.Inverse * value;
        }
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        /// <summary>
        /// The translation is added in world space here. Unity's Translate with no Space argument
        /// moves along the object's local axes.
        /// </summary>
        public void Translate(Vector3 translation) => position += translation;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (var part in name.Split('/'))
                if ((t = t.kids.FirstOrDefault(k => k.name == part)) == null) return null;
            return t;
        }
        public Transform FindChild(string name) => Find(name);
    }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { internal Type type; public RequireComponent(Type requiredComponent) { type = requiredComponent; } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
}
