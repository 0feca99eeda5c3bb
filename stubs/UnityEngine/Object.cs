// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform and the
// script base classes, with Unity's null rules, messages and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }

        public static implicit operator bool(Object o) => !IsNull(o);

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Instantiate(original, parent, true, position, rotation);

        private static T Instantiate<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateInstance(so.GetType());
                Serializer.CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null)
            {
                // Other objects, such as a Material, get a shallow MemberwiseClone. Reference
                // fields like the Material's offset dictionary stay shared, and the name gets no
                // "(Clone)" suffix. Unity instead copies the object's data and appends "(Clone)".
                return (T)((object)original).GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(original, null);
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneHierarchy(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    Serializer.CopyFields(from, pair.Value, map);
                }
            }
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            // Placed before it wakes; under a parent it takes the parent's scene (SetParent wakes it there).
            if (parent == null)
            {
                root.Enter(true);
            }
            else
            {
                root.transform.SetParent(parent, place);
            }
            return original is Component ? (T)map[original] : (T)(Object)root;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { layer = source.layer, m_activeSelf = source.m_activeSelf };
            map[source] = go;
            var from = source.transform;
            if (from is RectTransform rect)
            {
                go.AddComponent<RectTransform>().anchoredPosition = rect.anchoredPosition;
            }
            go.transform.localPosition = from.localPosition;
            go.transform.localRotation = from.localRotation;
            go.transform.localScale = from.localScale;
            map[from] = go.transform;
            foreach (var component in source.m_components.Where(x => !(x is Transform)))
            {
                map[component] = go.AddComponent(component.GetType());
            }
            foreach (var child in from.m_children)
            {
                CloneHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        /// <summary>
        /// Destroys at once. Unity only flags the object and destroys it at the end of the current
        /// frame, so code that checks the object right after this call can see a different result
        /// there.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyHierarchy();
            }
            else if (obj is Component component && !(component is Transform))
            {
                component.gameObject.m_components.Remove(component);
                Messages.Leave(component, true);
            }
            obj.m_destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.s_scene.Where(x => x.activeInHierarchy).SelectMany(x => x.m_components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_scene = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_inScene;
        private Transform m_transform;

        public GameObject(string name = "GameObject") : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            m_transform = Attach(new Transform());
            m_inScene = inScene;
            if (inScene)
            {
                s_scene.Add(this);
            }
        }

        /// <summary>Stand-in only: an asset (prefab) that is not in the scene; it never wakes or updates.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name, false);

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);
        internal bool IsLive => m_inScene && !m_destroyed && activeInHierarchy;

        private T Attach<T>(T component) where T : Component
        {
            component.m_gameObject = this;
            m_components.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool wasLive = IsLive;
            if (!value)
            {
                if (wasLive)
                {
                    ForEachLive(c => Messages.Leave(c, false));
                }
                m_activeSelf = false;
                return;
            }
            m_activeSelf = true;
            if (IsLive)
            {
                ForEachLive(Messages.Enter);
            }
        }

        private void ForEachLive(Action<Component> action)
        {
            foreach (var component in m_components.ToArray())
            {
                action(component);
            }
            foreach (var child in m_transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    child.gameObject.ForEachLive(action);
                }
            }
        }

        internal void Enter(bool inScene)
        {
            SetInScene(inScene);
            if (IsLive)
            {
                ForEachLive(Messages.Enter);
            }
        }

        private void SetInScene(bool inScene)
        {
            if (!m_inScene && inScene)
            {
                s_scene.Add(this);
            }
            m_inScene = inScene;
            foreach (var child in m_transform.m_children)
            {
                child.gameObject.SetInScene(inScene);
            }
        }

        internal void DestroyHierarchy()
        {
            if (IsLive)
            {
                ForEachLive(c => Messages.Leave(c, false));
            }
            foreach (var child in m_transform.m_children.ToArray())
            {
                child.gameObject.DestroyHierarchy();
            }
            foreach (var component in m_components)
            {
                Messages.Leave(component, true);
                component.m_destroyed = true;
            }
            m_transform.m_parent?.m_children.Remove(m_transform);
            s_scene.Remove(this);
            m_destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(m_transform is RectTransform))
            {
                var rect = new RectTransform { m_gameObject = this };
                rect.TakeOver(m_transform);
                m_components[m_components.IndexOf(m_transform)] = rect;
                m_transform = rect;
                return rect;
            }
            var component = Attach((Component)Activator.CreateInstance(type, true));
            if (IsLive)
            {
                Messages.Enter(component);
            }
            return component;
        }

        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.ToArray();
        }

        // The object it is called on is always searched; its children only while active, unless asked.
        private void Collect<T>(List<T> found, bool includeInactive, bool self = false)
        {
            if (!self && !includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(m_components.OfType<T>());
            foreach (var child in m_transform.m_children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Walks every ancestor, whatever its active state. Unity's GetComponentInParent
            // without includeInactive only returns components on active objects.
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_gameObject != null && m_gameObject.IsLive)
                {
                    if (value)
                    {
                        Messages.Enter(this);
                    }
                    else
                    {
                        Messages.Leave(this, false);
                    }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_onEnableCalled;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts and steps the routine even when the object is inactive. Unity refuses to
            // start a coroutine on an inactive object and logs an error instead.
            var coroutine = new Coroutine(routine);
            m_coroutines.Add(coroutine);
            coroutine.Step(this);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only runs the constructor. Unity's CreateInstance also sends Awake and OnEnable to the
        /// new instance.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value); }
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

        public Vector3 position
        {
            // Both getter and setter ignore every parent's localScale. Unity scales the local
            // position by the parent's lossy scale, so the two agree only while all ancestors keep
            // a scale of one.
            get => m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition;
            set => localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            if (newParent != null && newParent.gameObject.m_inScene != gameObject.m_inScene)
            {
                gameObject.Enter(newParent.gameObject.m_inScene);
            }
        }

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            m_parent = old.m_parent;
            if (m_parent != null)
            {
                m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
            }
            m_children.AddRange(old.m_children);
            m_children.ForEach(x => x.m_parent = this);
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.m_children.FirstOrDefault(x => x.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
                m_parent.m_children.Insert(Math.Min(index, m_parent.m_children.Count), this);
            }
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // Writes the size straight into sizeDelta. Unity subtracts the span the anchors cover
            // in the parent, so the results match only when both anchors sit at one point on that
            // axis.
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }
}
