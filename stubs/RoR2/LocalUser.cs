// Stand-in for RoR2 (absent here): LocalUser, a player on this machine with its profile, network user, camera and cached master/body.
namespace RoR2
{
    public partial class LocalUser
    {
        public int id;
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public CameraRigController cameraRigController;
        public CharacterMaster cachedMaster => currentNetworkUser ? currentNetworkUser.master : null;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
        public UnityEngine.GameObject cachedBodyObject => cachedBody ? cachedBody.gameObject : null;
    }
}
