// Stand-in for the Unity engine (UnityEngine): objects, components, the frame loop, input and
// PlayerPrefs, as far as the plug-in and the start call them. Not Unity's code; Unity can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// A destroyed object still compares unequal to null here, unlike Unity, whose Object overloads
    /// == so that a destroyed object equals null.
    /// </summary>
    public class Object
    {
        private string _name;
        public virtual string name { get => _name; set => _name = value; }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.All.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.Components).OfType<T>().FirstOrDefault();
        }

        /// <summary>Runs at once, not at the end of the frame: OnDisable (when active), then OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToList()) Destroy(child.gameObject);
                foreach (var c in go.Components.Skip(1).ToList()) Destroy(c);
                go.transform.parent = null;
                GameObject.All.Remove(go);
                GameObject.SinceLoad.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.awake)
                {
                    if (c.gameObject.activeInHierarchy) b.Send("OnDisable");
                    b.Send("OnDestroy");
                }
                c.gameObject.Components.Remove(c);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        /// <summary>Root objects made since the last scene load; SceneManager.LoadScene takes them.</summary>
        internal static readonly List<GameObject> SinceLoad = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            All.Add(this);
            SinceLoad.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Awake runs now when the object is active, else when it first becomes active.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            Components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Propagate(value);
        }

        private void Propagate(bool active)
        {
            foreach (var c in Components.ToList())
            {
                if (!(c is MonoBehaviour b)) continue;
                if (active) b.Activate();
                else b.Send("OnDisable");
            }
            foreach (var child in transform.Children.ToList())
                if (child.gameObject.activeSelf) child.gameObject.Propagate(active);
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(Components.OfType<T>());
            foreach (var child in transform.Children) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;
        public Vector3 position;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.Children.Remove(this);
                _parent = value;
                value?.Children.Add(this);
            }
        }

        /// <summary>
        /// Only direct children are searched, so a name holding slashes matches nothing here,
        /// unlike Unity, which reads it as a path down the hierarchy.
        /// </summary>
        public Transform Find(string n) => Children.FirstOrDefault(c => c.name == n);
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake, started;

        internal void Activate()
        {
            if (!awake) { awake = true; Send("Awake"); }
            Send("OnEnable");
        }

        /// <summary>Calls the named message method when the class or a base class declares one.</summary>
        internal void Send(string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (m == null) continue;
                // An exception from a message method reaches the caller here and stops the rest of
                // that frame or call, unlike Unity, which logs it and goes on with the other
                // scripts.
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }

        /// <summary>Runs the coroutine through at once; a WaitForSeconds counts as passed.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
                if (routine.Current is IEnumerator inner) StartCoroutine(inner);
            return new Coroutine();
        }
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }

    /// <summary>The player's frame: the keys held in it, then Start (once), Update and FixedUpdate.</summary>
    public static class PlayerLoop
    {
        public static void RunFrame(params KeyCode[] held)
        {
            Input.Previous = Input.Held;
            Input.Held = new HashSet<KeyCode>(held);
            var behaviours = GameObject.All.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.Components.OfType<MonoBehaviour>()).ToList();
            // FixedUpdate runs exactly once per frame, after Update, here, unlike Unity, which
            // runs it before Update, zero or more times a frame on a fixed time step.
            foreach (var message in new[] { "Start", "Update", "FixedUpdate" })
            {
                foreach (var b in behaviours)
                {
                    if (!b.gameObject.Components.Contains(b) || !b.gameObject.activeInHierarchy) continue;
                    if (message == "Start") { if (b.started) continue; b.started = true; }
                    b.Send(message);
                }
            }
        }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> Held = new HashSet<KeyCode>(), Previous = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !Previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Previous.Contains(key) && !Held.Contains(key);
    }

    public enum KeyCode
    {
        None, Backspace, Return, Escape, Space, Backslash, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, RightAlt, LeftAlt,
        B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, S, T, U, V, W, X, Y, Z,
    }

    /// <summary>The engine's own store, in memory.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) => _values[key] = value;
        public static void SetFloat(string key, float value) => _values[key] = value;
        public static void SetString(string key, string value) => _values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => _values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static void DeleteKey(string key) => _values.Remove(key);
        public static void DeleteAll() => _values.Clear();
        /// <summary>
        /// Nothing is written to disk here, unlike Unity, where Save stores the preferences
        /// persistently.
        /// </summary>
        public static void Save() { }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public class Sprite : Object { }
}
