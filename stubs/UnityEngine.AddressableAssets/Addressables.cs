// Stand-in for Unity Addressables (absent here): loads complete at once; the asset is a stand-in game prefab when RoR2.StandInPrefabs knows the key, else a blank asset of the asked type named after the key; one asset per key and type.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>((TObject)(object)StandInLoad(key?.ToString() ?? "", typeof(TObject)));

        internal static Object StandInLoad(string key, Type type)
        {
            if (cache.TryGetValue((key, type), out Object cached) && cached) return cached;
            Object asset = RoR2.StandInPrefabs.TryBuild(key, type, out Object built) && built ? built : StandInBlank(key, type);
            cache[(key, type)] = asset;
            return asset;
        }

        // The name a real asset at that address carries: the last path part without its extension.
        private static Object StandInBlank(string key, Type type)
        {
            string name = key.Substring(key.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            if (dot > 0) name = name.Substring(0, dot);
            if (type == typeof(GameObject) || type == typeof(Object))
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
            Object blank = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }
    }
}
