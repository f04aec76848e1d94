// Stand-in for Unity (absent here): Shader with a name, a per-name cache, and the properties registered on it.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        internal sealed class Property
        {
            internal string name;
            internal ShaderPropertyType type;
            internal string[] attributes;
            internal Vector2 range;
            internal float defaultFloat;
            internal Vector4 defaultVector;
        }

        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> idNames = new List<string>();
        private readonly List<Property> properties = new List<Property>();

        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Always true in this stub; Unity reports whether the shader can run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name gives a shader here, created on first request and reused after
            // that; Unity returns null for a name it cannot find.
            if (!byName.TryGetValue(name, out Shader shader) || !shader) byName[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { ids[name] = id = idNames.Count; idNames.Add(name); }
            return id;
        }

        internal static string IDToName(int id) => id >= 0 && id < idNames.Count ? idNames[id] : null;

        // Stand-in: declares a property on this shader (a shader has none until registered).
        public void RegisterProperty(string propertyName, ShaderPropertyType type, float defaultFloat = 0f, Vector2 rangeLimits = default, string[] attributes = null)
        {
            int index = FindPropertyIndex(propertyName);
            var property = index >= 0 ? properties[index] : new Property();
            property.name = propertyName; property.type = type; property.defaultFloat = defaultFloat; property.range = rangeLimits;
            property.attributes = attributes ?? new string[0];
            property.defaultVector = type == ShaderPropertyType.Color ? new Vector4(1f, 1f, 1f, 1f) : Vector4.zero;
            if (index < 0) properties.Add(property);
        }

        internal Property GetProperty(string propertyName)
        {
            int index = FindPropertyIndex(propertyName);
            return index >= 0 ? properties[index] : null;
        }

        public int GetPropertyCount() => properties.Count;
        public ShaderPropertyType GetPropertyType(int propertyIndex) => properties[propertyIndex].type;
        public string[] GetPropertyAttributes(int propertyIndex) => (string[])properties[propertyIndex].attributes.Clone();
        public Vector2 GetPropertyRangeLimits(int propertyIndex) => properties[propertyIndex].range;

        public int FindPropertyIndex(string propertyName)
        {
            for (int i = 0; i < properties.Count; i++) if (properties[i].name == propertyName) return i;
            return -1;
        }
    }
}
