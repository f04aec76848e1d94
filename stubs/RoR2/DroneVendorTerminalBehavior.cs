// Stand-in for RoR2 (absent here): DroneVendorTerminalBehavior, the drone shop terminal: once paid it dispatches its drone to the buyer.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class DroneVendorTerminalBehavior : NetworkBehaviour
    {
        public DroneIndex droneIndex = DroneIndex.None;
        public CharacterMaster lastDispatched;

        public void DispatchDrone(Interactor interactor)
            => On.RoR2.DroneVendorTerminalBehavior.Chain_DispatchDrone((s, i) => s.DispatchDroneBody(i))(this, interactor);

        private void DispatchDroneBody(Interactor interactor)
        {
            DroneDef def = DroneCatalog.GetDroneDef(droneIndex);
            if (!def || !def.masterPrefab || !interactor) return;
            lastDispatched = new MasterSummon
            {
                masterPrefab = def.masterPrefab,
                position = transform.position + Vector3.up,
                rotation = transform.rotation,
                summonerBodyObject = interactor.gameObject,
                ignoreTeamMemberLimit = true,
                useAmbientLevel = true
            }.Perform();
        }
    }
}
