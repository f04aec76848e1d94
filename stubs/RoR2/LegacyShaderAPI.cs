// Stand-in for RoR2 (absent here): LegacyShaderAPI, finding the game's shaders by their legacy name (a named Shader per name).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class LegacyShaderAPI
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string path)
        {
            if (shaders.TryGetValue(path, out Shader shader) && shader) return shader;
            shader = Shader.Find(path) ?? (Shader)LegacyResourcesAPI.Load(path, typeof(Shader));
            return shaders[path] = shader;
        }
    }
}
