// Stand-in for RoR2 (absent here): ScoreboardStrip, one player's row on the scoreboard (their master, body and items).
using UnityEngine;

namespace RoR2.UI
{
    public partial class ScoreboardStrip : MonoBehaviour
    {
        public CharacterMaster master { get; private set; }
        public ItemInventoryDisplay itemInventoryDisplay;

        public void SetMaster(CharacterMaster newMaster)
        {
            master = newMaster;
            if (itemInventoryDisplay) itemInventoryDisplay.SetSubscribedInventory(newMaster ? newMaster.inventory : null);
        }
    }
}
