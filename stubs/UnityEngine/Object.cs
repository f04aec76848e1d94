// Stand-in for Unity (absent here): Object, the base of engine objects (name, identity, null-on-destroy, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextInstanceID;
        static readonly List<WeakReference<Object>> s_AllObjects = new List<WeakReference<Object>>();
        internal int m_InstanceID;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public Object()
        {
            // IDs here are positive and grow by one per object, while Unity gives objects created
            // at runtime negative IDs.
            m_InstanceID = ++s_NextInstanceID;
            Register(this);
        }

        static void Register(Object obj)
        {
            if (obj is GameObject || obj is Component) return;
            if (s_AllObjects.Count > 1024 && (s_AllObjects.Count & 1023) == 0) s_AllObjects.RemoveAll(w => !w.TryGetTarget(out _));
            s_AllObjects.Add(new WeakReference<Object>(obj));
        }

        public string name
        {
            get => this is Component c && c.m_GameObject is GameObject go ? go.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject is GameObject go) go.m_Name = value; else m_Name = value; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_InstanceID;

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static Object Instantiate(Object original) => CloneInto(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => CloneInto(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneInto(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneInto(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneInto(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)CloneInto(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneInto(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneInto(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneInto(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CloneInto(original, parent, true, position, rotation);

        static Object CloneInto(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (sourceRoot == null)
            {
                var copy = CloneObjectGraph(new List<Object> { original }, new Dictionary<Object, Object>())[0];
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            GameObject root = CloneTree(sourceRoot, out var map);
            root.m_Name = sourceRoot.m_Name + "(Clone)";
            if (parent != null) root.m_Transform.SetParentNoRefresh(parent, worldPositionStays);
            if (position.HasValue) root.m_Transform.SetPositionAndRotation(position.Value, rotation.Value);
            root.RefreshLifecycleTree();
            return map[original];
        }

        internal static GameObject CloneTree(GameObject sourceRoot, out Dictionary<Object, Object> map)
        {
            var sources = new List<Object>();
            var gameObjects = new List<GameObject>();
            CollectTree(sourceRoot, sources, gameObjects);
            map = new Dictionary<Object, Object>();
            var copies = CloneObjectGraph(sources, map);
            foreach (var copy in copies)
            {
                if (copy is MonoBehaviour mb) mb.ResetRuntimeState();
                if (copy is GameObject go) { go.m_AssetMark = false; GameObject.s_All.Add(go); }
            }
            var root = (GameObject)map[sourceRoot];
            root.m_Transform.m_Parent = null;
            return root;
        }

        static void CollectTree(GameObject go, List<Object> sources, List<GameObject> gameObjects)
        {
            sources.Add(go);
            gameObjects.Add(go);
            foreach (var c in go.m_Components) sources.Add(c);
            foreach (var child in go.m_Transform.m_Children) CollectTree(child.m_GameObject, sources, gameObjects);
        }

        static List<Object> CloneObjectGraph(List<Object> sources, Dictionary<Object, Object> map)
        {
            var copies = new List<Object>();
            foreach (var src in sources)
            {
                // The copy starts with every field of the source, private non-serialized ones
                // included, whereas Unity's Instantiate copies only serialized fields and leaves
                // the others at their initial values.
                var copy = (Object)src.MemberwiseClone();
                copy.m_InstanceID = ++s_NextInstanceID;
                copy.m_Destroyed = false;
                Register(copy);
                map[src] = copy;
                copies.Add(copy);
            }
            var visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var copy in copies)
                for (Type t = copy.GetType(); t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string)) continue;
                        object value = f.GetValue(copy);
                        if (value == null) continue;
                        if (value is Delegate) { f.SetValue(copy, null); continue; }
                        object replaced = CopyValue(value, map, visited, 0);
                        if (!ReferenceEquals(replaced, value) || f.FieldType.IsValueType) f.SetValue(copy, replaced);
                    }
            return copies;
        }

        sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        static readonly Dictionary<Type, bool> s_HoldsReferences = new Dictionary<Type, bool>();
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static bool HoldsReferences(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsPointer) return false;
            if (!t.IsValueType) return true;
            if (s_HoldsReferences.TryGetValue(t, out bool r)) return r;
            s_HoldsReferences[t] = false;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (HoldsReferences(f.FieldType)) { r = true; break; }
            s_HoldsReferences[t] = r;
            return r;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, Dictionary<object, object> visited, int depth)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            Type t = value.GetType();
            if (!HoldsReferences(t) && !t.IsArray) return value;
            if (depth > 8 || value is Delegate || value is Type || value is MemberInfo) return value;
            if (!t.IsValueType && visited.TryGetValue(value, out var done)) return done;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                visited[value] = copy;
                if (HoldsReferences(t.GetElementType()) && array.Rank == 1)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map, visited, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var source = (IList)value;
                    var copy = (IList)Activator.CreateInstance(t, source.Count);
                    visited[value] = copy;
                    foreach (var item in source) copy.Add(CopyValue(item, map, visited, depth + 1));
                    return copy;
                }
                if (def == typeof(Dictionary<,>) || def == typeof(HashSet<>))
                {
                    var copy = Activator.CreateInstance(t, value, t.GetProperty("Comparer").GetValue(value));
                    visited[value] = copy;
                    return copy;
                }
            }
            if (t.IsValueType)
            {
                object boxed = value;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (HoldsReferences(f.FieldType)) f.SetValue(boxed, CopyValue(f.GetValue(boxed), map, visited, depth + 1));
                return boxed;
            }
            if (t.IsSerializable && (t.Namespace == null || !t.Namespace.StartsWith("System")))
            {
                object copy = s_MemberwiseClone.Invoke(value, null);
                visited[value] = copy;
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!HoldsReferences(f.FieldType)) continue;
                        if (f.IsNotSerialized) { f.SetValue(copy, null); continue; }
                        f.SetValue(copy, CopyValue(f.GetValue(copy), map, visited, depth + 1));
                    }
                return copy;
            }
            return value;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            StandIn.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
        }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);
        /// <summary>
        /// The flag is ignored in this stub, so the call acts the same either way, while Unity
        /// refuses to destroy an asset unless allowDestroyingAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj);
        /// <summary>
        /// Empty in this stub, while in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c) c.DestroyComponent();
            else obj.m_Destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            var all = FindObjectsOfType(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = FindObjectsOfType(typeof(T), includeInactive);
            var result = new T[found.Length];
            for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
            return result;
        }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || go.IsAsset || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) result.Add(c);
            }
            if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
                foreach (var o in AllOtherObjects()) if (type.IsInstanceOfType(o)) result.Add(o);
            return result.ToArray();
        }

        internal static List<Object> AllOtherObjects()
        {
            var result = new List<Object>();
            s_AllObjects.RemoveAll(w => !w.TryGetTarget(out var o) || o.m_Destroyed);
            foreach (var w in s_AllObjects) if (w.TryGetTarget(out var o)) result.Add(o);
            return result;
        }
    }
}
