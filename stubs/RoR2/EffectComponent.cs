// Stand-in for RoR2 (absent here): EffectComponent, marks a prefab as an effect and holds the EffectData it was spawned with.
using UnityEngine;

namespace RoR2
{
    public partial class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public EffectData effectData;
        public bool applyScale;
        public string soundName;
    }
}
