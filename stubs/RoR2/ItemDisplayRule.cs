// Stand-in for RoR2 (absent here): one rule placing an item display on a model child.
using UnityEngine;

namespace RoR2
{
    public partial struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
        public LimbFlags limbMask;
    }

    [System.Flags]
    public enum LimbFlags { None = 0, Head = 1, RightArm = 2, LeftArm = 4, RightCalf = 8, LeftCalf = 16, MuzzleLaser = 32 }
}
