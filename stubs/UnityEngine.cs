// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement), which can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        private bool destroyed;

        public Object() => live.Add(this);

        public string name { get; set; }

        /// <summary>
        /// The copy is shallow, so a copied GameObject shares its component list with the original,
        /// while Unity clones the whole hierarchy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = (T)original.MemberwiseClone();
            copy.Copied();
            live.Add(copy);
            return copy;
        }

        internal virtual void Copied()
        {
        }

        public static void DontDestroyOnLoad(Object target)
        {
            (target is Component component ? component.gameObject : target as GameObject)?.Keep();
        }

        /// <summary>
        /// Takes effect at once, with OnDestroy sent right away, while Unity destroys the object
        /// after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target == null)
            {
                return;
            }
            target.destroyed = true;
            live.Remove(target);
            if (target is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                foreach (var child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var component in gameObject.components.ToArray()) Destroy(component);
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
                (component as MonoBehaviour)?.Send("OnDestroy");
            }
        }

        public static bool operator ==(Object left, Object right) => left is null || left.destroyed ? right is null || right.destroyed : ReferenceEquals(left, right);

        public static bool operator !=(Object left, Object right) => !(left == right);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in types.Where(type => type != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform { get; }
        public Scene scene { get; private set; } = SceneManager.active;

        internal void Keep()
        {
            scene = new Scene {name = "DontDestroyOnLoad"};
            foreach (var child in transform.children) child.gameObject.Keep();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) SceneManager.Awaken(behaviour);
            return component;
        }

        /// <summary>
        /// includeInactive is ignored here and in GetComponentInChildren, while Unity skips
        /// inactive objects unless it is true.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive)
        {
            var found = GetComponent<T>();
            return found != null || transform.parent is null ? found : transform.parent.gameObject.GetComponentInParent<T>(includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponent<T>();
            return found != null ? found : transform.children.Select(child => child.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(item => item != null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Only the enabled flag counts, while Unity also requires the GameObject to be active in
        /// the hierarchy.
        /// </summary>
        public bool isActiveAndEnabled => enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the whole coroutine inside this call and ignores what it yields, while Unity
        /// resumes it on later frames.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }

        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored and no position changes.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// Only direct children are matched, by exact name; Unity's Find also accepts paths.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition, offsetMin, offsetMax;
        public Rect rect => new Rect {width = sizeDelta.x, height = sizeDelta.y};
    }

    public struct Rect
    {
        public float width, height;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 down => new Vector2(0f, -1f);

        public static Vector2 operator +(Vector2 left, Vector2 right) => new Vector2(left.x + right.x, left.y + right.y);
        public static Vector2 operator *(Vector2 vector, float scale) => new Vector2(vector.x * scale, vector.y * scale);
        public static bool operator ==(Vector2 left, Vector2 right) => left.x == right.x && left.y == right.y;
        public static bool operator !=(Vector2 left, Vector2 right) => !(left == right);
        public override bool Equals(object other) => other is Vector2 vector && this == vector;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font {name = fontname};
    }

    public sealed class CanvasRenderer : Component
    {
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public static class Application
    {
        /// <summary>
        /// Prints the link, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);

        public static void RunFrame()
        {
            foreach (var behaviour in Resources.FindObjectsOfTypeAll<MonoBehaviour>().Where(item => item.isActiveAndEnabled)) behaviour.Send("LateUpdate");
        }

        public static void Quit()
        {
            // Destroys every object and clears scenes, localization and fallback fonts so that a
            // new setup can follow; Unity's Quit only ends the player.
            foreach (var item in Object.live.ToArray()) Object.Destroy(item);
            SceneManager.Reset();
            LocalizationSettings.Reset();
            TMPro.TMP_Settings.fallbackFontAssets.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;

        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static Scene active;
        private static List<MonoBehaviour> loading;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// The scene is built and sceneLoaded is raised before this returns, while Unity completes
        /// the load on the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var item in Resources.FindObjectsOfTypeAll<GameObject>().Where(item => item.scene.name != "DontDestroyOnLoad")) Object.Destroy(item);
            }
            active = new Scene {name = sceneName};
            // Awake and OnEnable wait until the whole scene is built, as its fields are set by then.
            loading = new List<MonoBehaviour>();
            scenes[sceneName]();
            var built = loading;
            loading = null;
            built.ForEach(Awaken);
            sceneLoaded?.Invoke(active, mode);
        }

        internal static void Awaken(MonoBehaviour behaviour)
        {
            if (loading != null)
            {
                loading.Add(behaviour);
                return;
            }
            behaviour.Send("Awake");
            if (behaviour.enabled) behaviour.Send("OnEnable");
        }

        internal static void Reset()
        {
            scenes.Clear();
            active = default;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color;
        public bool raycastTarget = true;
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite;
        public Type type;

        public enum Type
        {
            Simple
        }
    }

    public struct ColorBlock
    {
    }

    public sealed class Button : MonoBehaviour
    {
        public Graphic targetGraphic;
        public ColorBlock colors;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public sealed class ButtonClickedEvent
        {
            private Action calls;

            public void AddListener(Action call) => calls += call;
            public void Invoke() => calls?.Invoke();
        }
    }

    public sealed class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
    }
}
