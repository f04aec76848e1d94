// Stand-in for RoR2 (absent here): MasterSummon, the server's way to spawn a master from a prefab at a position, with team and ownership.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public bool useAmbientLevel;
        public bool propogateMinionOwnership;
        public Inventory inventoryToCopy;
        public Func<ItemIndex, bool> inventoryItemCopyFilter;
        public Action<CharacterMaster> preSpawnSetupCallback;
        public int teamMemberLimit = 40;

        public CharacterMaster Perform() => On.RoR2.MasterSummon.Chain_Perform(s => s.PerformBody())(this);

        private CharacterMaster PerformBody()
        {
            if (!masterPrefab) return null;
            TeamIndex team = teamIndexOverride ?? (summonerBodyObject ? TeamComponent.GetObjectTeam(summonerBodyObject) : TeamIndex.Neutral);
            // Here the cap is the teamMemberLimit field checked against a count of masters, unlike
            // RoR2, which compares the team's member count with the soft character limit in the
            // team's definition.
            if (!ignoreTeamMemberLimit && CountTeam(team) >= teamMemberLimit) return null;

            GameObject masterObject = UnityEngine.Object.Instantiate(masterPrefab, position, rotation);
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
            if (!master) { UnityEngine.Object.Destroy(masterObject); return null; }
            master.teamIndex = team;

            CharacterBody summonerBody = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            CharacterMaster summonerMaster = summonerBody ? summonerBody.master : null;
            if (summonerMaster && master.minionOwnership)
            {
                CharacterMaster owner = summonerMaster;
                if (propogateMinionOwnership && summonerMaster.minionOwnership && summonerMaster.minionOwnership.ownerMaster)
                    owner = summonerMaster.minionOwnership.ownerMaster;
                master.minionOwnership.SetOwner(owner);
            }
            if (inventoryToCopy && master.inventory)
            {
                for (int i = 0; i < ItemCatalog.itemCount; i++)
                {
                    var item = (ItemIndex)i;
                    int count = inventoryToCopy.GetItemCountPermanent(item);
                    if (count > 0 && (inventoryItemCopyFilter == null || inventoryItemCopyFilter(item))) master.inventory.GiveItemPermanent(item, count);
                }
            }
            ItemIndex levelBonus = ItemCatalog.FindItemIndex("LevelBonus");
            if (useAmbientLevel && Run.instance && master.inventory && levelBonus != ItemIndex.None)
                master.inventory.GiveItemPermanent(levelBonus, Math.Max(0, (int)Run.instance.ambientLevel - 1));
            preSpawnSetupCallback?.Invoke(master);
            master.Respawn(position, rotation, false);
            return master;
        }

        private static int CountTeam(TeamIndex team)
        {
            int count = 0;
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList) if (master && master.teamIndex == team) count++;
            return count;
        }
    }
}
