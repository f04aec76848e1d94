// Stand-in for RoR2 (absent here): TeamManager, each team's experience and level and which teams are enemies.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class TeamManager : NetworkBehaviour
    {
        private static TeamManager current;
        /// <summary>
        /// In this stub, reading the instance creates a TeamManager object if none exists; in RoR2
        /// the instance is set only by an enabled TeamManager and reads null before that.
        /// </summary>
        public static TeamManager instance => current ? current : (current = new GameObject("TeamManager").AddComponent<TeamManager>());
        public static readonly uint naturalLevelCap = 99;
        private readonly ulong[] teamExperience = new ulong[(int)TeamIndex.Count];
        private readonly uint[] teamLevels = { 1, 1, 1, 1, 1 };

        private void Awake() { if (!current) current = this; }
        private void OnDestroy() { if (current == this) current = null; }

        public static ulong GetExperienceForLevel(uint level)
        {
            if (level <= 1) return 0;
            return (ulong)(20.0 * (System.Math.Pow(1.55, level - 1) - 1.0) / 0.55);
        }

        public static uint FindLevelForExperience(ulong experience)
        {
            uint level = 1;
            while (level < naturalLevelCap && GetExperienceForLevel(level + 1) <= experience) level++;
            return level;
        }

        public void GiveTeamExperience(TeamIndex teamIndex, ulong experience)
        {
            if (teamIndex < 0 || teamIndex >= TeamIndex.Count) return;
            // This stub keeps team experience only on the local instance; RoR2 also sends it to
            // clients.
            teamExperience[(int)teamIndex] += experience;
            uint newLevel = FindLevelForExperience(teamExperience[(int)teamIndex]);
            if (newLevel == teamLevels[(int)teamIndex]) return;
            teamLevels[(int)teamIndex] = newLevel;
            foreach (var member in TeamComponent.GetTeamMembers(teamIndex))
                if (member && member.body) member.body.MarkAllStatsDirty();
        }

        public uint GetTeamLevel(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count ? teamLevels[(int)teamIndex] : 0u;
        public ulong GetTeamExperience(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count ? teamExperience[(int)teamIndex] : 0ul;

        public static bool IsTeamEnemy(TeamIndex teamA, TeamIndex teamB)
        {
            return teamA != teamB || teamA == TeamIndex.None;
        }
    }
}
