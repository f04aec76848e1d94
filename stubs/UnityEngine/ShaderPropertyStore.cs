// Stand-in for Unity (absent here): the property store shared by Material and MaterialPropertyBlock (by property id).
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    internal sealed class ShaderPropertyStore
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal readonly Dictionary<int, Vector4> scaleOffsets = new Dictionary<int, Vector4>();

        internal bool IsEmpty => floats.Count == 0 && ints.Count == 0 && vectors.Count == 0 && textures.Count == 0;

        internal void Clear()
        {
            floats.Clear(); ints.Clear(); vectors.Clear(); textures.Clear(); scaleOffsets.Clear();
        }

        internal void CopyFrom(ShaderPropertyStore other)
        {
            Clear();
            foreach (var p in other.floats) floats[p.Key] = p.Value;
            foreach (var p in other.ints) ints[p.Key] = p.Value;
            foreach (var p in other.vectors) vectors[p.Key] = p.Value;
            foreach (var p in other.textures) textures[p.Key] = p.Value;
            foreach (var p in other.scaleOffsets) scaleOffsets[p.Key] = p.Value;
        }

        internal bool Has(int id) => floats.ContainsKey(id) || ints.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id);

        internal void SetFloat(int id, float value) { floats[id] = value; ints.Remove(id); }
        internal void SetInt(int id, int value) { ints[id] = value; floats.Remove(id); }
        internal bool TryGetFloat(int id, out float value)
        {
            if (floats.TryGetValue(id, out value)) return true;
            if (ints.TryGetValue(id, out int i)) { value = i; return true; }
            return false;
        }
        internal bool TryGetInt(int id, out int value)
        {
            if (ints.TryGetValue(id, out value)) return true;
            if (floats.TryGetValue(id, out float f)) { value = (int)f; return true; }
            return false;
        }

        internal static Vector4 ToVector(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        internal static Color ToColor(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
    }
}
