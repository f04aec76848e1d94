// Stand-in for TextMeshPro (absent here): ShaderUtilities, the TMP shader property ids, keywords and the mobile SDF shader reference.
using UnityEngine;

namespace TMPro
{
    public static partial class ShaderUtilities
    {
        private static Shader k_ShaderRef_MobileSDF;

        public static Shader ShaderRef_MobileSDF => k_ShaderRef_MobileSDF ? k_ShaderRef_MobileSDF : k_ShaderRef_MobileSDF = Shader.Find("TextMeshPro/Mobile/Distance Field");

        public static string Keyword_Underlay = "UNDERLAY_ON";
        public static int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
        public static int ID_UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX");
        public static int ID_UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");
        public static int ID_UnderlayDilate = Shader.PropertyToID("_UnderlayDilate");
        public static int ID_UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness");
        public static int ID_MainTex = Shader.PropertyToID("_MainTex");
    }
}
