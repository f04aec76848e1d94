// Stand-in for EnemiesReturns (absent here): the mod's content, Arraign's armor buff and the boss weapon damage type that breaks it.
using R2API;
using RoR2;

namespace EnemiesReturns
{
    public static partial class Content
    {
        public static partial class Buffs
        {
            public static BuffDef ImmuneToAllDamageExceptHammer;
        }

        public static partial class DamageTypes
        {
            public static DamageAPI.ModdedDamageType EndGameBossWeapon;
        }
    }
}
