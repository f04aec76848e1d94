// Stand-in for RoR2 (absent here): SkinDefParams, the renderer set a SkinDef applies.
using UnityEngine;

namespace RoR2
{
    public partial class SkinDefParams : ScriptableObject
    {
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
    }
}
