// Stand-in for RoR2 (absent here): CameraModePlayerBasic, the third-person camera behind the player's body, turned by pitch and yaw.
using UnityEngine;

namespace RoR2.CameraModes
{
    public partial class CameraModePlayerBasic : CameraModeBase
    {
        public static readonly CameraModePlayerBasic playerBasic = new CameraModePlayerBasic();

        public partial class InstanceData
        {
            public PitchYawPair pitchYaw;
            public Vector3 pivot;

            public void SetPitchYawFromLookVector(Vector3 lookVector)
            {
                pitchYaw = PitchYawPair.FromLookVector(lookVector);
            }
        }

        protected override object CreateInstanceData(CameraRigController cameraRigController)
        {
            InstanceData data = new InstanceData();
            GameObject target = cameraRigController.target;
            if (target) data.SetPitchYawFromLookVector(target.transform.forward);
            return data;
        }

        // Pivot at the target (its camera pivot, or its position raised by the pivot offset), camera at the ideal local position turned by pitch and yaw.
        protected override void UpdateCamera(CameraRigController cameraRigController, object instanceData, ref CameraState cameraState)
        {
            InstanceData data = (InstanceData)instanceData;
            GameObject target = cameraRigController.target;
            if (!target) return;
            CharacterCameraParamsData camera = CharacterCameraParamsData.basic;
            CameraTargetParams targetParams = target.GetComponent<CameraTargetParams>();
            if (targetParams) targetParams.CalcParams(ref camera);
            data.pitchYaw.pitch = Mathf.Clamp(data.pitchYaw.pitch, camera.minPitch.value, camera.maxPitch.value);
            Vector3 pivot = targetParams && targetParams.cameraPivotTransform
                ? targetParams.cameraPivotTransform.position
                : target.transform.position;
            pivot += Vector3.up * camera.pivotVerticalOffset.value;
            Quaternion rotation = data.pitchYaw.ToRotation();
            data.pivot = pivot;
            cameraState.position = pivot + rotation * camera.idealLocalCameraPos.value;
            cameraState.rotation = rotation;
            cameraState.fov = camera.fov.value;
        }
    }
}
