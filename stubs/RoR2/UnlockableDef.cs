// Stand-in for RoR2 (absent here): UnlockableDef, something a profile can unlock (a survivor, a skill, a skin).
using UnityEngine;

namespace RoR2
{
    public partial class UnlockableDef : ScriptableObject
    {
        public string nameToken;
        public bool hidden;
        public int index = -1;
        public string cachedName { get => name; set => name = value; }
    }
}
