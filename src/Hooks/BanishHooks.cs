using System.Collections.Generic;

using EntityStates;

using PhainonMod.Visuals;

using RoR2;

using UnityEngine;

using UnityEngine.Networking;

using Log = PhainonMod.Log;



namespace PhainonMod.Hooks

{
	/// <summary>
	/// Marked (banished) kills on the server play the banish effect in place of the void death effect:
	/// GenericCharacterDeath's void death effect is swapped for the duration of its OnEnter.
	/// </summary>

	internal static class BanishHooks

	{

		internal static void Init()
		{
			On.EntityStates.GenericCharacterDeath.OnEnter += OnDeathEnter;
			Log.Info("BanishHooks: GenericCharacterDeath.OnEnter registered (BotE's banished kills get the crimson void puff).");
		}

		/// <summary>One banished kill: the death state that becomes it enters this frame, on the server.</summary>

		internal static void Mark(HealthComponent health)

		{
			// Drops destroyed components whose death state never entered, so the set does not keep
			// growing.
			pending.RemoveWhere(static (h) => !h);
			pending.Add(health);
		}


		/// <summary>Cleanup for when the banish didn't get through (immune, delayed death); OnEnter consumes the mark itself.</summary>

		internal static void Unmark(HealthComponent health)

		{
			pending.Remove(health);
		}

		private static void OnDeathEnter(On.EntityStates.GenericCharacterDeath.orig_OnEnter orig, GenericCharacterDeath self)
		{
			HealthComponent health = self.healthComponent;
			GameObject effect = PhainonEffects.Spawnable(PhainonEffects.botEBanish);
			// The mark is removed before the effect is checked, so a missing effect still consumes
			// it. Client-side and unmarked deaths run unchanged.
			if (!NetworkServer.active || !health || !pending.Remove(health) || !effect) {
				orig(self);
				return;
			}
			// The static field is swapped for this one call. The finally block restores it even if
			// orig throws, so later deaths keep the void effect.
			GameObject voidEffect = GenericCharacterDeath.voidDeathEffect;
			GenericCharacterDeath.voidDeathEffect = effect;
			try {
				orig(self);
			} finally {
				GenericCharacterDeath.voidDeathEffect = voidEffect;
			}
		}

		private static readonly HashSet<HealthComponent> pending = new HashSet<HealthComponent>();

	}

}
