// Stand-in for RoR2 (absent here): a misc pickup that gives a drone.
namespace RoR2
{
    public partial class DronePickupDef : MiscPickupDef
    {
        public DroneIndex droneIndex = DroneIndex.None;
    }
}
