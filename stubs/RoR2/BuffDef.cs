// Stand-in for RoR2 (absent here): the definition of a buff.
using UnityEngine;

namespace RoR2
{
    public partial class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;
        public Sprite iconSprite;
        public BuffIndex buffIndex { get; set; } = BuffIndex.None;
    }
}
