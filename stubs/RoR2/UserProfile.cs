// Stand-in for RoR2 (absent here): UserProfile, a player's saved profile: name and statistics sheet.
using System.Collections.Generic;
using RoR2.Stats;

namespace RoR2
{
    public partial class UserProfile
    {
        public string name = "Player";
        public string fileName;
        public StatSheet statSheet = new StatSheet();
        public readonly HashSet<string> achievementsList = new HashSet<string>();
        public bool HasAchievement(string achievementName) => achievementsList.Contains(achievementName);
        public void AddAchievement(string achievementName, bool isExternal) => achievementsList.Add(achievementName);
    }
}
