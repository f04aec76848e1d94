// Stand-in for RoR2 (absent here): AchievementManager, the registered achievements and the unlocks they grant to a profile.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public static partial class AchievementManager
    {
        private static readonly List<AchievementDef> defs = new List<AchievementDef>();
        public static AchievementDef[] achievementDefs = Array.Empty<AchievementDef>();

        public static void StandInRegister(AchievementDef def)
        {
            def.index = defs.Count;
            defs.Add(def);
            achievementDefs = defs.ToArray();
        }

        public static void Grant(UserProfile profile, AchievementDef def)
        {
            if (profile == null || def == null || profile.HasAchievement(def.identifier)) return;
            profile.AddAchievement(def.identifier, false);
        }
    }
}
