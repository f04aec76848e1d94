using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace PhainonMod.Core
{
    //Marks a minion stored instead of killed while he is Khaslana (MinionStash)
    public class StashedMinion : MonoBehaviour
    {
        internal CharacterMaster owner;
        internal readonly List<DeployableSlot> bodySlots = new List<DeployableSlot>(); //owner deployable slots its body held
        /// <summary>
        /// The squads it left when stored, rejoined on respawn.
        /// </summary>
        internal readonly List<CombatSquad> squads = new List<CombatSquad>();
        /// <summary>
        /// Negative infinity, so the first refusal is always logged.
        /// </summary>
        internal float blockLoggedAt = float.NegativeInfinity;
    }
}
