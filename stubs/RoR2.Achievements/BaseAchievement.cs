// Stand-in for RoR2 (absent here): BaseAchievement, a per-profile achievement tracker that grants its achievement when its condition is met.
namespace RoR2.Achievements
{
    public partial class BaseAchievement
    {
        public LocalUser localUser;
        public UserProfile userProfile;
        public AchievementDef achievementDef;
        public bool isInstalled { get; private set; }

        public virtual void OnInstall() { }
        public virtual void OnUninstall() { isInstalled = false; }
        public void Grant() => AchievementManager.Grant(userProfile, achievementDef);
    }
}
