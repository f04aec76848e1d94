// Stand-in for RoR2 (absent here): the game's leftover content that src/ names, as stand-in defs registered in the catalogs.
namespace RoR2
{
    public static partial class JunkContent
    {
        public static partial class Items { }

        public static partial class Buffs
        {
            public static BuffDef IgnoreFallDamage = BuffCatalog.StandInVanilla("IgnoreFallDamage", false, false, true);
        }
    }
}
