// Stand-in for RoR2 (absent here): CharacterCameraParams, a body's base camera values as an asset.
using UnityEngine;

namespace RoR2
{
    public partial class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data = CharacterCameraParamsData.basic;
    }
}
