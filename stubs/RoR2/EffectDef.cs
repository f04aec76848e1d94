// Stand-in for RoR2 (absent here): EffectDef, an effect prefab registered in EffectCatalog.
using UnityEngine;

namespace RoR2
{
    public partial class EffectDef
    {
        public EffectIndex index = EffectIndex.Invalid;
        public GameObject prefab;
        public string prefabName;
        public EffectComponent prefabEffectComponent;
        public VFXAttributes prefabVfxAttributes;
        public string spawnSoundEventName;
        public EffectDef() { }
        public EffectDef(GameObject effectPrefab)
        {
            prefab = effectPrefab;
            prefabName = effectPrefab ? effectPrefab.name : null;
            prefabEffectComponent = effectPrefab ? effectPrefab.GetComponent<EffectComponent>() : null;
            prefabVfxAttributes = effectPrefab ? effectPrefab.GetComponent<VFXAttributes>() : null;
            spawnSoundEventName = prefabEffectComponent ? prefabEffectComponent.soundName : null;
        }
    }
}
