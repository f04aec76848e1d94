// Stand-in for RoR2 (absent here): RunCameraManager, sits on the Run and keeps one camera rig (with its HUD) per local player, aimed at that player's body.
using UnityEngine;

namespace RoR2
{
    public partial class RunCameraManager : MonoBehaviour
    {
        private void Update()
        {
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                if (!user.cameraRigController)
                {
                    GameObject rigObject = new GameObject("CameraRig (" + (user.userProfile != null ? user.userProfile.name : "player") + ")");
                    user.cameraRigController = rigObject.AddComponent<CameraRigController>();
                    user.cameraRigController.localUserViewer = user;
                }
                CameraRigController rig = user.cameraRigController;
                rig.target = user.cachedBodyObject;
                if (rig.hud && rig.hud.targetMaster != user.cachedMaster) rig.hud.targetMaster = user.cachedMaster;
            }
        }

        private void OnDestroy()
        {
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                if (user.cameraRigController) Destroy(user.cameraRigController.gameObject);
                user.cameraRigController = null;
            }
        }
    }
}
