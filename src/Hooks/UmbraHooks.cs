/*
 * Lets the original copy run, then zeroes each Phainon item's entry in the copied permanent,
 * rented and temporary arrays on the spawn card. Clear returns the prior stack count, so the loop
 * can report what it removed. A summary line is logged only when something was dropped or the
 * source is a Phainon master.
 */
using RoR2;
using UnityEngine.Networking;
using R2API;
using PhainonMod.Content;

namespace PhainonMod.Hooks
{
    // Shadow copies made through MasterCopySpawnCard copy the source's inventory in full, which would carry Phainon's
    // items into the copy. Clear the Phainon item slots (stacks, rented stacks and temporary values) from the copied
    // data after it is taken, and log what was dropped.

    internal static class UmbraHooks
    {
        internal static void Init()
        {
            On.RoR2.MasterCopySpawnCard.CopyDataFromMaster += OnCopyDataFromMaster;
        }

        private static void OnCopyDataFromMaster(On.RoR2.MasterCopySpawnCard.orig_CopyDataFromMaster orig, MasterCopySpawnCard spawnCard, CharacterMaster srcCharacterMaster, bool copyItems, bool copyEquipment)
        {
            // The original fills the src arrays first; clearing before this call would be
            // overwritten by the copy.
            orig(spawnCard, srcCharacterMaster, copyItems, copyEquipment);

            if (!spawnCard)
            {
                return;
            }
            string summary = "";
            foreach (ItemDef itemDef in PhainonItems.All)
            {
                int index = itemDef ? (int)itemDef.itemIndex : -1;
                // A null def maps to -1 here, and any negative index is skipped.
                if (index < 0) continue;

                int perm = Clear(spawnCard.srcItemStacks, index), rental = Clear(spawnCard.srcRentalItemStacks, index);
                float temp = 0f;
                if (spawnCard.srcTempItemRawValues != null && index < spawnCard.srcTempItemRawValues.Length)
                {
                    temp = spawnCard.srcTempItemRawValues[index];
                    spawnCard.srcTempItemRawValues[index] = 0f;
                }
                // For example perm 2, rental 1, temp 0.5 appends "Name 2 (+1 rented) (+0.5 temp)",
                // joined to earlier entries with ", ".
                if (perm != 0 || rental != 0 || temp != 0f)
                    summary += $"{(summary.Length > 0 ? ", " : "")}{itemDef.name} {perm}" +
                        (rental != 0 ? $" (+{rental} rented)" : "") +
                        (temp != 0f ? $" (+{temp:0.##} temp)" : "");
            }
            if (summary.Length == 0 && !PhainonContent.IsPhainonMaster(srcCharacterMaster)) return;

            string sourceName = srcCharacterMaster ? srcCharacterMaster.name : "<null>";
            Log.Info($"Umbra: {spawnCard.GetType().Name} copy of {sourceName} (copyItems {copyItems}, prefab " +
                $"{(spawnCard.prefab ? spawnCard.prefab.name : "<none>")}): " +
                (summary.Length > 0 ? $"dropped {summary} (base kit only)." : "no Phainon items to drop."));
        }

        private static int Clear(int[] array, int index)
        {
            // A missing array or an index past its end counts as zero and leaves nothing changed.
            if (array == null || index >= array.Length) return 0;
            int count = array[index];
            array[index] = 0;
            return count;
        }
    }
}
