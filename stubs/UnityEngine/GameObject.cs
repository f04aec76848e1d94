// Stand-in for Unity (absent here): GameObject with its components, activity, layer, tag and life-cycle wiring.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_AssetMark;

        /// <summary>
        /// Any int is accepted here, while Unity only allows layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Tags are plain strings with no list of defined tags, while Unity rejects a tag that its
        /// tag manager does not define.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            m_Name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            s_All.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        /// <summary>
        /// Every live object reports the active scene, while in Unity an object reports the scene
        /// it belongs to, which can differ once several scenes are loaded.
        /// </summary>
        public Scene scene => IsAsset ? default : SceneManager.GetActiveScene();

        internal bool IsAsset
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent) if (t.m_GameObject.m_AssetMark) return true;
                return false;
            }
        }
        internal bool IsLive => !m_Destroyed && !IsAsset;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshLifecycleTree();
        }

        internal void RefreshLifecycleTree()
        {
            if (m_Destroyed) return;
            foreach (var c in m_Components.ToArray()) if (c is MonoBehaviour mb) mb.RefreshLifecycle();
            foreach (var child in m_Transform.m_Children.ToArray()) child.m_GameObject.RefreshLifecycleTree();
        }

        internal void CollectTree(List<GameObject> into)
        {
            into.Add(this);
            foreach (var child in m_Transform.m_Children) child.m_GameObject.CollectTree(into);
        }

        internal void DestroyTree()
        {
            var tree = new List<GameObject>();
            CollectTree(tree);
            foreach (var go in tree)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_EnabledState) { mb.m_EnabledState = false; mb.CallLifecycle(MonoBehaviour.LifecycleOnDisable); }
            foreach (var go in tree)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken) { mb.m_Awoken = false; mb.CallLifecycle(MonoBehaviour.LifecycleOnDestroy); }
            foreach (var go in tree)
            {
                foreach (var c in go.m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour mb) mb.ResetRuntimeState(); }
                go.m_Destroyed = true;
                s_All.Remove(go);
            }
            m_Transform.m_Parent?.m_Children.Remove(m_Transform);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// Nothing here stops a second copy of a type marked DisallowMultipleComponent, which Unity
        /// refuses to add.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                return ReplaceTransform(componentType);
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour mb) mb.RefreshLifecycle();
            return component;
        }

        Transform ReplaceTransform(Type type)
        {
            var old = m_Transform;
            var created = (Transform)Activator.CreateInstance(type, true);
            created.m_GameObject = this;
            created.m_LocalPosition = old.m_LocalPosition;
            created.m_LocalRotation = old.m_LocalRotation;
            created.m_LocalScale = old.m_LocalScale;
            created.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = created;
            created.m_Children.AddRange(old.m_Children);
            foreach (var child in created.m_Children) child.m_Parent = created;
            old.m_Children.Clear();
            old.m_Parent = null;
            m_Components[m_Components.IndexOf(old)] = created;
            m_Transform = created;
            old.m_Destroyed = true;
            return created;
        }

        public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in m_Components) if (c.GetType().Name == type && !c.m_Destroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() { var list = new List<T>(); GetComponents(list); return list.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) results.Add(t); }
        public Component[] GetComponents(Type type) { var list = new List<Component>(); foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c); return list.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in m_Transform.m_Children)
            {
                var found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var all = new List<Component>();
            CollectInChildren(all, includeInactive, type);
            return all.Count > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var list = new List<T>(); GetComponentsInChildren(includeInactive, list); return list.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            var all = new List<Component>();
            CollectInChildren(all, includeInactive, typeof(T));
            foreach (var c in all) results.Add((T)(object)c);
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var all = new List<Component>();
            CollectInChildren(all, includeInactive, type);
            return all.ToArray();
        }
        void CollectInChildren(List<Component> into, bool includeInactive, Type type)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) into.Add(c);
            foreach (var child in m_Transform.m_Children) child.m_GameObject.CollectInChildren(into, includeInactive, type);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                var found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                var found = t.m_GameObject.GetComponent(type);
                if (found != null) return found;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) list.AddRange(t.m_GameObject.GetComponents<T>());
            return list.ToArray();
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) mb.CallByName(methodName, value);
        }

        public static GameObject Find(string name)
        {
            foreach (var go in s_All)
            {
                if (go.m_Destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    string first = path.Split('/')[0];
                    if (go.m_Transform.m_Parent == null && go.m_Name == first)
                    {
                        var found = path.Length == first.Length ? go.m_Transform : go.m_Transform.Find(path.Substring(first.Length + 1));
                        if (found != null) return found.m_GameObject;
                    }
                }
                else if (go.m_Name == name) return go;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var filter = go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Only the cube gets a mesh, built from 8 shared corners unlike Unity's 24-vertex
            // cube; the other primitives keep a MeshFilter with no mesh assigned, whereas Unity
            // gives every primitive its mesh.
            if (type == PrimitiveType.Cube)
            {
                var verts = new Vector3[8];
                for (int i = 0; i < 8; i++) verts[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                filter.sharedMesh = new Mesh { name = "Cube", vertices = verts, triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 } };
            }
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Plane: case PrimitiveType.Quad: go.AddComponent<MeshCollider>(); break;
                // Cylinder also lands here and gets a BoxCollider, while Unity gives a cylinder a
                // CapsuleCollider.
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }
    }
}
