// Stand-in for RoR2 (absent here): GameEndingDef, a way a run can end (win or loss, its tokens).
using UnityEngine;

namespace RoR2
{
    public partial class GameEndingDef : ScriptableObject
    {
        public bool isWin;
        public string cachedName => name;
    }
}
