// Stand-in for RoR2 (absent here): TeleportOutController, the teleport-in/out dissolve on a character model: a timed overlay whose alpha runs from start to end.
using UnityEngine;

namespace RoR2
{
    public partial class TeleportOutController : MonoBehaviour
    {
        public static TemporaryOverlayInstance AddTPOutEffect(CharacterModel characterModel, float beginAlpha, float endAlpha, float duration, float delay = 0f)
        {
            if (!characterModel) return null;
            TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(characterModel.gameObject);
            overlay.duration = duration + Mathf.Max(0f, -delay);
            overlay.stopwatch = Mathf.Min(0f, delay);
            overlay.animateShaderAlpha = true;
            overlay.alphaCurve = AnimationCurve.EaseInOut(0f, beginAlpha, 1f, endAlpha);
            overlay.destroyComponentOnEnd = true;
            overlay.originalMaterial = LegacyResourcesAPI.Load<Material>("Materials/matTPInOut");
            overlay.AddToCharacterModel(characterModel);
            return overlay;
        }
    }
}
