// Stand-in for RoR2 (absent here): CameraModeBase, a way of placing a rig's camera, with data kept per rig.
using System.Collections.Generic;

namespace RoR2.CameraModes
{
    public abstract partial class CameraModeBase
    {
        private readonly Dictionary<CameraRigController, object> instanceData = new Dictionary<CameraRigController, object>();

        protected abstract object CreateInstanceData(CameraRigController cameraRigController);

        protected abstract void UpdateCamera(CameraRigController cameraRigController, object instanceData, ref CameraState cameraState);

        public void OnTargetChanged(CameraRigController cameraRigController) => instanceData.Remove(cameraRigController);

        public object DebugGetInstanceData(CameraRigController cameraRigController) =>
            instanceData.TryGetValue(cameraRigController, out object data) ? data : null;

        public void Update(CameraRigController cameraRigController, ref CameraState cameraState) =>
            UpdateCamera(cameraRigController, GetInstanceData(cameraRigController), ref cameraState);

        private object GetInstanceData(CameraRigController cameraRigController)
        {
            if (!instanceData.TryGetValue(cameraRigController, out object data))
                instanceData[cameraRigController] = data = CreateInstanceData(cameraRigController);
            return data;
        }
    }
}
