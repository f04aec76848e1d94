// Stand-in for RoR2 (absent here): SkillCatalog, the registered skill defs and families by index.
using System.Collections.Generic;

namespace RoR2.Skills
{
    public static partial class SkillCatalog
    {
        private static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        private static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static ResourceAvailability skillsDefined;

        internal static void StandInAdd(IEnumerable<SkillDef> defs, IEnumerable<SkillFamily> families)
        {
            if (defs != null)
                foreach (SkillDef def in defs)
                    if (def && !skillDefs.Contains(def)) { def.skillIndex = skillDefs.Count; skillDefs.Add(def); }
            if (families != null)
                foreach (SkillFamily family in families)
                    if (family && !skillFamilies.Contains(family)) { family.catalogIndex = skillFamilies.Count; skillFamilies.Add(family); }
            skillsDefined.MakeAvailable();
        }
    }
}
