// Stand-in for RoR2 (absent here): ModelSkinController, a model's list of skins and the one applied.
using UnityEngine;

namespace RoR2
{
    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public RuntimeAnimatorController _animatorController;
        public Avatar _avatar;
    }
}
