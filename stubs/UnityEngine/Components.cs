// Stand-in for the Unity engine: built-in components and assets (camera, colliders and raycasts, renderers, materials, meshes, textures, animation, audio, particles, text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TransparencySortMode { Default, Perspective, Orthographic }

    public class Camera : Behaviour
    {
        /// <summary>
        /// A new camera is orthographic in this stub, while a camera added in Unity starts in
        /// perspective projection.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public TransparencySortMode transparencySortMode { get; set; }
        float? asp;
        public float aspect { get => asp ?? pixelWidth / pixelHeight; set => asp = value; }
        public float pixelWidth => Screen.width;
        public float pixelHeight => Screen.height;
        public static Camera main => Engine.objects.Where(g => g.tag == "MainCamera" && !g.destroyed && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
        // The camera-space offset of a screen point at distance d along the view (+z in camera space).
        Vector3 Local(Vector3 p, float d)
        {
            float h = orthographic ? orthographicSize : d * (float)Math.Tan(fieldOfView * Math.PI / 360);
            return new Vector3((p.x / pixelWidth * 2 - 1) * h * aspect, (p.y / pixelHeight * 2 - 1) * h, d);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * Local(position, position.z);
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = transform.rotation.Inverse * (position - transform.position);
            float h = orthographic ? orthographicSize : l.z * (float)Math.Tan(fieldOfView * Math.PI / 360);
            return new Vector3((l.x / (h * aspect) + 1) / 2 * pixelWidth, (l.y / h + 1) / 2 * pixelHeight, l.z);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            var r = transform.rotation;
            return orthographic ? new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), r * new Vector3(0, 0, 1))
                : new Ray(transform.position, r * Local(position, 1));
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Cast(ray, float.MaxValue, -5, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) => Cast(ray, distance, -5, out hitInfo);
        internal static bool Cast(Ray ray, float distance, int mask, out RaycastHit hit)
        {
            hit = default; float best = distance;
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
            {
                // Layer 2 is skipped even when the mask names it, whereas Unity leaves the Ignore
                // Raycast layer out only through its default mask; each collider is also tested as
                // its world-space box, not its true shape.
                if (!c.enabled || (mask & (1 << c.gameObject.layer)) == 0 || c.gameObject.layer == 2) continue;
                float d = c.bounds.Hit(ray);
                // Only the collider is set on the hit; Unity also fills in the point, normal and
                // distance.
                if (d >= 0 && d <= best) { best = d; hit = new RaycastHit { collider = c }; }
            }
            return hit.collider != null;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual Bounds Local() { var r = renderer; return r ? r.LocalBounds() : new Bounds(Vector3.zero, Vector3.one); }
        public Bounds bounds => Local().Through(transform.localToWorldMatrix);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds Local() => new Bounds(center, size);
    }
    public class MeshCollider : Collider { }

    public class Renderer : Component
    {
        Material mat; Material[] mats;
        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Material material { get => mat ??= new Material(Shader.Find(this is SpriteRenderer ? "Sprites/Default" : "Diffuse")); set { mat = value; mats = null; } }
        public Material[] materials { get => mats ?? new[] { material }; set { mats = value; mat = value?.FirstOrDefault(); } }
        internal virtual Bounds LocalBounds() { var f = GetComponent<MeshFilter>(); return f && f.sharedMesh ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one); }
        public Bounds bounds => LocalBounds().Through(transform.localToWorldMatrix);
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds LocalBounds() => sprite ? sprite.bounds : base.LocalBounds();
    }

    public class Sprite : Object { public Bounds bounds { get; set; } = new Bounds(Vector3.zero, new Vector3(1, 1, 0)); }
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader with that name, unlike Unity, which returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        internal Dictionary<string, object> props = new Dictionary<string, object>();
        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Shader shader { get; set; }
        public void SetFloat(string propertyName, float value) => props[propertyName] = value;
        public void SetTextureOffset(string propertyName, Vector2 offset) => props[propertyName + "_ST.offset"] = offset;
        public void SetTextureScale(string propertyName, Vector2 scale) => props[propertyName + "_ST.scale"] = scale;
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
        /// <summary>
        /// Does nothing in this stub; Unity reorders the mesh data here.
        /// </summary>
        public void Optimize() { }
        /// <summary>
        /// Only the bounds are merged, with each mesh's box moved through its matrix when
        /// useMatrices is set; no vertices or triangles are combined as in Unity.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var ok = combine.Where(c => c.mesh).ToArray();
            if (ok.Length == 0) { bounds = default; return; }
            Bounds B(CombineInstance c) => useMatrices ? c.mesh.bounds.Through(c.transform) : c.mesh.bounds;
            var b = B(ok[0]);
            foreach (var c in ok.Skip(1)) b.Encapsulate(B(c));
            bounds = b;
        }
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
    // RGBA32 pixels, row 0 at the bottom as in the engine; PNG rows run top to bottom.
    public class Texture2D : Texture
    {
        byte[] px;
        public Texture2D(int width, int height) { Resize(width, height); }
        void Resize(int w, int h) { this.width = w; this.height = h; px = new byte[w * h * 4]; }
        int At(int x, int y) => (Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)) * 4;
        public Color GetPixel(int x, int y)
        {
            if (px.Length == 0) return default;
            int i = At(x, y);
            return new Color(px[i] / 255f, px[i + 1] / 255f, px[i + 2] / 255f, px[i + 3] / 255f);
        }
        public void SetPixel(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            int i = At(x, y);
            px[i] = B(c.r); px[i + 1] = B(c.g); px[i + 2] = B(c.b); px[i + 3] = B(c.a);
        }
        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); } catch (Exception) { Resize(8, 8); return false; }
            Resize(img.Width, img.Height);
            int row = width * 4;
            for (int y = 0; y < height; y++) Array.Copy(img.Data, (height - 1 - y) * row, px, y * row, row);
            return true;
        }
        public byte[] EncodeToPNG()
        {
            int row = width * 4; var flip = new byte[px.Length];
            for (int y = 0; y < height; y++) Array.Copy(px, y * row, flip, (height - 1 - y) * row, row);
            var ms = new MemoryStream();
            new ImageWriter().WritePng(flip, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
    }

    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];
        public byte[] bytes => (byte[])data.Clone();
        public string text { get { var s = System.Text.Encoding.UTF8.GetString(data); return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s; } }
    }

    public class AudioClip : Object { public float length { get; set; } }
    public class AnimationClip : Object { public float length { get; set; } }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationState
    {
        internal AnimationClip clip; internal float start = -1;
        public bool enabled { get; set; }
        public string name { get; set; }
        public float weight { get; set; }
    }
    // Legacy animation: clips by name; a clip plays for its length (unknown length: the frame it starts), or until Stop when it loops.
    public class Animation : Behaviour, IEnumerable
    {
        internal List<AnimationState> states = new List<AnimationState>();
        internal Queue<string> queued = new Queue<string>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public void AddClip(AnimationClip clip, string newName) { State(newName).clip = clip; this.clip ??= clip; }
        AnimationState State(string n)
        {
            var s = states.FirstOrDefault(x => x.name == n);
            if (s == null) states.Add(s = new AnimationState { name = n, weight = 1, clip = new AnimationClip { name = n } });
            return s;
        }
        bool Playing(AnimationState s)
        {
            if (!s.enabled) return false;
            var w = wrapMode;
            if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever || Time.time < s.start + s.clip.length + Time.deltaTime * 0.5f) return true;
            s.enabled = false;
            if (queued.Count > 0) { var n = State(queued.Dequeue()); n.enabled = true; n.start = s.start + s.clip.length; return Playing(n); }
            return false;
        }
        public bool isPlaying => states.ToArray().Any(Playing);
        public bool IsPlaying(string name) => states.Any(s => s.name == name && Playing(s));
        public bool Play() => clip != null && Play(clip.name);
        /// <summary>
        /// Any name makes a state and gives true, unlike Unity, which returns false when no clip of
        /// that name has been added.
        /// </summary>
        public bool Play(string animation)
        {
            Stop();
            var s = State(animation); s.enabled = true; s.start = Time.time;
            return true;
        }
        /// <summary>
        /// The switch is instant: fadeLength and mode are ignored, while Unity blends the clips
        /// over fadeLength.
        /// </summary>
        public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation);
        public AnimationState PlayQueued(string animation)
        {
            if (isPlaying) queued.Enqueue(animation); else Play(animation);
            return State(animation);
        }
        public void Stop() { foreach (var s in states) s.enabled = false; queued.Clear(); }
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();
    }

    // The host's stand-in for an animator controller: state tags and lengths, and the rule that picks the next state.
    public class RuntimeAnimatorController : Object
    {
        public string entry = "";
        public Dictionary<string, string> tags = new Dictionary<string, string>();
        public Dictionary<string, float> lengths = new Dictionary<string, float>();
        // (animator, trigger or null on the per-frame check) -> the state to enter, or null to stay.
        public Func<Animator, string, string> transition;
    }
    public struct AnimatorStateInfo
    {
        internal string name, tag; internal float time;
        public int nameHash => Animator.StringToHash("Base Layer." + name);
        public float normalizedTime => time;
        public bool IsTag(string tag) => this.tag == tag;
        public bool IsName(string name) => this.name == name || this.name == "Base Layer." + name;
    }
    public class Animator : Behaviour
    {
        internal Dictionary<string, int> ints = new Dictionary<string, int>();
        internal List<string> triggers = new List<string>();
        RuntimeAnimatorController ctl;
        string state; float start, startNorm;
        public RuntimeAnimatorController runtimeAnimatorController { get => ctl; set { ctl = value; Enter(ctl?.entry); } }
        public static int StringToHash(string name)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) { c ^= b; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (uint)-(int)(c & 1)); }
            return (int)~c;
        }
        // As the engine does, an animator that is (re)enabled starts over in its entry state with its parameters cleared.
        internal override void Enabled() { ints.Clear(); triggers.Clear(); Enter(ctl?.entry); }
        void Enter(string s, float norm = 0) { state = s; start = Time.time; startNorm = norm; }
        float Length(string s) => ctl != null && s != null && ctl.lengths.TryGetValue(s, out var l) ? l : 1f;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!ctl) return default;
            string tag = null;
            if (state != null) ctl.tags.TryGetValue(state, out tag);
            return new AnimatorStateInfo { name = state, tag = tag, time = startNorm + (Time.time - start) / Math.Max(Length(state), 1e-4f) };
        }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // The layer argument is ignored in this stub.
            var s = ctl?.tags.Keys.Concat(ctl.lengths.Keys).FirstOrDefault(n => StringToHash("Base Layer." + n) == stateNameHash || StringToHash(n) == stateNameHash);
            if (s != null) Enter(s, normalizedTime < 0 ? 0 : normalizedTime);
        }
        public int GetInteger(string name) => ints.TryGetValue(name, out var v) ? v : 0;
        public void SetInteger(string name, int value) => ints[name] = value;
        public void SetInteger(int id, int value) => ints[ints.Keys.FirstOrDefault(k => StringToHash(k) == id) ?? "#" + id] = value;
        public void SetTrigger(string name) { if (!triggers.Contains(name)) triggers.Add(name); }
        public void ResetTrigger(string name) => triggers.Remove(name);
        // Once a frame after Update: set triggers that lead somewhere are used up, then the rule's own check.
        internal void Tick()
        {
            if (ctl?.transition == null) return;
            foreach (var t in triggers.ToArray()) { var s = ctl.transition(this, t); if (s != null) { triggers.Remove(t); Enter(s); } }
            var n = ctl.transition(this, null);
            if (n != null) Enter(n);
        }
    }

    public class AudioListener : Behaviour { public static bool pause { get; set; } }
    public class AudioSource : Behaviour
    {
        float start = float.NegativeInfinity; bool playing;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying => playing && (loop || AudioListener.pause || Time.time < start + (clip ? clip.length : 0) + Time.deltaTime * 0.5f);
        public void Play() { playing = true; start = Time.time; }
        public void Stop() => playing = false;
        /// <summary>
        /// Plays nothing and leaves isPlaying as it was, unlike Unity, which plays the clip on this
        /// source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        /// <summary>
        /// Does nothing here, while Unity makes a temporary object that plays the clip at the
        /// position.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public class TextMesh : Component { public string text { get; set; } }
    public class GUIElement : Behaviour { }
    public class GUIText : GUIElement { public string text { get; set; } }
    public class GUITexture : GUIElement { public Texture texture { get; set; } }
}
