// Stand-in for RoR2 (absent here): SkinDef, a character skin: its root object, renderer set (SkinDefParams), icon and unlock; applying it sets the model's renderer infos.
using UnityEngine;

namespace RoR2
{
    public partial class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public SkinDef[] baseSkins = new SkinDef[0];
        public SkinDefParams skinDefParams;

        public void Apply(GameObject modelObject)
        {
            foreach (SkinDef baseSkin in baseSkins) if (baseSkin) baseSkin.Apply(modelObject);
            CharacterModel model = modelObject ? modelObject.GetComponent<CharacterModel>() : null;
            if (model && skinDefParams && skinDefParams.rendererInfos != null && skinDefParams.rendererInfos.Length > 0)
                model.baseRendererInfos = (CharacterModel.RendererInfo[])skinDefParams.rendererInfos.Clone();
        }
    }
}
