// Stand-in for RoR2 (absent here): FriendlyFireManager, the run's friendly fire mode.
namespace RoR2
{
    public static partial class FriendlyFireManager
    {
        public enum FriendlyFireMode { Off, FriendlyFire, FreeForAll }
        public static FriendlyFireMode friendlyFireMode = FriendlyFireMode.Off;

        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            var victimTeam = victim && victim.body ? victim.body.teamIndex : TeamIndex.None;
            return friendlyFireMode != FriendlyFireMode.Off || attackerTeamIndex != victimTeam || attackerTeamIndex == TeamIndex.None;
        }

        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            var victimTeam = victim && victim.body ? victim.body.teamIndex : TeamIndex.None;
            return friendlyFireMode == FriendlyFireMode.FreeForAll || attackerTeamIndex != victimTeam || attackerTeamIndex == TeamIndex.None;
        }
    }
}
