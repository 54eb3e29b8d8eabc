// Stand-in of the Unity engine for running this game's scripts here; it is not the engine.
// Objects, components, the frame loop and coroutines. Engine is the host's side: example/ uses it to
// register scenes, keep prefabs outside the scene, press keys and run frames.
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

        public static GameObject Instantiate(GameObject original) => Engine.Copy(original, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Engine.Copy(original, copy => { copy.transform.position = position; copy.transform.rotation = rotation; });

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.destroying.Add((GameObject)obj);

        /// <summary>
        /// A component as argument throws InvalidCastException here, unlike Unity, which keeps the
        /// component's object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new();
        internal bool kept, inScene = true;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Made in the loaded scene, with a RectTransform when that type is named.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Awake is not called here, unlike Unity, which calls it at once for an active object;
            // here it runs only on a scene load or a copy.
            if (inScene && component is MonoBehaviour behaviour) Engine.behaviours.Add(behaviour);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>A child's position is its parent's plus its own offset; rotation and scale are not inherited.</summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new(1, 1, 1);
        public Transform parent { get; private set; }
        readonly List<Transform> children = new();

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>
        /// The local position is kept, so the world position moves, unlike Unity's SetParent, which
        /// by default keeps the world position.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// A root object gives 0 here, unlike Unity, which gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    /// <summary>Anchored at its parent's centre: the anchored position is the local position's x and y.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine) => Engine.Start(new Coroutine(this, null, routine));

        /// <summary>Runs the behaviour's own method of that name, private ones too.</summary>
        public void StartCoroutine(string methodName) => Engine.Start(new Coroutine(this, methodName, (IEnumerator)Engine.Call(this, methodName)));

        public void StopCoroutine(string methodName) => Engine.Stop(c => c.owner == this && c.name == methodName);
        public void StopAllCoroutines() => Engine.Stop(c => c.owner == this);
    }

    public class WaitForEndOfFrame { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    /// <summary>Belongs to the behaviour that started it. A yielded IEnumerator runs nested.</summary>
    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly string name;
        internal bool done;
        readonly Stack<IEnumerator> stack = new();
        object waitingFor;
        int frameYielded;
        double dueTime;

        internal Coroutine(MonoBehaviour owner, string name, IEnumerator routine)
        {
            this.owner = owner;
            this.name = name;
            stack.Push(routine);
        }

        /// <summary>
        /// A WaitForEndOfFrame resumes in the next frame's coroutine pass, unlike Unity, which
        /// resumes it at the end of the same frame.
        /// </summary>
        internal bool Due() => frameYielded < Engine.frame && waitingFor switch
        {
            WaitForSeconds => Engine.time >= dueTime - 1e-6,
            WaitUntil until => until.predicate(),
            _ => true,
        };

        /// <summary>Runs up to the next yield.</summary>
        internal void Step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) stack.Pop();
                else if (top.Current is IEnumerator nested) stack.Push(nested);
                else
                {
                    waitingFor = top.Current;
                    frameYielded = Engine.frame;
                    if (waitingFor is WaitForSeconds wait) dueTime = Engine.time + wait.seconds;
                    return;
                }
            }
            done = true;
        }
    }

    public static class Engine
    {
        /// <summary>The builders of the scenes by name; one runs when its scene loads.</summary>
        public static readonly Dictionary<string, Action> scenes = new();
        public static bool quit;
        internal static int frame;
        internal static double time;
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly HashSet<GameObject> destroying = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        internal static string sceneName, sceneToLoad;
        internal static KeyCode keyDown;

        /// <summary>The scene's objects in creation order, children included.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>Empties the scene for a fresh boot.</summary>
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            destroying.Clear();
            coroutines.Clear();
            scenes.Clear();
            sceneName = sceneToLoad = null;
            quit = false;
            frame = 0;
            time = 0;
        }

        /// <summary>Takes an object and its children out of the scene, to be kept as a prefab.</summary>
        public static GameObject Prefab(GameObject root)
        {
            Remove(root);
            return root;
        }

        public static void Press(KeyCode key)
        {
            keyDown = key;
            Frame();
            keyDown = KeyCode.None;
        }

        public static void Frame()
        {
            frame++;
            time += Time.deltaTime;
            // Neither this nor the Update pass checks enabled, so a disabled behaviour still
            // starts and updates, unlike Unity.
            foreach (var b in behaviours.ToList().Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) Start(new Coroutine(b, null, routine));
            }
            foreach (var b in behaviours.ToList().Where(b => b.started && b.gameObject.activeInHierarchy)) Call(b, "Update");
            // Coroutines of an inactive object only pause and go on once it is active again,
            // unlike Unity, which stops them when the object is deactivated.
            foreach (var c in coroutines.ToList().Where(c => !c.done && c.owner.gameObject.activeInHierarchy && c.Due())) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var o in destroying)
            {
                o.transform.SetParent(null);
                Remove(o);
            }
            destroying.Clear();
            if (sceneToLoad != null) Load();
        }

        static void Load()
        {
            foreach (var o in objects.Where(o => o.transform.parent == null && !o.kept).ToList()) Remove(o);
            sceneName = sceneToLoad;
            sceneToLoad = null;
            scenes[sceneName]();
            foreach (var b in behaviours.ToList()) Awake(b);
        }

        static void Awake(MonoBehaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Call(b, "Awake");
        }

        static void Remove(GameObject o)
        {
            objects.Remove(o);
            o.inScene = false;
            foreach (var b in o.components.OfType<MonoBehaviour>())
            {
                behaviours.Remove(b);
                Stop(c => c.owner == b);
            }
            foreach (Transform child in o.transform) Remove(child.gameObject);
        }

        internal static object Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method?.Invoke(b, null);
        }

        internal static void Start(Coroutine c)
        {
            coroutines.Add(c);
            c.Step();
        }

        internal static void Stop(Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(which)) c.done = true;
        }

        /// <summary>
        /// Copies the object and its children into the scene. Each component is a new instance with the
        /// original's public fields; references inside the copied tree point at the copy's counterparts.
        /// </summary>
        internal static GameObject Copy(GameObject original, Action<GameObject> place)
        {
            var counterparts = new Dictionary<object, object>();
            var copy = CopyTree(original, counterparts);
            copy.name = original.name + "(Clone)";
            foreach (var (from, to) in counterparts.Where(p => p.Key is Component))
            {
                // Only public fields are copied, unlike Unity, which also copies private fields
                // marked SerializeField; arrays stay shared with the original, where Unity gives
                // the copy its own.
                foreach (var field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    var value = field.GetValue(from);
                    if (value != null && counterparts.TryGetValue(value, out var counterpart)) value = counterpart;
                    else if (value is IList list && !value.GetType().IsArray)
                    {
                        var fresh = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var item in list) fresh.Add(item);
                        value = fresh;
                    }
                    field.SetValue(to, value);
                }
            }
            place?.Invoke(copy);
            // Awake runs even for an inactive copy, unlike Unity, which waits until the object is
            // active.
            foreach (var b in counterparts.Values.OfType<MonoBehaviour>()) Awake(b);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<object, object> counterparts)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = original.tag;
            copy.SetActive(original.activeSelf);
            counterparts[original] = copy;
            counterparts[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => c is not Transform))
                counterparts[component] = copy.AddComponent(component.GetType());
            foreach (Transform child in original.transform)
                CopyTree(child.gameObject, counterparts).transform.SetParent(copy.transform);
            return copy;
        }
    }
}
