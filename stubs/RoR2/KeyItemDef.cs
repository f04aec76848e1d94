// Stand-in for RoR2 (absent here): the definition of a key item.
using UnityEngine;

namespace RoR2
{
    public partial class KeyItemDef : ScriptableObject
    {
        public string nameToken;
        public Sprite iconSprite;
        public KeyItemIndex keyItemIndex { get; set; } = KeyItemIndex.None;
    }
}
