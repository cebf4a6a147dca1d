// Stand-in for the Unity engine (UnityEngine): art and sound assets, cameras and renderers as plain objects (nothing is drawn or heard).
using System;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }
        internal Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height);
            format = textureFormat;
        }
        void Allocate(int w, int h)
        {
            base.width = Math.Max(1, w);
            base.height = Math.Max(1, h);
            pixels = Enumerable.Repeat(new Color32(205, 205, 205, 255), base.width * base.height).ToArray();
        }
        public override int width { get => base.width; set { } }
        public override int height { get => base.height; set { } }

        /// <summary>
        /// Out-of-range coordinates always clamp to the edge here, whereas Unity's GetPixel clamps
        /// or repeats them according to wrapMode.
        /// </summary>
        int Index(int x, int y) => Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => pixels.Select(p => (Color)p).ToArray();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) { Allocate(width, height); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
        public void Reinitialize(int width, int height) => Resize(width, height);
        public byte[] EncodeToPNG() => Png.Encode(width, height, pixels);
        public bool LoadImage(byte[] data)
        {
            var img = Png.Decode(data);
            if (img == null) return false;
            Allocate(img.Value.width, img.Value.height);
            pixels = img.Value.pixels;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public bool Create() => true;
        public void Release() { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object
    {
        internal Sprite() : this(new Texture2D(), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f), 100f) { }
        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture; this.rect = rect; this.pivot = pivot; this.pixelsPerUnit = pixelsPerUnit;
        }
        public Texture2D texture { get; }
        public Rect rect { get; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }
        /// <summary>
        /// Centered on zero whatever the pivot; in Unity a pivot of (0, 0) on a 200×100 px sprite
        /// at 100 pixels per unit gives a center of (1, 0.5).
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite(texture, rect, pivot, pixelsPerUnit) { name = texture != null ? texture.name : "" };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> props = new System.Collections.Generic.Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var p in source.props) props[p.Key] = p.Value; }
        internal Material() { }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        /// <summary>
        /// True only after a value was set on this material, unlike Unity, which asks whether the
        /// shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name);
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => props[name] = (float)value;
        public int GetInt(string name) => (int)Get(name, 0f);
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; } = 1f;
        public int samples => (int)(length * frequency);
        public int frequency => 44100;
        public int channels => 2;
        /// <summary>
        /// The channels and frequency arguments only set length: frequency stays 44100 and channels
        /// 2, so 22050 samples at 22050 Hz give length 1 but samples 44100.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // Plays nothing: a clip "plays" for its length in game time.
    public class AudioSource : Behaviour
    {
        float endTime = -1f;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool mute, loop, playOnAwake = true;
        public float spatialBlend;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public float time { get; set; }
        public bool isPlaying => endTime >= 0f && (loop || Time.time < endTime);
        public void Play() { endTime = Time.time + (clip != null ? clip.length : 0f); }
        /// <summary>
        /// The delay is ignored; Unity waits that many samples at 44100 Hz before playing.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); endTime += delay; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) endTime = Math.Max(endTime, Time.time + clip.length); }
        public void Stop() => endTime = -1f;
        public void Pause() => endTime = -1f;
        /// <summary>
        /// Starts the clip over for its full length, where Unity resumes from the point Pause left.
        /// </summary>
        public void UnPause() => Play();
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        void Awake() { if (playOnAwake && clip != null) Play(); }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    // No pixels: each frame the enabled cameras cull renderers by their bounding spheres and send Unity's camera and
    // visibility messages (OnPreCull, OnWillRenderObject, OnPreRender, OnPostRender, OnBecameVisible/Invisible).
    public partial class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        /// <summary>
        /// Always main here; Unity's current is the camera rendering at that moment and null
        /// outside rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
        public float aspect => (float)pixelWidth / pixelHeight;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        float HalfHeight(float z) => orthographic ? orthographicSize : Mathf.Abs(z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            var local = transform.InverseTransformPoint(world);
            float h = HalfHeight(local.z), w = h * aspect;
            return new Vector3(local.x / (2f * w) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 vp)
        {
            float h = HalfHeight(vp.z), w = h * aspect;
            return transform.TransformPoint(new Vector3((vp.x - 0.5f) * 2f * w, (vp.y - 0.5f) * 2f * h, vp.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 world) { var v = WorldToViewportPoint(world); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z));
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        public void Render() { }

        bool Sees(Renderer r)
        {
            if ((cullingMask & (1 << r.gameObject.layer)) == 0) return false;
            var s = r.transform.lossyScale;
            // A renderer counts as a sphere at its position with radius half its largest scale
            // axis, e.g. lossyScale (4, 1, 1) gives 2, instead of Unity's renderer bounds.
            float radius = 0.5f * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            var p = transform.InverseTransformPoint(r.transform.position);
            if (p.z + radius < nearClipPlane || p.z - radius > farClipPlane) return false;
            float h = HalfHeight(Mathf.Max(p.z, nearClipPlane)), w = h * aspect;
            return Mathf.Abs(p.x) - radius <= w && Mathf.Abs(p.y) - radius <= h;
        }

        static void Send(GameObject g, string message)
        {
            foreach (var b in g.GetComponents<MonoBehaviour>()) if (b.onEnabled) Messages.Send(b, message);
        }

        internal static void RenderFrame()
        {
            var renderers = Object.FindObjectsOfType<Renderer>().Where(r => r.enabled).ToArray();
            var seen = new System.Collections.Generic.HashSet<Renderer>();
            foreach (var cam in allCameras.OrderBy(c => c.depth))
            {
                Send(cam.gameObject, "OnPreCull");
                foreach (var r in renderers)
                    if (r && cam.Sees(r)) { seen.Add(r); Send(r.gameObject, "OnWillRenderObject"); }
                Send(cam.gameObject, "OnPreRender");
                Send(cam.gameObject, "OnPostRender");
            }
            foreach (var r in Object.FindObjectsOfType<Renderer>())
            {
                bool now = seen.Contains(r);
                if (now == r.visible) continue;
                r.visible = now;
                Send(r.gameObject, now ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }
    }

    public partial class Renderer : Component
    {
        bool enabledSelf = true;
        internal override bool isEnabled => enabledSelf;
        public bool enabled { get => enabledSelf; set { if (enabledSelf == value) return; enabledSelf = value; Lifecycle.EnabledChanged(this); } }
        public Material material, sharedMaterial;
        public Material[] materials = new Material[0], sharedMaterials = new Material[0];
        public int sortingOrder, sortingLayerID;
        public string sortingLayerName = "Default";
        internal bool visible;
        public bool isVisible => visible;
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public Vector2 size = Vector2.one;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor;
    }

    // Plain: Play/Stop only switch isPlaying.
    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public bool isEmitting => playing;
        /// <summary>
        /// No particles are ever made: the count stays 0 and Emit, Simulate and Clear do nothing,
        /// where Unity would count emitted particles.
        /// </summary>
        public int particleCount => 0;
        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = false; }
        /// <summary>
        /// Pausing makes isStopped true here; Unity reports a paused system as paused, not stopped.
        /// </summary>
        public void Pause() => playing = false;
        public void Clear() { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> floats = new System.Collections.Generic.Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        /// <summary>
        /// Any name is accepted and stored, while Unity returns false unless the parameter is
        /// exposed.
        /// </summary>
        public bool SetFloat(string name, float value) { floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
        /// <summary>
        /// Always one new group named after the path, and below a new snapshot for any name, where
        /// Unity returns only existing groups or null.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new[] { new AudioMixerGroup { name = subPath, audioMixer = this } };
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { }
    }
}
