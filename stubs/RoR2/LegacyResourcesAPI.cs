// Stand-in for RoR2 (absent here): LegacyResourcesAPI, loading of the game's old Resources paths: a stand-in prefab if one is known, else a blank asset named after the path.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class LegacyResourcesAPI
    {
        private static readonly Dictionary<(string, Type), UnityEngine.Object> cache = new Dictionary<(string, Type), UnityEngine.Object>();

        public static T Load<T>(string path) where T : UnityEngine.Object => (T)Load(path, typeof(T));

        public static UnityEngine.Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out UnityEngine.Object cached) && cached) return cached;
            UnityEngine.Object asset = StandInPrefabs.TryBuild(path, type, out UnityEngine.Object built) && built ? built : Blank(path, type);
            cache[(path, type)] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : UnityEngine.Object => new[] { Load<T>(path) };

        private static UnityEngine.Object Blank(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject) || type == typeof(UnityEngine.Object))
            {
                var gameObject = new GameObject(name);
                StandIn.MarkAsset(gameObject);
                return gameObject;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                var holder = new GameObject(name);
                StandIn.MarkAsset(holder);
                return holder.AddComponent(type);
            }
            UnityEngine.Object blank = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : (UnityEngine.Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }
    }
}
