// Stand-in for RoR2 (absent here): SummonMasterBehavior, a purchasable that summons a master (a drone, a turret) for its buyer.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class SummonMasterBehavior : NetworkBehaviour
    {
        public GameObject masterPrefab;
        public bool destroyAfterSummoning = true;

        public void OpenSummon(Interactor activator) => OpenSummonReturnMaster(activator);

        public CharacterMaster OpenSummonReturnMaster(Interactor activator)
            => On.RoR2.SummonMasterBehavior.Chain_OpenSummonReturnMaster((s, a) => s.OpenSummonReturnMasterBody(a))(this, activator);

        private CharacterMaster OpenSummonReturnMasterBody(Interactor activator)
        {
            // This stub has no server check, so it summons on any instance; RoR2's version of this
            // method is server-only and returns null when called on a client.
            if (!masterPrefab || !activator) return null;
            CharacterMaster summoned = new MasterSummon
            {
                masterPrefab = masterPrefab,
                position = transform.position + Vector3.up * 2f,
                rotation = transform.rotation,
                summonerBodyObject = activator.gameObject,
                ignoreTeamMemberLimit = true,
                useAmbientLevel = true
            }.Perform();
            if (summoned && destroyAfterSummoning) Destroy(gameObject);
            return summoned;
        }
    }
}
