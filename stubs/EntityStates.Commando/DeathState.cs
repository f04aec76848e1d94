// Stand-in for RoR2 (absent here): the Commando-style DeathState (a GenericCharacterDeath that leaves the corpse as it is).
namespace EntityStates.Commando
{
    public partial class DeathState : GenericCharacterDeath
    {
    }
}
