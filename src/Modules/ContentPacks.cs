using System.Collections;
using PhainonMod.Content;
using RoR2;
using RoR2.ContentManagement;

namespace PhainonMod.Modules
{
    /// <summary>
    /// Hands everything the load made to the game as one content pack: bodies, masters, networked
    /// objects, survivors, skill defs and families, entity states, items, buffs, effects and
    /// network sounds. The lists are read when the game asks for the pack, after Awake has filled
    /// them.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        public string identifier => "com.Evlelor.PhainonMod";

        public void Initialize()
        {
            ContentManager.collectContentPackProviders += add => add(this);
        }

        // Nothing to load up front: every asset already exists when the game collects the pack.
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            var contentPack = new ContentPack();
            contentPack.identifier = identifier;
            contentPack.bodyPrefabs.Add(Prefabs.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Prefabs.masterPrefabs.ToArray());
            contentPack.networkedObjectPrefabs.Add(Prefabs.networkedObjectPrefabs.ToArray());
            contentPack.survivorDefs.Add(Prefabs.survivorDefinitions.ToArray());
            contentPack.skillDefs.Add(Skills.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Skills.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(States.entityStates.ToArray());
            contentPack.buffDefs.Add(PhainonBuffs.All.ToArray());
            contentPack.itemDefs.Add(PhainonItems.All.ToArray());
            contentPack.effectDefs.Add(Asset.effectDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(PhainonSounds.networkSoundEventDefs.ToArray());
            Log.Info($"Content pack: {Prefabs.bodyPrefabs.Count} bodies, {Prefabs.masterPrefabs.Count} masters, "
                + $"{Prefabs.networkedObjectPrefabs.Count} networked objects, {Prefabs.survivorDefinitions.Count} survivors, "
                + $"{Skills.skillDefs.Count} skill defs, {Skills.skillFamilies.Count} skill families, "
                + $"{States.entityStates.Count} entity states, {PhainonItems.All.Count} items, {PhainonBuffs.All.Count} buffs, "
                + $"{Asset.effectDefs.Count} effects, {PhainonSounds.networkSoundEventDefs.Count} network sounds.");
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
