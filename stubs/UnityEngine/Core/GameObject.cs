// Stand-in for UnityEngine.GameObject (Unity engine, not available here): a named object with a component list (the
// Transform first), active flag, tag and layer. Generic GetComponent* work with interfaces too.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform m_transform;
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal string m_tag = "Untagged";
        internal int m_layer;
        internal string m_scene;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rectTransform)
        {
            m_name = name;
            m_transform = rectTransform ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            m_scene = SceneManagement.SceneManager.SceneForNewObjects();
            EngineLoop.s_gameObjects.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Any string is stored and null becomes "Untagged", whereas Unity throws when the tag is
        /// not defined in its tag list.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
        public int layer { get { return m_layer; } set { m_layer = value; } }
        public bool CompareTag(string tag) { return m_tag == tag; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.PropagateActive(this, now, true);
        }

        /// <summary>Adds a component; a script on an active object gets Awake and OnEnable at once.
        /// AddComponent&lt;RectTransform&gt;() replaces the Transform, keeping parent, children and local values.</summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(Transform)) return m_transform as T;
            if (typeof(T) == typeof(RectTransform)) return ReplaceTransformWithRect() as T;
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.m_gameObject = this;
            m_components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                EngineLoop.s_behaviours.Add(mb);
                if (activeInHierarchy) EngineLoop.Activate(mb);
            }
            return c;
        }

        private RectTransform ReplaceTransformWithRect()
        {
            RectTransform rt = m_transform as RectTransform;
            if (rt != null) return rt;
            Transform old = m_transform;
            rt = new RectTransform();
            rt.m_gameObject = this;
            rt.m_localPosition = old.m_localPosition;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            rt.m_children.AddRange(old.m_children);
            foreach (Transform child in rt.m_children) child.m_parent = rt;
            m_components[m_components.IndexOf(old)] = rt;
            m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T && !c.m_destroyed) return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            AddComponentsOf(this, result);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            if (includeInactive || activeInHierarchy) CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        /// <summary>This object's component, else the nearest parent's; inactive objects are skipped, as Unity does.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!t.m_gameObject.activeInHierarchy) continue;
                T c = t.m_gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        private static void AddComponentsOf<T>(GameObject go, List<T> result)
        {
            foreach (Component c in go.m_components)
            {
                if (c is T && !c.m_destroyed) result.Add((T)(object)c);
            }
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            AddComponentsOf(go, result);
            foreach (Transform child in go.m_transform.m_children)
            {
                if (includeInactive || child.m_gameObject.m_activeSelf) CollectInChildren(child.m_gameObject, includeInactive, result);
            }
        }
    }
}
