/*
 * Stand-in for the Unity engine's object model, which can't be had here: objects that test false
 * once destroyed, game objects with components and a transform tree, the rect layout of UI
 * transforms (position and scale; rotation stays out of the geometry), and a frame loop that calls
 * Update on live behaviours. Written from the plug-in's calls, not from the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            return aLive && bLive ? ReferenceEquals(a, b) : aLive == bLive;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override string ToString() => name;

        // Destroys at once: a game object takes its components and children with it, and each
        // behaviour's OnDestroy runs.
        public static void Destroy(Object obj)
        {
            // Unity delays the actual destruction until after the current Update loop; here the
            // object tests false as soon as this returns.
            if (obj)
            {
                obj.OnDestroyed();
            }
        }

        internal virtual void OnDestroyed() => destroyed = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public int layer { get; set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only a flag is set: unlike Unity, no OnEnable or OnDisable runs on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                // Awake runs at once even on an inactive object, and OnEnable and Start are never
                // called; Unity defers Awake until the object is active, calls OnEnable after it
                // and Start before the first Update.
                behaviour.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal override void OnDestroyed()
        {
            Transform own = transform;
            foreach (Component component in components.ToArray())
            {
                if (component != own)
                {
                    Destroy(component);
                }
            }
            foreach (Transform child in own.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            own.SetParent(null, false);
            Destroy(own);
            base.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void OnDestroyed()
        {
            if (this is MonoBehaviour behaviour)
            {
                behaviour.Call("OnDestroy");
                MonoBehaviour.Live.Remove(behaviour);
            }
            gameObject.components.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing enabled calls no OnEnable or OnDisable here, as Unity would.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        // Calls a message method such as Awake or Update by name, as the engine does, wherever it
        // is declared in the class chain.
        internal void Call(string message)
        {
            if (!Messages.TryGetValue((GetType(), message), out MethodInfo method))
            {
                for (Type type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Messages[(GetType(), message)] = method;
            }
            method?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 eulerAngles;

        public Vector3 localScale { get; set; } = Vector3.one;

        // Read back in 0 to 360, as the engine reports it.
        public Vector3 localEulerAngles
        {
            get => new Vector3(Mathf.Repeat(eulerAngles.x, 360f), Mathf.Repeat(eulerAngles.y, 360f), Mathf.Repeat(eulerAngles.z, 360f));
            set => eulerAngles = value;
        }

        public Transform parent
        {
            get => parentTransform;
            // Passes false, so local values stay as given; Unity's parent setter instead keeps the
            // world position, as SetParent with true does.
            set => SetParent(value, false);
        }

        // Local position and scale are kept as given either way; this stand-in has no world
        // position to keep.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        // Follows a path of child names, such as "MainContainer/MainUIArea".
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(child => child && child.name == part);
                if (found == null)
                {
                    return null;
                }
            }
            return found;
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t; t = t.parent)
            {
                if (t == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        internal virtual Vector3 LocalOrigin => Vector3.zero;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = LocalOrigin + new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            return parent ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = (parent ? parent.InverseTransformPoint(point) : point) - LocalOrigin;
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }

    // A UI transform laid out the engine's way inside its parent's rect.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Rect area = ParentRect;
                Vector2 size = new Vector2(area.width * (anchorMax.x - anchorMin.x), area.height * (anchorMax.y - anchorMin.y)) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // The pivot's place in the parent: the anchors' point at the pivot's share, moved by
        // anchoredPosition.
        internal override Vector3 LocalOrigin
        {
            get
            {
                Rect area = ParentRect;
                float x = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float y = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(area.xMin + area.width * x, area.yMin + area.height * y) + anchoredPosition;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += new Vector2(change.x * (1f - pivot.x), change.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += new Vector2(change.x * pivot.x, change.y * pivot.y);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity scales deltaTime by Time.timeScale; this stub has no time scale, so it always
        /// equals the unscaled delta.
        /// </summary>
        public static float deltaTime => unscaledDeltaTime;

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
        }
    }

    public enum KeyCode
    {
        None = 0,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Input
    {
        internal static KeyCode[] Pressed = new KeyCode[0];

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    // The host's frame loop: one Step is one frame, calling Update on every live, enabled
    // behaviour of an active object, with the given keys pressed on that frame.
    public static class EngineLoop
    {
        public static void Step(float deltaTime, params KeyCode[] pressed)
        {
            Time.Advance(deltaTime);
            Input.Pressed = pressed;
            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToArray())
            {
                if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.Call("Update");
                }
            }
            Input.Pressed = new KeyCode[0];
        }

        // Steps whole frames at the given rate for the given time.
        public static void Run(float seconds, float framesPerSecond = 60f)
        {
            for (int frame = (int)Math.Round(seconds * framesPerSecond); frame > 0; frame--)
            {
                Step(1f / framesPerSecond);
            }
        }
    }
}
