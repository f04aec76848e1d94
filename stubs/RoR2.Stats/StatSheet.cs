// Stand-in for RoR2 (absent here): StatSheet, a table of named statistics (unsigned counts and doubles).
using System.Collections.Generic;

namespace RoR2.Stats
{
    public partial class StatSheet
    {
        private readonly Dictionary<string, ulong> ulongValues = new Dictionary<string, ulong>();
        private readonly Dictionary<string, double> doubleValues = new Dictionary<string, double>();

        public ulong GetStatValueULong(string statName) => ulongValues.TryGetValue(statName, out ulong value) ? value : 0UL;
        public ulong GetStatValueULong(PerBodyStatDef perBodyStatDef, string bodyName) => GetStatValueULong(perBodyStatDef.FindStatName(bodyName));
        public double GetStatValueDouble(string statName) => doubleValues.TryGetValue(statName, out double value) ? value : 0.0;
        public double GetStatValueDouble(PerBodyStatDef perBodyStatDef, string bodyName) => GetStatValueDouble(perBodyStatDef.FindStatName(bodyName));

        public void PushStatValue(string statName, ulong amount) => ulongValues[statName] = GetStatValueULong(statName) + amount;
        public void PushStatValue(PerBodyStatDef perBodyStatDef, string bodyName, ulong amount) => PushStatValue(perBodyStatDef.FindStatName(bodyName), amount);
        public void PushStatValue(string statName, double amount) => doubleValues[statName] = GetStatValueDouble(statName) + amount;
        public void SetStatValue(string statName, ulong value) => ulongValues[statName] = value;
    }
}
