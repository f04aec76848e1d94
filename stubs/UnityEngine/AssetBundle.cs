// Stand-in for Unity (absent here): AssetBundle; no stand-in bundle files exist, so loading a file gives null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        internal readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path) => null;

        /// <summary>
        /// Names come back as they were stored; Unity lists full asset paths in lower case.
        /// </summary>
        public string[] GetAllAssetNames() => m_Assets.Keys.ToArray();
        public bool Contains(string name) => m_Assets.ContainsKey(name);
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type)
        {
            if (m_Assets.TryGetValue(name, out var asset) && type.IsInstanceOfType(asset)) return asset;
            foreach (var pair in m_Assets)
                if (type.IsInstanceOfType(pair.Value) && (pair.Key.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase) || System.IO.Path.GetFileNameWithoutExtension(pair.Key).Equals(name, StringComparison.OrdinalIgnoreCase)))
                    return pair.Value;
            return null;
        }
        public T[] LoadAllAssets<T>() where T : Object => m_Assets.Values.OfType<T>().ToArray();
    }
}
