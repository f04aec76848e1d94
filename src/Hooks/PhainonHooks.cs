/*
 * Installs every feature's game hooks at load by passing each feature's Init method, with a label,
 * to Try, one call per feature in a fixed order. Try runs each call inside a catch, so a throwing
 * subscription is logged under its label and the rest of the list still runs.
 */
namespace PhainonMod.Hooks
{
    internal static class PhainonHooks
    {
        /// <summary>
        /// Each feature's hooks are installed independently: a hook that throws
        /// while subscribing fails alone and is logged, and the features after it
        /// still install.
        /// </summary>
        internal static void Init()
        {
            Try("StatHooks.Init", StatHooks.Init);
            Try("ProcHooks.Init", ProcHooks.Init);
            Try("ItemGate.Init", Core.ItemGate.Init);
            Try("ItemGateViewHooks.Init", ItemGateViewHooks.Init);
            Try("ItemGateParityHooks.Init", ItemGateParityHooks.Init);
            Try("AchievementParityHooks.Init", AchievementParityHooks.Init);
            Try("BehemothHooks.Init", BehemothHooks.Init);
            Try("RunEndKill.Init", RunEndKill.Init);
            // LifecycleHooks.Init also runs UmbraHooks, ItemPickupHooks and HurtCoreflameHooks
            // inside itself, so those three share this one guard. If one of them throws, the ones
            // after it are skipped and the error is logged under this label.
            Try("LifecycleHooks.Init", LifecycleHooks.Init);
            Try("DeathBackstop.Init", DeathBackstop.Init);
            Try("Components.KhaslanaFlight.InitHooks", Components.KhaslanaFlight.InitHooks);
            Try("Core.FacingOverride.InitHooks", Core.FacingOverride.InitHooks);
            Try("ImmunityHooks.Init", ImmunityHooks.Init);
            Try("ForcedStateGuard.Init", ForcedStateGuard.Init);
            Try("AiTargetHooks.Init", AiTargetHooks.Init);
            Try("BraceTauntHooks.Init", BraceTauntHooks.Init);
            Try("BraceProjectileHooks.Init", BraceProjectileHooks.Init);
            Try("EnemiesReturnsCompat.Init", EnemiesReturnsCompat.Init);
            Try("HunkCompat.Init", HunkCompat.Init);
            Try("RiskOfRuinaCompat.Init", RiskOfRuinaCompat.Init);
            Try("StatArgSlowHooks.Init", StatArgSlowHooks.Init);
            Try("ForgottenRelicsCompat.Init", ForgottenRelicsCompat.Init);
            Try("SummonHooks.Init", SummonHooks.Init);
            // The purchase hook has its own entry, so it installs even if SummonHooks.Init throws,
            // and the other way round. MinionStash's devotion hook below is split the same way.
            Try("SummonHooks.InitPurchaseHook", SummonHooks.InitPurchaseHook);
            Try("StashScrapperHooks.Init", StashScrapperHooks.Init);
            Try("Core.MinionStash.InitHooks", Core.MinionStash.InitHooks);
            Try("Core.MinionStash.InitDevotionHook", Core.MinionStash.InitDevotionHook);
            Try("BanishHooks.Init", BanishHooks.Init);
            // OutroHooks.Init subscribes the run-start snapshot before the outro hook, so a throw
            // in the second leaves the first still subscribed.
            Try("OutroHooks.Init", OutroHooks.Init);
            Try("DamageColorHooks.Init", DamageColorHooks.Init);
            Try("ArmorPenHooks.Init", ArmorPenHooks.Init);
            Try("HealthGateHooks.Init", HealthGateHooks.Init);
            Try("AdaptiveArmorHooks.Init", AdaptiveArmorHooks.Init);
            Try("AllyDebuffHooks.Init", AllyDebuffHooks.Init);
            Try("Components.CinematicCamera.InitHooks", Components.CinematicCamera.InitHooks);
            Try("RuinGuardHooks.Init", RuinGuardHooks.Init);
            Try("ReincarnationHooks.Init", ReincarnationHooks.Init);
            Try("SoulExtractionHooks.Init", SoulExtractionHooks.Init);
            Try("FlightSpawnHooks.Init", FlightSpawnHooks.Init);
            Try("Components.LobbySkillPages.Init", Components.LobbySkillPages.Init);
        }

        private static void Try(string name, System.Action init)
        {
            // Only the exception is caught: anything init subscribed before throwing stays
            // subscribed, because nothing is undone here. The label is the string passed in, not
            // taken from the delegate, so it has to be kept in step by hand.
            try { init(); }
            catch (System.Exception ex) { Log.Error($"{name} failed; that feature is off this session: {ex}"); }
        }
    }
}
