// Stand-in for RoR2 (absent here): ICameraStateProvider, something that can take over a camera rig (a cutscene camera).
namespace RoR2
{
    public partial interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }
}
