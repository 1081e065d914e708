// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): components on game objects, activation, messages called by name, destruction at
// the end of the frame, and Instantiate cloning a hierarchy the way Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name;
        [NonSerialized] static readonly List<Object> destroyQueue = new();

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject go = Root(original);
            return Clone(original, null, go.transform.position, go.transform.rotation);
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject go = Root(original);
            return Clone(original, parent, go.transform.localPosition, go.transform.localRotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, position, rotation);

        static GameObject Root(Object o) => o as GameObject ?? ((Component)o).gameObject;

        static T Clone<T>(T original, Transform parent, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject source = Root(original), copy = CopyTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c && c is not Transform)
                    Serializer.CopyFields(c, pair.Value, map);
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            if (copy.activeInHierarchy) Messages.Activate(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (map.Count == 0) go.name = source.name + "(Clone)";
            go.SetActiveQuiet(source.activeSelf);
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform rt) ((RectTransform)go.transform).anchoredPosition = rt.anchoredPosition;
            foreach (Component c in source.components)
                if (c is not Transform) map[c] = go.AddComponentQuiet(c.GetType());
            foreach (Transform child in source.transform.children.ToArray())
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
            }
            return go;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void ProcessDestroyQueue()
        {
            foreach (Object obj in destroyQueue.ToArray())
            {
                if (obj == null) continue;
                if (obj is GameObject go)
                {
                    if (go.activeInHierarchy) Messages.Deactivate(go);
                    foreach (GameObject g in go.SelfAndDescendants().ToArray()) g.DestroyNow();
                    go.transform.parent?.children.Remove(go.transform);
                }
                else if (obj is Component c)
                {
                    if (c is MonoBehaviour b) Messages.Disable(b);
                    c.gameObject.components.Remove(c);
                    c.DestroyNow();
                }
            }
            destroyQueue.Clear();
        }

        internal virtual void DestroyNow() => destroyed = true;

        /// <summary>
        /// The sort mode is ignored, so results come in the order components were added rather than
        /// sorted by instance ID as Unity does for InstanceID; and since only components are
        /// searched, asking for GameObject yields an empty array here, unlike Unity.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Component.all.OfType<T>().Where(o => o != null && ((Component)(Object)o).gameObject.activeInHierarchy).ToArray();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal static readonly List<GameObject> all = new();
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] readonly Transform _transform;
        [NonSerialized] bool _activeSelf = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            _transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(_transform);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _activeSelf) return;
            bool before = activeInHierarchy;
            if (before) Messages.Deactivate(this);
            _activeSelf = value;
            if (!before && activeInHierarchy) Messages.Activate(this);
        }
        internal void SetActiveQuiet(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = AddComponentQuiet(type);
            if (activeInHierarchy && c is MonoBehaviour b) Messages.Awaken(b);
            return c;
        }
        internal Component AddComponentQuiet(Type type) => Attach((Component)Activator.CreateInstance(type, true));

        Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Component.all.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        /// <summary>
        /// A tag that is not defined simply matches nothing and gives an empty array in this stub,
        /// unlike Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.SelfAndDescendants()) yield return g;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            all.Remove(this);
            foreach (Component c in components) c.DestroyNow();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal static readonly List<Component> all = new();
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);

        internal override void DestroyNow()
        {
            if (this is MonoBehaviour b && b.awoken && !destroyed) Messages.Send(b, "OnDestroy");
            base.DestroyNow();
            all.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                m_Enabled = value;
                if (this is MonoBehaviour b)
                {
                    if (value) Messages.Enable(b); else Messages.Disable(b);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, onEnableCalled, started;
        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>Calls Unity's messages by name on the most-derived declaration, whatever its access.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new();

        static MethodInfo Find(Type type, string message, int argc)
        {
            if (cache.TryGetValue((type, message, argc), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argc);
            return cache[(type, message, argc)] = found;
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Report(e.InnerException, b, message); }
        }

        /// <summary>Logs an exception a script threw and lets the frame go on, as Unity does.</summary>
        internal static void Report(Exception e, MonoBehaviour b, string message) =>
            Debug.LogError(e.GetType().Name + ": " + e.Message + " (" + b.GetType().Name + "." + message + " on " + b.name + ")");

        internal static void Awaken(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(MonoBehaviour b)
        {
            if (!b.awoken || b.onEnableCalled || !b.enabled || !b.gameObject.activeInHierarchy || b.destroyed) return;
            b.onEnableCalled = true;
            Send(b, "OnEnable");
        }

        internal static void Disable(MonoBehaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject g in root.SelfAndDescendants().ToArray())
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
                    if (g.activeInHierarchy) Awaken(b);
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject g in root.SelfAndDescendants().ToArray())
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
                    Disable(b);
        }

        internal static void RunStarts()
        {
            foreach (MonoBehaviour b in Component.all.OfType<MonoBehaviour>().ToArray())
                if (b.onEnableCalled && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
        }

        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Component.all.OfType<MonoBehaviour>().ToArray())
                if (b.onEnableCalled && b.started && !b.destroyed) Send(b, message);
        }
    }

    /// <summary>Copies fields the way Unity's serializer does when it clones an object.</summary>
    internal static class Serializer
    {
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
            && IsSerializable(f.FieldType);

        static bool IsSerializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || (t.IsClass && t.IsSerializable && !t.IsGenericType && t.Assembly != typeof(object).Assembly);

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the clone here, whereas Unity's serializer, which
                // does not keep null for fields of custom serializable classes, gives the clone a
                // new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string or ValueType: return value;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(Copy(item, map));
                    return copy;
                default:
                    Type type = value.GetType();
                    object clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                        ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                    CopyFields(value, clone, map);
                    return clone;
            }
        }
    }
}
