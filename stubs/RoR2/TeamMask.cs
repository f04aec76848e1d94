// Stand-in for RoR2 (absent here): a bit set of teams.
namespace RoR2
{
    public partial struct TeamMask
    {
        public byte a;
        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = 0xFF };
        public static readonly TeamMask allButNeutral = AllExcept(TeamIndex.Neutral);
        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (a & (1 << (int)teamIndex)) != 0;
        public bool Contains(TeamIndex teamIndex) => HasTeam(teamIndex);
        public void AddTeam(TeamIndex teamIndex) { if (teamIndex >= 0) a |= (byte)(1 << (int)teamIndex); }
        public void RemoveTeam(TeamIndex teamIndex) { if (teamIndex >= 0) a &= (byte)~(1 << (int)teamIndex); }
        public static TeamMask AllExcept(TeamIndex teamIndex) { var m = all; m.RemoveTeam(teamIndex); return m; }
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            var m = none;
            for (TeamIndex t = 0; t < TeamIndex.Count; t++)
                if (TeamManager.IsTeamEnemy(teamIndex, t)) m.AddTeam(t);
            return m;
        }
        public static TeamMask GetUnprotectedTeams(TeamIndex teamIndex) => GetEnemyTeams(teamIndex);
    }
}
