// Stand-in for RoR2 (absent here): the definition of a misc pickup (coins, drones, ...).
using UnityEngine;

namespace RoR2
{
    public partial class MiscPickupDef : ScriptableObject
    {
        public string nameToken;
        public MiscPickupIndex miscPickupIndex { get; set; } = MiscPickupIndex.None;
    }
}
