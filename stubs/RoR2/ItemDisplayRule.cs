// Stand-in for RoR2 (absent here): one rule placing an item display on a model child.
using UnityEngine;

namespace RoR2
{
    public partial struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
    }
}
