// Stand-in for RoR2 (absent here): damage type flags.
using System;

namespace RoR2
{
    /// <summary>
    /// The bit positions here do not match the game's DamageType values.
    /// </summary>
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1u << 0, BypassArmor = 1u << 1, ResetCooldownsOnKill = 1u << 2, SlowOnHit = 1u << 3,
        IgniteOnHit = 1u << 4, Freeze2s = 1u << 5, Stun1s = 1u << 6, BypassOneShotProtection = 1u << 7, BypassBlock = 1u << 8,
        DoT = 1u << 9, VoidDeath = 1u << 10, FallDamage = 1u << 11, Silent = 1u << 12, AOE = 1u << 13, WeakOnHit = 1u << 14,
        BleedOnHit = 1u << 15, PoisonOnHit = 1u << 16, CrippleOnHit = 1u << 17, BonusToLowHealth = 1u << 18, LunarSecondaryRootOnHit = 1u << 19
    }
}
