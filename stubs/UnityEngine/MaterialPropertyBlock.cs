// Stand-in for Unity (absent here): MaterialPropertyBlock, a property store a renderer copies in and out.
namespace UnityEngine
{
    [System.Serializable]
    public partial class MaterialPropertyBlock
    {
        internal readonly ShaderPropertyStore store = new ShaderPropertyStore();

        public bool isEmpty => store.IsEmpty;
        public void Clear() => store.Clear();

        public bool HasProperty(string name) => store.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => store.Has(nameID);
        public bool HasFloat(string name) => store.floats.ContainsKey(Shader.PropertyToID(name));
        public bool HasColor(string name) => store.vectors.ContainsKey(Shader.PropertyToID(name));
        public bool HasVector(string name) => store.vectors.ContainsKey(Shader.PropertyToID(name));
        public bool HasTexture(string name) => store.textures.ContainsKey(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => store.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => store.SetFloat(nameID, value);
        public void SetInt(string name, int value) => store.SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => store.SetInt(nameID, value);
        public void SetColor(string name, Color value) => store.vectors[Shader.PropertyToID(name)] = ShaderPropertyStore.ToVector(value);
        public void SetColor(int nameID, Color value) => store.vectors[nameID] = ShaderPropertyStore.ToVector(value);
        public void SetVector(string name, Vector4 value) => store.vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => store.vectors[nameID] = value;
        public void SetTexture(string name, Texture value) => store.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => store.textures[nameID] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => store.TryGetFloat(nameID, out float value) ? value : 0f;
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));
        public int GetInt(int nameID) => store.TryGetInt(nameID, out int value) ? value : 0;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => store.vectors.TryGetValue(nameID, out Vector4 v) ? ShaderPropertyStore.ToColor(v) : new Color(0f, 0f, 0f, 0f);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => store.vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => store.textures.TryGetValue(nameID, out Texture t) ? t : null;
    }
}
