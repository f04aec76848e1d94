// Stand-in for RoR2 (absent here): the catalog of buffs (the game's stand-in buffs plus the content packs' ones).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class BuffCatalog
    {
        private static readonly List<BuffDef> defs = new List<BuffDef>();
        private static readonly Dictionary<string, BuffIndex> byName = new Dictionary<string, BuffIndex>();
        public static ResourceAvailability availability;

        static BuffCatalog() { StandInVanillaContent.Touch(); }

        public static int buffCount => defs.Count;
        public static BuffDef[] buffDefs => defs.ToArray();
        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < defs.Count ? defs[(int)buffIndex] : null;
        public static BuffIndex FindBuffIndex(string buffName) => buffName != null && byName.TryGetValue(buffName, out var i) ? i : BuffIndex.None;

        internal static BuffDef StandInVanilla(string name, bool canStack = false, bool isDebuff = false, bool isHidden = false)
        {
            var def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = "bd" + name;
            def.canStack = canStack;
            def.isDebuff = isDebuff;
            def.isHidden = isHidden;
            Register(def);
            return def;
        }

        internal static void StandInAdd(IEnumerable<BuffDef> buffDefs)
        {
            foreach (var def in buffDefs)
                if (def && !defs.Contains(def)) Register(def);
            availability.MakeAvailable();
        }

        private static void Register(BuffDef def)
        {
            def.buffIndex = (BuffIndex)defs.Count;
            defs.Add(def);
            if (def.name != null) byName[def.name] = def.buffIndex;
        }
    }
}
