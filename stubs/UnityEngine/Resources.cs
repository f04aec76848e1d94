// Stand-in for Unity (absent here): Resources, finding every loaded object (no resource folders exist here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var o in FindObjectsOfTypeAll(typeof(T))) result.Add((T)o);
            return result.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (var o in Object.AllOtherObjects()) if (type.IsInstanceOfType(o)) result.Add(o);
            return result.ToArray();
        }
        /// <summary>
        /// Both Load overloads always give null here, where Unity loads the asset at that path from
        /// a Resources folder.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
        public static Object Load(string path) => null;
    }
}
