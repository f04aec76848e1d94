// Stand-in for RoR2 (absent here): ModelSkinController, a model's list of skins and the one applied.
using UnityEngine;

namespace RoR2
{
    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        public RuntimeAnimatorController _animatorController;
        public Avatar _avatar;

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject);
        }
    }
}
