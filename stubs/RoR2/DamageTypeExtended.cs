// Stand-in for RoR2 (absent here): extended damage type flags.
using System;

namespace RoR2
{
    [Flags]
    public enum DamageTypeExtended : ulong
    {
        Generic = 0, AOE = 1ul << 0, ApplyAlwaysIgnoreArmor = 1ul << 1, DamagePercentOfMaxHealth = 1ul << 2
    }
}
