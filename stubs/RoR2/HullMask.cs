// Stand-in for RoR2 (absent here): HullMask, one bit per HullClassification.
using System;

namespace RoR2
{
    [Flags]
    public enum HullMask { None = 0, Human = 1, Golem = 2, BeetleQueen = 4 }
}
