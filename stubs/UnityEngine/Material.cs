// Stand-in for Unity (absent here): Material with a shader, a property store and keywords; reads fall back to what the shader declares.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Material : Object
    {
        internal readonly ShaderPropertyStore store = new ShaderPropertyStore();
        private readonly List<string> keywords = new List<string>();
        private int ownRenderQueue = -1;

        private Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            ownRenderQueue = source.ownRenderQueue;
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get => ownRenderQueue >= 0 ? ownRenderQueue : (shader ? shader.renderQueue : 2000);
            set => ownRenderQueue = value;
        }

        /// <summary>
        /// Only _Color and _MainTex are used here; Unity first looks for the properties the shader
        /// marks [MainColor] and [MainTexture].
        /// </summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public string[] shaderKeywords
        {
            get => keywords.ToArray();
            set { keywords.Clear(); foreach (string k in value ?? new string[0]) if (!keywords.Contains(k)) keywords.Add(k); }
        }

        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void CopyPropertiesFromMaterial(Material source)
        {
            store.CopyFrom(source.store);
            shaderKeywords = source.shaderKeywords;
        }

        private Shader.Property Declared(int id) => shader ? shader.GetProperty(Shader.IDToName(id)) : null;

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// A value set on the material counts here even when the shader does not declare it, unlike
        /// Unity, whose HasProperty asks the shader.
        /// </summary>
        public bool HasProperty(int nameID) => store.Has(nameID) || Declared(nameID) != null;
        public bool HasFloat(string name) => HasOfType(Shader.PropertyToID(name), ShaderPropertyType.Float) || store.floats.ContainsKey(Shader.PropertyToID(name));
        public bool HasColor(string name) => HasOfType(Shader.PropertyToID(name), ShaderPropertyType.Color) || store.vectors.ContainsKey(Shader.PropertyToID(name));
        public bool HasVector(string name) => HasOfType(Shader.PropertyToID(name), ShaderPropertyType.Vector) || store.vectors.ContainsKey(Shader.PropertyToID(name));
        public bool HasTexture(string name) => HasOfType(Shader.PropertyToID(name), ShaderPropertyType.Texture) || store.textures.ContainsKey(Shader.PropertyToID(name));

        private bool HasOfType(int id, ShaderPropertyType type)
        {
            var p = Declared(id);
            if (p == null) return false;
            if (type == ShaderPropertyType.Float) return p.type == ShaderPropertyType.Float || p.type == ShaderPropertyType.Range;
            return p.type == type;
        }

        public void SetFloat(string name, float value) => store.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => store.SetFloat(nameID, value);
        public void SetInt(string name, int value) => store.SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => store.SetInt(nameID, value);
        public void SetInteger(string name, int value) => store.SetInt(Shader.PropertyToID(name), value);
        public void SetColor(string name, Color value) => store.vectors[Shader.PropertyToID(name)] = ShaderPropertyStore.ToVector(value);
        public void SetColor(int nameID, Color value) => store.vectors[nameID] = ShaderPropertyStore.ToVector(value);
        public void SetVector(string name, Vector4 value) => store.vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => store.vectors[nameID] = value;
        public void SetTexture(string name, Texture value) => store.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => store.textures[nameID] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => store.TryGetFloat(nameID, out float value) ? value : (Declared(nameID)?.defaultFloat ?? 0f);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));
        public int GetInt(int nameID) => store.TryGetInt(nameID, out int value) ? value : (int)(Declared(nameID)?.defaultFloat ?? 0f);
        public int GetInteger(string name) => GetInt(name);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => ShaderPropertyStore.ToColor(GetVector(nameID));
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => store.vectors.TryGetValue(nameID, out Vector4 v) ? v : (Declared(nameID)?.defaultVector ?? Vector4.zero);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => store.textures.TryGetValue(nameID, out Texture t) ? t : null;

        public void SetTextureScale(string name, Vector2 value) { Vector4 so = ScaleOffset(name); store.scaleOffsets[Shader.PropertyToID(name)] = new Vector4(value.x, value.y, so.z, so.w); }
        public void SetTextureOffset(string name, Vector2 value) { Vector4 so = ScaleOffset(name); store.scaleOffsets[Shader.PropertyToID(name)] = new Vector4(so.x, so.y, value.x, value.y); }
        public Vector2 GetTextureScale(string name) { Vector4 so = ScaleOffset(name); return new Vector2(so.x, so.y); }
        public Vector2 GetTextureOffset(string name) { Vector4 so = ScaleOffset(name); return new Vector2(so.z, so.w); }
        private Vector4 ScaleOffset(string name) => store.scaleOffsets.TryGetValue(Shader.PropertyToID(name), out Vector4 so) ? so : new Vector4(1f, 1f, 0f, 0f);
    }
}
