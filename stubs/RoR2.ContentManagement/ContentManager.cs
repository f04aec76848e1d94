// Stand-in for RoR2 (absent here): ContentManager, which collects content pack providers, runs their load steps and fills the catalogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public static partial class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;
        public static event Action onContentPacksAssigned;

        private static readonly List<ReadOnlyContentPack> loadedContentPacks = new List<ReadOnlyContentPack>();
        public static readonly List<ContentPack> contentPacks = new List<ContentPack>();

        public static void StandInLoadAll()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(provider => providers.Add(provider));
            var packs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers) RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                RunToEnd(provider.GenerateContentPackAsync(args));
                if (string.IsNullOrEmpty(args.output.identifier)) args.output.identifier = provider.identifier;
                packs.Add(args.output);
            }
            for (int i = 0; i < providers.Count; i++) RunToEnd(providers[i].FinalizeAsync(new FinalizeAsyncArgs { finalContentPack = packs[i] }));
            foreach (ContentPack pack in packs)
            {
                contentPacks.Add(pack);
                loadedContentPacks.Add(new ReadOnlyContentPack(pack));
            }
            // Each catalog is built once from every pack, so it becomes available only with all of them in.
            BodyCatalog.StandInAdd(packs.SelectMany(p => p.bodyPrefabs));
            MasterCatalog.StandInAdd(packs.SelectMany(p => p.masterPrefabs));
            ProjectileCatalog.StandInAdd(packs.SelectMany(p => p.projectilePrefabs));
            ItemCatalog.StandInAdd(packs.SelectMany(p => p.itemDefs));
            EquipmentCatalog.StandInAdd(packs.SelectMany(p => p.equipmentDefs));
            BuffCatalog.StandInAdd(packs.SelectMany(p => p.buffDefs));
            EffectCatalog.StandInAdd(packs.SelectMany(p => p.effectDefs));
            SkillCatalog.StandInAdd(packs.SelectMany(p => p.skillDefs), packs.SelectMany(p => p.skillFamilies));
            EntityStateCatalog.StandInAdd(packs.SelectMany(p => p.entityStateTypes));
            // The game's own survivors first: the Merc, whose body the stand-in builds.
            SurvivorCatalog.StandInAdd(packs.SelectMany(p => p.survivorDefs).Prepend(StandInPrefabs.Survivor("Merc")));
            NetworkSoundEventCatalog.StandInAdd(packs.SelectMany(p => p.networkSoundEventDefs));
            SceneCatalog.StandInAdd(packs.SelectMany(p => p.sceneDefs));
            // Item tiers, unlockables, game modes and networked object prefabs from the packs
            // reach no catalog in this stub, though the game registers them too.
            onContentPacksAssigned?.Invoke();
            RoR2Application.StandInFinishLoad();
        }

        /// <summary>
        /// Runs a load step to the end within one call, stepping into nested enumerators, whereas
        /// the game's ContentManager spreads these steps over frames and tracks their reported
        /// progress.
        /// </summary>
        private static void RunToEnd(IEnumerator routine)
        {
            if (routine == null) return;
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) stack.Push(nested);
            }
        }
    }
}
