// Stand-in for RoR2 (absent here): the definition of an item tier.
using UnityEngine;

namespace RoR2
{
    public partial class ItemTierDef : ScriptableObject
    {
        public ItemTier _tier;
        public ItemTier tier { get => _tier; set => _tier = value; }
        public ColorCatalog.ColorIndex colorIndex;
        public ColorCatalog.ColorIndex darkColorIndex;
        public bool canScrap = true;
    }
}
