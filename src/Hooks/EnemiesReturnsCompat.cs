/*
 * At load, looks up another plugin through the BepInEx chainloader and reads three things from its
 * assembly by reflection: an armor buff, a modded damage type and an emote state type. The buff's
 * index is stored only after every required lookup succeeds, and that stored index is what makes
 * Active true. TagArmorBreak then adds the damage type to hits on bodies carrying the buff. When
 * the emote type exists, a SetNextState hook on the server swaps that emote for the machine's main
 * state while any connected player's living body is Phainon.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using EntityStates;
using PhainonMod.Content;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    // EnemiesReturns: Arraign carries an armor buff that leaves him immune to
    // anything without the EnemiesReturns boss-weapon damage type. All the
    // reflection lives here and degrades to "inactive": a rename in a future
    // EnemiesReturns version disables the compat instead of breaking ours.
    internal static class EnemiesReturnsCompat
    {
        /// <summary>
        /// Key into Chainloader.PluginInfos; Setup stops there when the key is absent.
        /// </summary>
        internal const string PluginGuid = "com.Viliger.EnemiesReturns";
        /// <summary>
        /// The '+' is reflection syntax for a type nested inside another type, so these name nested
        /// static classes.
        /// </summary>
        private const string BuffsType = "EnemiesReturns.Content+Buffs";
        private const string ArmorBuffField = "ImmuneToAllDamageExceptHammer";
        private const string DamageTypesType = "EnemiesReturns.Content+DamageTypes";
        private const string BossWeaponField = "EndGameBossWeapon";

        // SomebodyGettingFucked is Arraign's no-weapon emote; while a Phainon
        // player lives it is redirected to his main state.
        private const string EmoteStateType =
            "EnemiesReturns.ModdedEntityStates.Judgement.Arraign.Phase1.SomebodyGettingFucked";

        /// <summary>
        /// Stays BuffIndex.None until Setup finishes every throwing lookup, so a partial failure
        /// leaves Active false.
        /// </summary>
        private static BuffIndex armorBuff = BuffIndex.None;
        private static DamageAPI.ModdedDamageType bossWeapon;
        /// <summary>
        /// Null when the emote state is absent, and then no SetNextState hook is added.
        /// </summary>
        private static Type emoteType;

        internal static bool Active => armorBuff != BuffIndex.None;

        /// <summary>
        /// Setup runs at RoR2Application.onLoad, after the content catalogs are built, so the
        /// buff's buffIndex is readable.
        /// </summary>
        internal static void Init()
        {
            RoR2Application.onLoad += Setup;
        }

        private static void Setup()
        {
            // A listed plugin whose Instance is null is treated the same as not installed.
            if (!Chainloader.PluginInfos.TryGetValue(PluginGuid, out PluginInfo info) || !info.Instance)
            {
                Log.Info("EnemiesReturnsCompat: EnemiesReturns not installed.");
                return;
            }

            BuffIndex resolvedArmor;
            try
            {
                Assembly assembly = info.Instance.GetType().Assembly;
                resolvedArmor = ArmorBuff(assembly);
                // None here means the field exists but holds no usable BuffDef, which is logged as
                // Info rather than as a changed plugin.
                if (resolvedArmor == BuffIndex.None)
                {
                    Log.Info(
                        "EnemiesReturnsCompat: EnemiesReturns has no armor buff (Judgement disabled); off.");
                    return;
                }

                // GetType with throwOnError true throws on a missing type, and a missing field is
                // raised as MissingFieldException, so both land in the catch below.
                FieldInfo weaponField = assembly.GetType(DamageTypesType, true)
                                                .GetField(BossWeaponField,
                                                          BindingFlags.Public | BindingFlags.Static);
                if (weaponField is null)
                {
                    throw new MissingFieldException(DamageTypesType, BossWeaponField);
                }

                bossWeapon = (DamageAPI.ModdedDamageType)weaponField.GetValue(null);
                // No throwOnError: a missing emote type only disables the redirect, not the armor
                // break.
                emoteType = assembly.GetType(EmoteStateType);
            }
            catch (Exception ex)
            {
                Log.Warning(
                    $"EnemiesReturnsCompat: EnemiesReturns {info.Metadata.Version} changed "
                    + $"({ex.GetType().Name}: {ex.Message}); off.");
                return;
            }

            // Assigned last, after the damage type is read, so Active never becomes true with an
            // unset bossWeapon.
            armorBuff = resolvedArmor;
            if (emoteType != null)
            {
                On.RoR2.EntityStateMachine.SetNextState += OnSetNextState;
            }
            else
            {
                Log.Warning(
                    $"EnemiesReturnsCompat: no {EmoteStateType}; Arraign keeps his no-weapon emote with a Phainon.");
            }

            Log.Info(
                $"EnemiesReturnsCompat: EnemiesReturns {info.Metadata.Version}: the giant Stardeath meteor breaks Arraign's "
                + $"armor (boss weapon type {(int)bossWeapon}), no no-weapon emote with a living Phainon.");
        }

        /// <summary>
        /// Throws when the type or field is missing. Returns None when the field is null or holds a
        /// destroyed Unity object, because `&amp;&amp; buff` uses Unity's bool conversion.
        /// </summary>
        private static BuffIndex ArmorBuff(Assembly assembly)
        {
            FieldInfo field = assembly.GetType(BuffsType, true)
                                      .GetField(ArmorBuffField, BindingFlags.Public | BindingFlags.Static);
            if (field is null)
            {
                throw new MissingFieldException(BuffsType, ArmorBuffField);
            }

            return field.GetValue(null) is BuffDef buff && buff ? buff.buffIndex : BuffIndex.None;
        }

        /// <summary>
        /// damageInfo is left unchanged unless compat is Active and the target exists and carries
        /// the armor buff.
        /// </summary>
        internal static void TagArmorBreak(CharacterBody target, DamageInfo damageInfo)
        {
            if (!Active || !target || !target.HasBuff(armorBuff))
            {
                return;
            }

            DamageAPI.AddModdedDamageType(damageInfo, bossWeapon);
            Log.Info($"Stardeath giant: {target.name} is armored; the hit carries EnemiesReturns' "
                     + $"boss weapon type and breaks it.");
        }

        /// <summary>
        /// Disconnected players, players without a master or body, dead bodies and non-Phainon
        /// bodies are skipped; the first match returns true.
        /// </summary>
        private static bool LivingPhainonPlayer()
        {
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                CharacterBody body = player && player.isConnected && player.master
                                         ? player.master.GetBody()
                                         : null;
                if (body && body.healthComponent && body.healthComponent.alive
                    && PhainonContent.IsPhainonBody(body))
                {
                    return true;
                }
            }

            return false;
        }

        // Server-side: with a living Phainon player the armor can be broken,
        // so the emote is replaced by the machine's main state.
        private static void OnSetNextState(On.RoR2.EntityStateMachine.orig_SetNextState orig, EntityStateMachine self,
                                           EntityState newNextState)
        {
            // Matches the exact emote type only, not subclasses. When redirected, orig is never
            // called and the machine goes to its main state instead.
            if (newNextState is not null && newNextState.GetType() == emoteType && NetworkServer.active
                && LivingPhainonPlayer())
            {
                Log.Info($"EnemiesReturnsCompat: {self.gameObject.name} would emote (no boss weapon in "
                         + $"the party); a living Phainon can break his armor, so he fights.");
                self.SetNextStateToMain();
                return;
            }

            orig(self, newNextState);
        }
    }
}
