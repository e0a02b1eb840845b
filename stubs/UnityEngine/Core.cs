// Stand-in for the Unity engine (not Unity's code): the scene objects, components and services that
// the package calls, written from its calls. There is no renderer; Player runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android
    }

    public static class Application
    {
        /// <summary>
        /// The stand-in plays the Android player.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    public static class Input
    {
        public static bool GetMouseButtonDown(int button)
        {
            // Only button 0 can read as pressed here, driven by Player.Tapped; Unity reports every
            // mouse button.
            return button == 0 && Player.Tapped;
        }
    }

    public class Object
    {
        private string _name;
        internal bool _destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static void Destroy(Object obj)
        {
            Player.Destroy(obj);
        }

        /// <summary>
        /// Builds a prefab loaded from Resources into the scene.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Prefab.Build((GameObject)original, position, rotation);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Player.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).OfType<T>().ToArray();
        }

        /// <summary>
        /// A destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || ((a is null || a._destroyed) && (b is null || b._destroyed));
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        /// <summary>
        /// Set on a prefab loaded from Resources: such an object is not in the scene.
        /// </summary>
        internal System.Text.Json.JsonElement PrefabData;
        private bool _active = true;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            if (inScene)
            {
                Player.Objects.Add(this);
            }
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity also sends OnEnable or OnDisable to the object's
            // behaviours.
            _active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            var component = Attach(typeof(T));
            Player.Send(component, "Awake");
            return (T)component;
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// This object's and its active children's, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return SelfAndChildren().SelectMany(o => o.Components).OfType<T>().ToArray();
        }

        internal IEnumerable<GameObject> SelfAndChildren()
        {
            if (!activeInHierarchy)
            {
                return Enumerable.Empty<GameObject>();
            }
            return new[] { this }.Concat(transform.Children.SelectMany(c => c.gameObject.SelfAndChildren()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        public void StartCoroutine(IEnumerator routine)
        {
            Player.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Player.StopCoroutines(this);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Setting the parent keeps the local position, rotation and scale.
        /// </summary>
        public Transform parent
        {
            get { return _parent; }
            // Unity's parent setter keeps the world position, rotation and scale instead, changing
            // the local values to match.
            set
            {
                if (_parent is not null)
                {
                    _parent.Children.Remove(this);
                }
                _parent = value;
                if (value is not null)
                {
                    value.Children.Add(this);
                }
            }
        }

        public Vector3 position
        {
            get { return _parent is null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent is null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent is null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = Quaternion.Inverse(localRotation) * ((_parent is null ? point : _parent.InverseTransformPoint(point)) - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
    }

    /// <summary>
    /// Here this is a separate component beside the object's Transform that passes localRotation
    /// through; in Unity, RectTransform is a Transform subclass that takes its place.
    /// </summary>
    public class RectTransform : Component
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        public Quaternion localRotation
        {
            get { return transform.localRotation; }
            set { transform.localRotation = value; }
        }
    }

    public class Camera : Behaviour
    {
    }

    public class Material
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }
    }

    public class MeshRenderer : Component
    {
        /// <summary>
        /// A plain property here; Unity's material getter gives the renderer its own copy of the
        /// shared material.
        /// </summary>
        public Material material { get; set; } = new Material();
    }

    /// <summary>
    /// A box in its object's local space, hit by Physics.RaycastAll.
    /// </summary>
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>
        /// The box colliders of active objects that the ray meets within maxDistance, nearest first.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                // The ray in the box's local space keeps its parameter, so distances stay in world units.
                var o = box.transform.InverseTransformPoint(ray.origin) - box.center;
                var d = box.transform.InverseTransformPoint(ray.origin + ray.direction) - box.center - o;
                float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { box.size.x / 2, box.size.y / 2, box.size.z / 2 };
                float near = 0f, far = maxDistance;
                for (var i = 0; i < 3; i++)
                {
                    var a = (-hs[i] - os[i]) / ds[i];
                    var b = (hs[i] - os[i]) / ds[i];
                    near = Math.Max(near, Math.Min(a, b));
                    far = Math.Min(far, Math.Max(a, b));
                }
                // near starts at 0, so a ray that begins inside a box hits it at distance 0;
                // Unity's raycasts skip colliders that contain the ray's origin.
                if (near <= far)
                {
                    hits.Add(new RaycastHit { transform = box.transform, distance = near });
                }
            }
            // Unity's RaycastAll returns hits in no set order; this stub sorts them.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>
        /// Takes the size from a PNG's header; false for anything else.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            // Only the size is read from the header; Unity decodes the pixels and also accepts JPG
            // data.
            width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The texture is ignored here; a Unity sprite keeps its texture.
            return new Sprite { rect = rect, pivot = pivot };
        }
    }

    public sealed class ResourceRequest
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; private set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/PATH.json beside the program; a coroutine that yields the request
        /// resumes on the next frame.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            return new ResourceRequest(File.Exists(file) ? Prefab.Load(file) : null);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>(); }
        }
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Image : Graphic
    {
    }
}
