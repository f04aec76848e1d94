// Stand-in for R2API (absent here): modded damage types reserved by mods and carried by DamageInfo.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;

namespace R2API
{
    public static partial class DamageAPI
    {
        public enum ModdedDamageType { }

        private static int reserved;
        private static readonly ConditionalWeakTable<DamageInfo, HashSet<ModdedDamageType>> onDamageInfo = new ConditionalWeakTable<DamageInfo, HashSet<ModdedDamageType>>();

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType)
            => onDamageInfo.GetOrCreateValue(damageInfo).Add(moddedDamageType);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType)
            => onDamageInfo.TryGetValue(damageInfo, out var types) && types.Contains(moddedDamageType);
    }
}
