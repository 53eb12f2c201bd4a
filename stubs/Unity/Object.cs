// Stand-in for the Unity engine's object model: objects, GameObjects, components, behaviours and
// transforms, plus Host, the engine's frame loop and key presses for the example and the tests.
// Plain: just enough for the plug-in's code to run outside the game; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// As in Unity, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        /// <summary>
        /// The object counts as null at once; it leaves the scene, and its behaviours get OnDestroy, at
        /// the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // From this call on, the object is null here, unlike Unity, where a destroyed object
            // still compares non-null until it is destroyed after the current Update loop.
            if (obj == null) return;
            if (obj is GameObject gameObject)
                foreach (var part in gameObject.Subtree()) part.MarkDestroyed();
            else obj.destroyed = true;
            Host.Pending.Add(obj);
        }

        /// <summary>
        /// Empty here; Unity keeps the object's root alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Unlike Unity, rotation is ignored and the copy's behaviours get no Awake.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = source.Clone(null);
            copy.transform.position = position;
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            foreach (var type in components.Where(type => !typeof(Transform).IsAssignableFrom(type))) AddComponent(type);
            Host.All.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity also sends OnEnable or OnDisable, and Awake on first
        /// activation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Awake is sent even when the object is inactive, while Unity waits until it becomes
            // active.
            var component = Attach(type);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (var current = transform; current != null; current = current.parent)
                if (current.gameObject.GetComponent<T>() is { } found) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Subtree(includeInactive).SelectMany(part => part.components.OfType<T>()).ToArray();

        /// <summary>
        /// A name, or a path such as "A/B/C" that the object's own name and its parents' names end
        /// with; active objects only.
        /// </summary>
        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            return Host.All.FirstOrDefault(candidate => candidate.activeInHierarchy && EndsWith(candidate.transform, path));
        }

        private static bool EndsWith(Transform current, string[] path)
        {
            for (int i = path.Length - 1; i >= 0; i--, current = current.parent)
                if (current == null || current.name != path[i]) return false;
            return true;
        }

        internal IEnumerable<GameObject> Subtree(bool includeInactive = true) =>
            includeInactive || activeSelf
                ? transform.children.SelectMany(child => child.gameObject.Subtree(includeInactive)).Prepend(this)
                : Enumerable.Empty<GameObject>();

        internal void MarkDestroyed()
        {
            destroyed = true;
            components.ForEach(component => component.destroyed = true);
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name);
            copy.components.Clear();
            foreach (var component in components)
                copy.components.Add(component.CopyTo(copy));
            copy.transform = (Transform)copy.components[components.IndexOf(transform)];
            copy.activeSelf = activeSelf;
            foreach (var child in transform.children.ToList()) child.gameObject.Clone(copy.transform);
            copy.transform.SetParent(parent, false);
            return copy;
        }

        private Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual Component CopyTo(GameObject owner)
        {
            // A shallow copy: references, even to objects inside the copied hierarchy, still point
            // at the originals, where Unity's Instantiate redirects them to the copies.
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Calls a message such as Update by name, as Unity does, on the most derived class that has
        /// it. An exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal void Send(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null) continue;
                try { method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Console.Error.WriteLine(e); }
                return;
            }
        }

        internal override Component CopyTo(GameObject owner)
        {
            var copy = (MonoBehaviour)base.CopyTo(owner);
            copy.started = false;
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new();

        /// <summary>
        /// A stored value: moving or reparenting a parent leaves its children's positions
        /// unchanged, and SetParent ignores worldPositionStays, unlike Unity's world-space
        /// position.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// Matches direct children by name only; Unity's Find also takes a path such as A/B.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(child => child.name == childName);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal override Component CopyTo(GameObject owner)
        {
            var copy = (Transform)base.CopyTo(owner);
            copy.children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 anchoredPosition { get; set; }

        /// <summary>
        /// Writes the size straight into sizeDelta, which matches Unity only when the anchors on
        /// that axis coincide; offsets, sizeDelta and anchoredPosition are stored apart here, not
        /// derived from one another.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>
    /// Stand-in only: the engine's player loop, which the host runs.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> All = new();
        internal static readonly List<Object> Pending = new();

        /// <summary>
        /// Presses a control path, such as "&lt;Keyboard&gt;/f8", for the next frame.
        /// </summary>
        public static void Press(string controlPath) => InputAction.Pressed.Add(controlPath);

        /// <summary>
        /// One frame: time moves on, every active behaviour gets Start (once), Update and
        /// LateUpdate, destroyed objects leave the scene, and the frame's presses are released.
        /// </summary>
        public static void RunFrame(float seconds = 1f / 60f)
        {
            Time.unscaledTime += seconds;
            var behaviours = All.Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).ToList();
            foreach (var behaviour in behaviours.Where(behaviour => !behaviour.destroyed && !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var behaviour in behaviours.Where(behaviour => !behaviour.destroyed))
                    behaviour.Send(message);
            EndDestroyed();
            InputAction.Pressed.Clear();
        }

        private static void EndDestroyed()
        {
            while (Pending.Count > 0)
            {
                var obj = Pending[0];
                Pending.RemoveAt(0);
                if (obj is GameObject gameObject)
                {
                    foreach (var part in gameObject.Subtree().ToList())
                    {
                        part.components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => behaviour.Send("OnDestroy"));
                        All.Remove(part);
                    }
                    gameObject.transform.SetParent(null, false);
                }
                else if (obj is Component component)
                {
                    component.gameObject.components.Remove(component);
                    (component as MonoBehaviour)?.Send("OnDestroy");
                }
            }
        }
    }
}
