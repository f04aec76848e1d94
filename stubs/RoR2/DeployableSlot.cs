// Stand-in for RoR2 (absent here): deployable kinds a master keeps.
namespace RoR2
{
    public enum DeployableSlot { EngiMine, EngiTurret, BeetleGuardAlly, EngiBubbleShield, LoaderPylon, MinorConstructOnKill, DroneWeaponsDrone, None }
}
