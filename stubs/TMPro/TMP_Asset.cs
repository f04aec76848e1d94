// Stand-in for TextMeshPro (absent here): TMP_Asset, the base of TMP assets (holds its material).
using UnityEngine;

namespace TMPro
{
    public abstract partial class TMP_Asset : ScriptableObject
    {
        public Material material { get; set; }
    }
}
