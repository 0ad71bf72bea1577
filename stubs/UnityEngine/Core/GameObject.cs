// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components in the scene hierarchy,
// with activation (calling Awake/OnEnable/OnDisable as Unity does) and component look-ups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            bool rect = components.Contains(typeof(RectTransform));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.gameObject = this;
            this.components.Add(m_Transform);
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        GameObject(bool bare) { }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is stored and compared here, while setting a tag that is not defined in the
        /// project's tag list throws in Unity.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any integer is stored here with no range check, while Unity accepts only layers 0 to 31
        /// and reports an error for other values.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string tag) { return this.tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        /// <summary>A prefab (registered as an asset) is in no scene: it and its children are never active in the hierarchy.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                if (m_Transform.parent is null) return m_SceneHandle != SceneManagement.SceneManager.AssetHandle;
                return m_Transform.parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (!wasActive && isActive) ActivateHierarchy();
            else if (wasActive && !isActive) DeactivateHierarchy();
        }

        /// <summary>Every GameObject below this one (itself first) that is active in the hierarchy.</summary>
        IEnumerable<GameObject> ActiveSubtree()
        {
            if (!m_ActiveSelf) yield break;
            yield return this;
            foreach (Transform child in m_Transform.children.ToArray())
                foreach (var go in child.gameObject.ActiveSubtree()) yield return go;
        }

        internal void ActivateHierarchy()
        {
            foreach (var go in ActiveSubtree().ToList())
                foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                    if (!go.m_Destroyed && go.activeInHierarchy) b.OnBecameActive();
        }

        internal void DeactivateHierarchy()
        {
            // Called once the object is inactive: walk what was active below it.
            bool self = m_ActiveSelf;
            m_ActiveSelf = true;
            var gos = ActiveSubtree().ToList();
            m_ActiveSelf = self;
            foreach (var go in gos)
                foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) b.OnBecameInactive();
        }

        // ---- Components ----------------------------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform) return m_Transform;
                var rect = new RectTransform();
                rect.TakeOver(m_Transform);
                components[components.IndexOf(m_Transform)] = rect;
                m_Transform.MarkDestroyed();
                m_Transform = rect;
                return rect;
            }
            // Asking for a Transform returns the one the object already has, while Unity reports
            // that such a component is already added and returns null.
            if (componentType == typeof(Transform)) return m_Transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (c is MonoBehaviour b && activeInHierarchy) b.OnBecameActive();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(components.OfType<T>()); }

        IEnumerable<GameObject> Subtree(bool includeInactive, bool asked = true)
        {
            // the object asked is searched even when just hidden (the game reads its hidden lines' texts)
            if (!includeInactive && !activeInHierarchy && !asked) yield break;
            yield return this;
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Transform child in m_Transform.children.ToArray())
                foreach (var go in child.gameObject.Subtree(includeInactive, false)) yield return go;
        }

        IEnumerable<GameObject> Ancestry(bool includeInactive)
        {
            for (Transform t = m_Transform; !(t is null); t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return Subtree(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return Subtree(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Subtree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Subtree(includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return Ancestry(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return Ancestry(false).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return Ancestry(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray(); }

        // ---- Finding -------------------------------------------------------------------------------------------------

        /// <summary>Finds an active GameObject by name, or by a path of names such as "Canvas/Panel".</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (var go in live.OfType<GameObject>().Where(g => g.activeInHierarchy && g.m_Name == path[path.Length - 1]).ToList())
            {
                Transform t = go.transform;
                bool match = true;
                for (int i = path.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = !(t is null) && t.name == path[i];
                }
                if (match && (!name.StartsWith("/") || t.parent is null)) return go;
            }
            return null;
        }

        // ---- Clone and destroy ---------------------------------------------------------------------------------------

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(true);
            clone.m_Name = m_Name;
            clone.m_ActiveSelf = m_ActiveSelf;
            clone.tag = tag;
            clone.layer = layer;
            map[this] = clone;
            clone.m_Transform = m_Transform is RectTransform ? new RectTransform() : new Transform();
            clone.m_Transform.gameObject = clone;
            clone.m_Transform.CopyLocal(m_Transform);
            foreach (var c in components)
            {
                Component copy = c is Transform ? clone.m_Transform : (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in m_Transform.children)
            {
                var childClone = child.gameObject.CloneHierarchy(map);
                childClone.m_Transform.parentInternal = clone.m_Transform;
                clone.m_Transform.children.Add(childClone.m_Transform);
            }
            return clone;
        }

        internal void DestroyHierarchy()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) DeactivateHierarchy();
            DestroyTree();
            m_Transform.SetParentSilently(null, false);
        }

        void DestroyTree()
        {
            foreach (Transform child in m_Transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour b) b.SendDestroy();
                c.MarkDestroyed();
            }
            MarkDestroyed();
        }
    }
}
