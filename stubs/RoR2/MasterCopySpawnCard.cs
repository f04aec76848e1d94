// Stand-in for RoR2 (absent here): MasterCopySpawnCard, a CharacterSpawnCard that copies a master's body and items (e.g. shadow copies).
using System;
using UnityEngine;

namespace RoR2
{
    public partial class MasterCopySpawnCard : CharacterSpawnCard
    {
        public int[] srcItemStacks;
        public int[] srcRentalItemStacks;
        public float[] srcTempItemRawValues;
        public GameObject srcBodyPrefab;
        public Action<CharacterMaster> onPreSpawnSetup;

        public static MasterCopySpawnCard FromMaster(CharacterMaster srcCharacterMaster, bool copyItems, bool copyEquipment, Action<CharacterMaster> onPreSpawnSetup = null)
        {
            if (!srcCharacterMaster) return null;
            var card = CreateInstance<MasterCopySpawnCard>();
            card.CopyDataFromMaster(srcCharacterMaster, copyItems, copyEquipment);
            card.onPreSpawnSetup = onPreSpawnSetup;
            return card;
        }

        public void CopyDataFromMaster(CharacterMaster srcCharacterMaster, bool copyItems, bool copyEquipment)
            => On.RoR2.MasterCopySpawnCard.Chain_CopyDataFromMaster((s, m, i, e) => s.CopyDataFromMasterBody(m, i, e))(this, srcCharacterMaster, copyItems, copyEquipment);

        private void CopyDataFromMasterBody(CharacterMaster srcCharacterMaster, bool copyItems, bool copyEquipment)
        {
            prefab = MasterCatalog.GetMasterPrefab(MasterCatalog.FindMasterIndex(srcCharacterMaster.gameObject)) ?? srcCharacterMaster.gameObject;
            srcBodyPrefab = srcCharacterMaster.bodyPrefab;
            int count = ItemCatalog.itemCount;
            srcItemStacks = new int[count];
            srcRentalItemStacks = new int[count];
            srcTempItemRawValues = new float[count];
            Inventory inventory = srcCharacterMaster.inventory;
            if (copyItems && inventory)
            {
                for (int i = 0; i < count; i++)
                {
                    srcItemStacks[i] = inventory.GetItemCountPermanent((ItemIndex)i);
                    srcRentalItemStacks[i] = inventory.GetItemCountRented((ItemIndex)i);
                    srcTempItemRawValues[i] = inventory.GetItemCountTemp((ItemIndex)i);
                }
            }
        }

        protected override void PreSpawnSetup(CharacterMaster master)
        {
            if (srcBodyPrefab) master.bodyPrefab = srcBodyPrefab;
            Inventory inventory = master.inventory;
            if (inventory && srcItemStacks != null)
            {
                for (int i = 0; i < srcItemStacks.Length; i++)
                {
                    int stacks = srcItemStacks[i] + (srcRentalItemStacks != null && i < srcRentalItemStacks.Length ? srcRentalItemStacks[i] : 0)
                        + (srcTempItemRawValues != null && i < srcTempItemRawValues.Length ? Mathf.CeilToInt(srcTempItemRawValues[i]) : 0);
                    if (stacks > 0) inventory.GiveItemPermanent((ItemIndex)i, stacks);
                }
            }
            onPreSpawnSetup?.Invoke(master);
        }
    }
}
