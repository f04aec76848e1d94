// Stand-in for RoR2 (absent here): CharacterCameraParamsData, a set of blendable camera values (pitch limits, pivot offset, ideal camera position, fov).
using HG.BlendableTypes;
using UnityEngine;

namespace RoR2
{
    [System.Serializable]
    public partial struct CharacterCameraParamsData
    {
        public BlendableFloat minPitch;
        public BlendableFloat maxPitch;
        public BlendableFloat wallCushion;
        public BlendableFloat pivotVerticalOffset;
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat fov;
        public BlendableFloat overrideFirstPersonFadeDuration;

        public static readonly CharacterCameraParamsData basic = new CharacterCameraParamsData
        {
            minPitch = new BlendableFloat { value = -70f, alpha = 1f },
            maxPitch = new BlendableFloat { value = 70f, alpha = 1f },
            wallCushion = new BlendableFloat { value = 0.1f, alpha = 1f },
            pivotVerticalOffset = new BlendableFloat { value = 1.6f, alpha = 1f },
            idealLocalCameraPos = new BlendableVector3 { value = new Vector3(0f, 0f, -5f), alpha = 1f },
            fov = new BlendableFloat { value = 60f, alpha = 1f },
            overrideFirstPersonFadeDuration = new BlendableFloat { value = 0f, alpha = 0f }
        };

        // Moves each value of dest toward src by t times src's own alpha (a value with alpha 0 leaves dest alone).
        public static void Blend(in CharacterCameraParamsData src, ref CharacterCameraParamsData dest, float t)
        {
            BlendFloat(src.minPitch, ref dest.minPitch, t);
            BlendFloat(src.maxPitch, ref dest.maxPitch, t);
            BlendFloat(src.wallCushion, ref dest.wallCushion, t);
            BlendFloat(src.pivotVerticalOffset, ref dest.pivotVerticalOffset, t);
            float a = t * src.idealLocalCameraPos.alpha;
            if (a > 0f) dest.idealLocalCameraPos.value = Vector3.Lerp(dest.idealLocalCameraPos.value, src.idealLocalCameraPos.value, a);
            BlendFloat(src.fov, ref dest.fov, t);
            BlendFloat(src.overrideFirstPersonFadeDuration, ref dest.overrideFirstPersonFadeDuration, t);
        }

        private static void BlendFloat(BlendableFloat src, ref BlendableFloat dest, float t)
        {
            float a = t * src.alpha;
            if (a > 0f) dest.value = Mathf.Lerp(dest.value, src.value, a);
        }
    }
}
