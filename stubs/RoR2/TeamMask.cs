// Stand-in for RoR2 (absent here): a bit set of teams.
namespace RoR2
{
    public partial struct TeamMask
    {
        public byte a;
        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = 0xFF };
        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (a & (1 << (int)teamIndex)) != 0;
        public bool Contains(TeamIndex teamIndex) => HasTeam(teamIndex);
        public void AddTeam(TeamIndex teamIndex) { if (teamIndex >= 0) a |= (byte)(1 << (int)teamIndex); }
        public void RemoveTeam(TeamIndex teamIndex) { if (teamIndex >= 0) a &= (byte)~(1 << (int)teamIndex); }
    }
}
