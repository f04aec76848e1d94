// Stand-in for RoR2 (absent here): PerBodyStatDef, a statistic kept once per body (wins, kills, time alive...).
using System.Collections.Generic;

namespace RoR2.Stats
{
    public partial class PerBodyStatDef
    {
        private static readonly List<PerBodyStatDef> all = new List<PerBodyStatDef>();
        public static readonly PerBodyStatDef totalTimeAlive = new PerBodyStatDef("totalTimeAlive");
        public static readonly PerBodyStatDef totalWins = new PerBodyStatDef("totalWins");
        public static readonly PerBodyStatDef longestRun = new PerBodyStatDef("longestRun");
        public static readonly PerBodyStatDef damageDealtTo = new PerBodyStatDef("damageDealtTo");
        public static readonly PerBodyStatDef killsAgainst = new PerBodyStatDef("killsAgainst");
        public static readonly PerBodyStatDef killsAs = new PerBodyStatDef("killsAs");
        public static readonly PerBodyStatDef deathsAs = new PerBodyStatDef("deathsAs");
        public static readonly PerBodyStatDef timesPicked = new PerBodyStatDef("timesPicked");

        public readonly string prefix;
        private PerBodyStatDef(string prefix) { this.prefix = prefix; all.Add(this); }
        public string FindStatName(string bodyName) => prefix + "." + bodyName;
    }
}
