// Stand-in for AncientScepter (absent here): the mod's plug-in, which hands its Scepter item to the game's catalogs as a content pack.
using System.Collections;
using BepInEx;
using RoR2.ContentManagement;

namespace AncientScepter
{
    [BepInPlugin("com.DestroyedClone.AncientScepter", "StandaloneAncientScepter", "1.0.0")]
    public partial class AncientScepterMain : BaseUnityPlugin, IContentPackProvider
    {
        public string identifier => "com.DestroyedClone.AncientScepter";

        private void Awake() => ContentManager.collectContentPackProviders += add => add(this);

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            args.output.itemDefs.Add(AncientScepterItem.instance.ItemDef);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
    }
}
