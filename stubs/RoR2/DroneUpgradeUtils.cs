// Stand-in for RoR2 (absent here): DroneUpgradeUtils, how many drones' worth (scrap) an upgraded drone counts for.
namespace RoR2
{
    public static partial class DroneUpgradeUtils
    {
        public static int GetDroneCountFromUpgradeCount(int upgradeCount) => 1 + System.Math.Max(0, upgradeCount);
    }
}
