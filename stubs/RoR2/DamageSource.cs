// Stand-in for RoR2 (absent here): which skill slot (or other source) an attack came from.
using System;

namespace RoR2
{
    [Flags]
    public enum DamageSource : byte { None = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, Hazard = 32, DOT = 64, NoneSpecified = 0 }
}
