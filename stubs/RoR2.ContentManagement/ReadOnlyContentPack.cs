// Stand-in for RoR2 (absent here): ReadOnlyContentPack, a read-only view of a loaded ContentPack.
using System;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public partial struct ReadOnlyContentPack
    {
        private readonly ContentPack src;
        public ReadOnlyContentPack(ContentPack src) { this.src = src; }
        public string identifier => src.identifier;
        public IEnumerable<GameObject> bodyPrefabs => src.bodyPrefabs;
        public IEnumerable<GameObject> masterPrefabs => src.masterPrefabs;
        public IEnumerable<GameObject> projectilePrefabs => src.projectilePrefabs;
        public IEnumerable<SurvivorDef> survivorDefs => src.survivorDefs;
        public IEnumerable<SkillDef> skillDefs => src.skillDefs;
        public IEnumerable<SkillFamily> skillFamilies => src.skillFamilies;
        public IEnumerable<Type> entityStateTypes => src.entityStateTypes;
        public IEnumerable<ItemDef> itemDefs => src.itemDefs;
        public IEnumerable<BuffDef> buffDefs => src.buffDefs;
        public IEnumerable<EffectDef> effectDefs => src.effectDefs;
        public IEnumerable<NetworkSoundEventDef> networkSoundEventDefs => src.networkSoundEventDefs;
        public static implicit operator ReadOnlyContentPack(ContentPack pack) => new ReadOnlyContentPack(pack);
    }
}
