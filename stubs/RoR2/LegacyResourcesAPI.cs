// Stand-in for RoR2 (absent here): LegacyResourcesAPI, loading of the game's old Resources paths, the same way as the Addressables stand-in: a stand-in prefab if one is known, else a blank asset named after the path.
using System;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public static partial class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => (T)Load(path, typeof(T));

        public static UnityEngine.Object Load(string path, Type type) => Addressables.StandInLoad(path, type);

        public static T[] LoadAll<T>(string path) where T : UnityEngine.Object => new[] { Load<T>(path) };
    }
}
