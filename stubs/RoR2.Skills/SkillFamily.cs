// Stand-in for RoR2 (absent here): SkillFamily, the choices (variants) for one skill slot.
using System;
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public partial struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public int catalogIndex { get; set; } = -1;

        public SkillDef defaultSkillDef =>
            variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}
