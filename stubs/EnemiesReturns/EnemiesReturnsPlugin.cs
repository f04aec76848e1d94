// Stand-in for EnemiesReturns (absent here): the mod's plug-in, which adds Arraign's armor buff and the boss weapon damage type, and lets an armored body take only hits that carry that type.
using System.Collections;
using BepInEx;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace EnemiesReturns
{
    [BepInPlugin("com.Viliger.EnemiesReturns", "EnemiesReturns", "1.0.0")]
    public partial class EnemiesReturnsPlugin : BaseUnityPlugin, IContentPackProvider
    {
        public string identifier => "com.Viliger.EnemiesReturns";

        private void Awake()
        {
            Content.Buffs.ImmuneToAllDamageExceptHammer = ScriptableObject.CreateInstance<BuffDef>();
            Content.Buffs.ImmuneToAllDamageExceptHammer.name = "ImmuneToAllDamageExceptHammer";
            Content.DamageTypes.EndGameBossWeapon = DamageAPI.ReserveDamageType();
            ContentManager.collectContentPackProviders += add => add(this);
            On.RoR2.HealthComponent.TakeDamageProcess += (orig, self, damageInfo) =>
            {
                if (self.body && self.body.HasBuff(Content.Buffs.ImmuneToAllDamageExceptHammer) && !damageInfo.HasModdedDamageType(Content.DamageTypes.EndGameBossWeapon))
                {
                    damageInfo.rejected = true;
                    Logger.LogInfo($"{self.body.name} is armored: a hit of {damageInfo.damage:0.#} without the boss weapon is rejected.");
                }
                orig(self, damageInfo);
            };
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            args.output.buffDefs.Add(Content.Buffs.ImmuneToAllDamageExceptHammer);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
    }
}
