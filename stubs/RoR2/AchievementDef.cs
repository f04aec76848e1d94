// Stand-in for RoR2 (absent here): AchievementDef, an achievement's identity, its tracker types and its unlock reward.
using System;

namespace RoR2
{
    public partial class AchievementDef
    {
        public string identifier;
        public string nameToken;
        public string descriptionToken;
        public Type type;
        public Type serverTrackerType;
        public int index = -1;
    }
}
