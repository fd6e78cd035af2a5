// Stand-in for the Unity engine (not the engine itself): objects, components and the messages the
// engine sends them. The host example drives the frames through Player; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) =>
            Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Destruction happens at once, so the object reads as null in the same frame, unlike
        /// Unity, which delays it to the end of the frame; a Transform is only marked destroyed,
        /// where Unity refuses with an error.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!Alive(o)) return;
            if (o is GameObject go) go.DestroyTree();
            else if (o is Component c && !(c is Transform)) { c.gameObject.components.Remove(c); Player.Remove(c); }
            else o.destroyed = true;
        }
        /// <summary>
        /// Only game objects can be copied, and components are copied field by field, so a field
        /// that points inside the copied hierarchy still points at the original, unlike Unity,
        /// which copies any object and remaps such references to the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return go.Clone(parent) as T;
            throw new NotSupportedException("Only game objects are copied.");
        }
        public static T FindFirstObjectByType<T>() where T : Object =>
            Player.Live.OfType<T>().FirstOrDefault(o => !(o is Component c) || c.gameObject.activeInHierarchy);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; }
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform(); transform.Attach(this); components.Add(transform);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// No OnEnable or OnDisable is ever sent, here or through Behaviour.enabled, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value && activeInHierarchy) WakeTree();
        }
        void WakeTree()
        {
            foreach (var c in components.ToArray()) Player.Wake(c);
            foreach (Transform child in transform) if (child.gameObject.activeSelf) child.gameObject.WakeTree();
        }
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T(); c.Attach(this); components.Add(c);
            Player.Add(c);
            if (activeInHierarchy) Player.Wake(c);
            return c;
        }
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        internal void DestroyTree()
        {
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.ToArray()) Player.Remove(c);
            transform.SetParent(null, true);
            destroyed = true;
        }
        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name + "(Clone)") { active = active };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition; copy.transform.localRotation = transform.localRotation;
            foreach (var c in components.Where(c => !(c is Transform)))
            {
                var twin = c.Copy(); twin.Attach(copy); copy.components.Add(twin); Player.Add(twin);
            }
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.Clone(copy.transform);
            if (copy.activeInHierarchy) copy.WakeTree();
            return copy;
        }
    }

    public class Component : Object
    {
        GameObject owner;
        internal bool awoken, started;
        /// <summary>
        /// The component's name is taken once from its game object, unlike Unity, where a
        /// component's name always reads and writes the game object's name.
        /// </summary>
        internal void Attach(GameObject go) { owner = go; name = go.name; awoken = started = false; }
        internal Component Copy() => (Component)MemberwiseClone();
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public T GetComponent<T>() where T : Component => owner.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<IEnumerator> routines = new List<IEnumerator>();
        /// <summary>Runs the iterator to its first yield now, then resumes it once a frame until it ends.</summary>
        public object StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add(routine);
            return routine;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// There is no scale, so positions convert through position and rotation only, unlike
        /// Unity's Transform, which also applies localScale.
        /// </summary>
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        internal IReadOnlyList<Transform> Children => children;
        public Transform parent => parentTransform;
        public void SetParent(Transform value, bool worldPositionStays)
        {
            Vector3 p = position; Quaternion r = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = value;
            if (value != null) value.children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public enum CameraClearFlags { SolidColor = 2 }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public float orthographicSize { get; set; } = 5;
        public float aspect => Screen.height == 0 ? 1 : (float)Screen.width / Screen.height;
        /// <summary>Orthographic projection from the camera's own pose; z is the depth in front of it.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = transform.InverseTransformPoint(world);
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return new Vector3((local.x / halfWidth + 1) * .5f * Screen.width, (local.y / halfHeight + 1) * .5f * Screen.height, local.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
        public Color color { get; set; } = Color.white;
    }

    public class AudioListener : Behaviour { }

    public class AudioClip : Object
    {
        float[] samples = new float[0];
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, samples, offsetSamples, Math.Min(data.Length, samples.Length - offsetSamples));
            return true;
        }
    }

    /// <summary>Keeps the playing state; no sound is made.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, where it turns false once a clip that
        /// does not loop has finished.
        /// </summary>
        public void Play() => isPlaying = clip;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip shot) => isPlaying = shot;
    }

    /// <summary>
    /// Move adds the motion to the position. The only thing it collides with is the flat ground at
    /// height 0 that a scene's floor gives, so a downward push keeps it standing.
    /// </summary>
    public class CharacterController : Behaviour
    {
        public void Move(Vector3 motion)
        {
            if (!enabled) return;
            var p = transform.position + motion;
            if (p.y < 0 && motion.y < 0) p.y = Mathf.Max(0, transform.position.y);
            transform.position = p;
        }
    }

    public abstract class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Clamp = 1 }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        static Texture2D white;
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width; this.height = height; pixels = new Color32[width * height];
        }
        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4) { name = "white" };
                for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                return white;
            }
        }
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Font : Object
    {
        public int fontSize { get; private set; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font { name = fontnames.Length > 0 ? fontnames[0] : "", fontSize = size };
    }

    /// <summary>
    /// Loads the blank placeholders that the game ships in its Resources folder: a PNG gives a clear
    /// texture of its size, a WAV a silent clip of its length. A name with no file gives null.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
            if (typeof(T) == typeof(Texture2D))
            {
                string file = System.IO.Path.Combine(folder, path + ".png");
                if (!System.IO.File.Exists(file)) return null;
                byte[] head = new byte[24];
                using (var s = System.IO.File.OpenRead(file)) s.ReadExactly(head, 0, 24);
                // The PNG header holds width and height big-endian at bytes 16 and 20.
                int w = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
                int h = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
                return new Texture2D(w, h) { name = path } as T;
            }
            if (typeof(T) == typeof(AudioClip))
            {
                string file = System.IO.Path.Combine(folder, path + ".wav");
                if (!System.IO.File.Exists(file)) return null;
                byte[] wav = System.IO.File.ReadAllBytes(file);
                // A plain PCM WAV: channels at 22, rate at 24, bits at 34, data size at 40.
                int channels = BitConverter.ToInt16(wav, 22), rate = BitConverter.ToInt32(wav, 24), bits = BitConverter.ToInt16(wav, 34);
                int frames = BitConverter.ToInt32(wav, 40) / (bits / 8) / channels;
                return AudioClip.Create(path, frames, channels, rate, false) as T;
            }
            return null;
        }
    }

    /// <summary>
    /// The frame loop that the engine runs, for the host: live components, their messages, and
    /// coroutines. Awake, Start, Update, LateUpdate and OnGUI are private methods found by name.
    /// </summary>
    public static class Player
    {
        static readonly List<Component> live = new List<Component>();
        internal static IEnumerable<Object> Live => live.Where(c => !c.destroyed);
        internal static void Add(Component c) => live.Add(c);
        internal static void Remove(Component c)
        {
            if (c.destroyed) return;
            c.destroyed = true;
            if (c is MonoBehaviour && c.awoken) Send(c, "OnDestroy");
            live.Remove(c);
        }
        internal static void Wake(Component c)
        {
            if (c.awoken || c.destroyed || !(c is MonoBehaviour)) return;
            c.awoken = true; Send(c, "Awake");
        }
        static void Send(Component c, string message, params object[] args)
        {
            var m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        static List<MonoBehaviour> Running() => live.OfType<MonoBehaviour>()
            .Where(b => !b.destroyed && b.enabled && b.awoken && b.gameObject.activeInHierarchy).ToList();

        /// <summary>Calls every method of the assembly marked [RuntimeInitializeOnLoadMethod].</summary>
        public static void RunStartupMethods(Assembly game)
        {
            foreach (var type in game.GetTypes())
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) m.Invoke(null, null);
        }

        /// <summary>
        /// One frame: Start for new scripts, Update, coroutines, LateUpdate, then OnGUI once for
        /// each queued input event and once to repaint.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            // No FixedUpdate is sent, unlike Unity's frame.
            foreach (var b in Running()) if (!b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in Running()) Send(b, "Update");
            // Coroutines advance only while their script is enabled and its object active, and
            // otherwise wait; in Unity disabling a script does not pause them, and deactivating
            // the object stops them.
            foreach (var b in Running())
                foreach (var r in b.routines.ToArray()) if (!r.MoveNext()) b.routines.Remove(r);
            foreach (var b in Running()) Send(b, "LateUpdate");
            foreach (var e in Event.TakeQueued()) Gui(e);
            GUI.BeginRepaint();
            // No Layout event is ever sent before these, unlike Unity, so OnGUI only sees input
            // events and Repaint.
            Gui(new Event { type = EventType.Repaint, mousePosition = Input.GuiMouse });
            Input.EndFrame();
        }
        static void Gui(Event e)
        {
            foreach (var b in Running()) { Event.current = e; GUI.matrix = Matrix4x4.identity; GUI.color = Color.white; Send(b, "OnGUI"); }
            Event.current = null;
        }

        /// <summary>Sends OnApplicationFocus, OnApplicationPause or OnApplicationQuit to every live script.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in live.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.awoken).ToList()) Send(b, message, args);
        }

        /// <summary>Quits: OnApplicationQuit, then every object is destroyed, so saves and locks are released; the next start holds the device as it starts.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            foreach (var go in live.Select(c => c.gameObject).Distinct().ToList()) Object.Destroy(go);
            live.Clear();
            PlayerPrefs.Forget();
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
    }
}
