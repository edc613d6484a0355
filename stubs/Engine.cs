// Stand-in for the Unity engine (namespace UnityEngine), not Unity itself: objects, components, the
// scene, the frame loop, time, coroutines, logging, keys and quitting, only as far as the game's
// scripts in src/, the start program (example/) and the tests call them. The host drives it
// through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // Unity's null rules: a destroyed object equals null and is false.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();

        // Destroyed at the end of the frame in which t seconds of scaled time have passed.
        public static void Destroy(Object obj, float t = 0f)
        {
            float due = Time.time + t;
            if (!Engine.destroys.TryGetValue(obj, out float earlier) || due < earlier)
                Engine.destroys[obj] = due;
        }

        // No scene is ever loaded here, so nothing is unloaded; Engine.Clear removes kept objects too.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();

        // Copies the object and its components with their field values; references to the
        // original's own components point at the clone's.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(original.name + "(Clone)") { layer = original.layer, tag = original.tag };
            clone.transform.localScale = original.transform.localScale;
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            var map = new Dictionary<Object, Object> { [original] = clone, [original.transform] = clone.transform };
            foreach (var component in original.components.Skip(1))
            {
                var copy = (Component)component.MemberwiseClone();
                copy.gameObject = clone;
                if (copy is MonoBehaviour behaviour)
                    behaviour.started = false;
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (var copy in clone.components.Skip(1))
                for (var type = copy.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(copy) is Object value && map.TryGetValue(value, out var mapped))
                            field.SetValue(copy, mapped);
            foreach (var behaviour in clone.GetComponents<MonoBehaviour>())
                behaviour.Send("Awake");
            return clone;
        }
    }

    public class GameObject : Object
    {
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// No OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>
        /// Matches the exact name only; Unity also accepts a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        // Serialized fields of serializable classes are filled as Unity's serializer does, and
        // Awake runs at once on an object in the scene.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(component) == null
                    && field.FieldType.IsDefined(typeof(SerializableAttribute)) && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
            // Awake runs here even on an inactive object, unlike Unity, which waits until the
            // object is activated.
            if (component is MonoBehaviour behaviour && Engine.objects.Contains(this))
                behaviour.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var component = t.GetComponent<T>();
                if (component != null)
                    return component;
            }
            return default;
        }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // Runs to the first yield at once; Engine.Frame resumes it.
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);

        // Unity's messages are found by name, private ones too.
        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_parent;

        // Keeps the local values, as SetParent(parent, false) does.
        public Transform parent
        {
            get { return m_parent; }
            // Unity's parent setter keeps the world position instead.
            set
            {
                m_parent?.children.Remove(this);
                m_parent = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        // No rotation: the world position follows the parent's position and scale.
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 offset = value - parent.position, scale = parent.lossyScale;
                localPosition = new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
            }
        }

        public void Translate(Vector3 translation) => position += translation;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeScale = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>
        /// Only raises quitting and keeps running, unlike a Unity player, which then exits; the
        /// host stops on its own flag.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        private static readonly Held<KeyCode> keys = new Held<KeyCode>();

        // Called by the host once a frame with the keys held in it.
        public static void Hold(IEnumerable<KeyCode> held) => keys.Set(held);

        public static bool GetKeyDown(KeyCode key) => keys.Down(key);
    }

    // What is held this frame and the frame before, for the down and up edges.
    internal class Held<T>
    {
        private HashSet<T> now = new HashSet<T>(), before = new HashSet<T>();

        public void Set(IEnumerable<T> held)
        {
            before = now;
            now = new HashSet<T>(held);
        }

        public bool Is(T item) => now.Contains(item);
        public bool Down(T item) => now.Contains(item) && !before.Contains(item);
        public bool Up(T item) => before.Contains(item) && !now.Contains(item);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) => menuItem = itemName;
    }

    // The host's side: Unity's player loop, scene and prefabs.
    public static class Engine
    {
        public const float FixedStep = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly Dictionary<Object, float> destroys = new Dictionary<Object, float>();
        private static List<(MonoBehaviour owner, IEnumerator body, float wake, int frame)> routines = new List<(MonoBehaviour, IEnumerator, float, int)>();
        private static int frames;

        // Takes the object out of the running scene: a template for Instantiate.
        public static GameObject Prefab(GameObject template)
        {
            objects.Remove(template);
            return template;
        }

        // Removes every object, kept ones included, and restarts time.
        public static void Clear()
        {
            foreach (var obj in objects.ToList())
                Kill(obj);
            destroys.Clear();
            routines.Clear();
            Physics2D.Clear();
            Time.time = 0f;
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Every frame lasts FixedStep of scaled time and runs exactly one FixedUpdate, whereas
        /// Unity's frames vary in length and can run none or several; LateUpdate is never sent.
        /// </summary>
        public static void Frame()
        {
            frames++;
            Time.deltaTime = FixedStep * Time.timeScale;
            Time.time += Time.deltaTime;
            if (Time.timeScale > 0f)
            {
                Send("FixedUpdate");
                Physics2D.Simulate(Time.deltaTime);
            }
            Send("Update");

            var waiting = routines;
            routines = new List<(MonoBehaviour, IEnumerator, float, int)>();
            foreach (var routine in waiting)
            {
                if (routine.owner == null || !routine.owner.gameObject.activeInHierarchy)
                    continue;
                if (routine.frame == frames || Time.time < routine.wake)
                    routines.Add(routine);
                else
                    Resume(routine.owner, routine.body);
            }

            foreach (var due in destroys.Where(d => d.Value <= Time.time).ToList())
            {
                destroys.Remove(due.Key);
                Kill(due.Key);
            }
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator body)
        {
            if (body.MoveNext())
                routines.Add((owner, body, Time.time + (body.Current is WaitForSeconds wait ? wait.seconds : 0f), frames));
        }

        // Start runs once, before the first FixedUpdate or Update, and inactive objects get nothing.
        internal static void Send(string message)
        {
            var behaviours = objects.SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();
            foreach (var behaviour in behaviours)
                if (!behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            foreach (var behaviour in behaviours)
                if (behaviour.started && behaviour.gameObject.activeInHierarchy)
                    behaviour.Send(message);
        }

        private static void Kill(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.GetComponents<MonoBehaviour>().ToList().ForEach(b => b.Send("OnDestroy"));
                objects.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
                gameObject.transform.children.ToList().ForEach(child => Kill(child.gameObject));
            }
            else if (obj is Component component)
                component.gameObject.components.Remove(component);
        }
    }
}
