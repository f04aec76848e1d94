// Stand-in for RoR2 (absent here): DevotedLemurianController, on a Devotion lemurian's master: its evolution level and its owner's devotion inventory.
using UnityEngine;

namespace RoR2
{
    public partial class DevotedLemurianController : MonoBehaviour
    {
        public int DevotedEvolutionLevel;
        public DevotionInventoryController _devotionInventoryController;
        public CharacterMaster LemurianMaster => GetComponent<CharacterMaster>();
        public CharacterBody LemurianBody => LemurianMaster ? LemurianMaster.GetBody() : null;
        public Inventory LemurianInventory => LemurianMaster ? LemurianMaster.inventory : null;
    }
}
