// Stand-in for RoR2 (absent here): BaseServerAchievement, the server-side half of an achievement; it grants to the owning player's profile.
namespace RoR2.Achievements
{
    public partial class BaseServerAchievement
    {
        public NetworkUser networkUser;
        public AchievementDef achievementDef;

        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        public CharacterBody GetCurrentBody() => networkUser ? networkUser.GetCurrentBody() : null;
        public void Grant()
        {
            LocalUser user = networkUser ? networkUser.localUser : null;
            if (user != null) AchievementManager.Grant(user.userProfile, achievementDef);
        }
    }
}
