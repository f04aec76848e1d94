// Stand-in for Forgotten Relics (absent here): the mod's content pack, with the Essence of Tar item and its hidden corruption marker.
using System.Collections;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace FRCSharp
{
    public partial class VF2ContentPackProvider : IContentPackProvider
    {
        public static ItemDef essenceOfTarDef;
        public static ItemDef tarCorruptionHiddenDef;

        public string identifier => "PlasmaCore.ForgottenRelics";

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            essenceOfTarDef = ScriptableObject.CreateInstance<ItemDef>();
            essenceOfTarDef.name = "EssenceOfTar";
            essenceOfTarDef.tier = ItemTier.Lunar;
            tarCorruptionHiddenDef = ScriptableObject.CreateInstance<ItemDef>();
            tarCorruptionHiddenDef.name = "TarCorruptionHidden";
            tarCorruptionHiddenDef.tier = ItemTier.NoTier;
            tarCorruptionHiddenDef.hidden = true;
            args.output.itemDefs.Add(essenceOfTarDef);
            args.output.itemDefs.Add(tarCorruptionHiddenDef);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
    }
}
