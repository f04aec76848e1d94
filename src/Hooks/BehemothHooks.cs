using System;

using System.Linq;

using System.Reflection;

using PhainonMod.Content;

using PhainonMod.Core;

using RoR2;

using UnityEngine;

using Log = PhainonMod.Log;

using UnityEngine.Networking;




namespace PhainonMod.Hooks

{

	/// <summary>
	/// Brilliant Behemoth on Phainon's skill hits: a blast around each hit, with radius per stack
	/// and extra damage from ItemQualities' higher-tier Behemoth items when that mod is loaded.
	/// </summary>

	internal static class BehemothHooks

	{

		private const float DamageCoefficient = 0.6f; // the vanilla hook's


		/// <summary>
		/// Radius is 1.5 + 2.5 per stack. For example, 1 stack gives 4 m and 3 stacks give 9 m.
		/// </summary>
		private const float BaseRadius = 1.5f;

		private const float RadiusPerStack = 2.5f;

		private const string EffectPath = "Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick";

		internal const int MaxEffectsPerFrame = 8;

		/// <summary>
		/// Halves each tier share, so 0.10/0.30/0.70/0.90 become 5/15/35/45% of the hit per stack,
		/// as the resolve log states.
		/// </summary>
		private const float QualityDamageRate = 0.5f;


		// ItemQualities' Behemoth tiers and what each adds on top of the damage it does at normal quality, per stack.

		private static readonly float[] QualityShares = { 0.10f, 0.30f, 0.70f, 0.90f };

		/// <summary>
		/// Stays empty unless ResolveQuality reads the group. Entries follow QualityShares' order:
		/// uncommon, rare, epic, legendary.
		/// </summary>
		private static RoR2.ItemIndex[] qualityItems = Array.Empty<RoR2.ItemIndex>();



		private static GameObject effectPrefab;

		/// <summary>
		/// Latches after a failed load, so the load is tried and warned about only once.
		/// </summary>
		private static bool effectMissing;

		private static int effectsThisFrame;

		/// <summary>
		/// Together with effectsThisFrame this forms a per-frame counter, reset whenever
		/// Time.frameCount changes.
		/// </summary>
		private static int effectFrame = -1;

		private static bool loggedFirst;



		internal static void Init()

		{
			RoR2Application.onLoad += ResolveQuality;
			Log.Info("BehemothHooks: Brilliant Behemoth on his skill hits registered (melee via OnHitAll, the rest via AttackUtil).");
		}


		/// <summary>Every server-side hit of Phainon's non-proc damage, melee and projectile alike.</summary>

		internal static void OnHit(DamageInfo damageInfo)

		{
			// Skips rejected, zero-damage, non-skill and AOE-flagged hits, and hits already in a
			// Behemoth proc chain. The last check keeps a blast from setting off another blast.
			if (!NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0f || (damageInfo.damageType.damageSource & (DamageSource.Primary | DamageSource.Secondary | DamageSource.Utility | DamageSource.Special)) == DamageSource.None || (damageInfo.damageType.damageTypeExtended & DamageTypeExtended.AOE) != 0 || damageInfo.procChainMask.HasProc(ProcType.Behemoth) || !damageInfo.attacker) {
				return;
			}
			CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
			Inventory inventory = attackerBody ? attackerBody.inventory : null;
			if (!inventory || !PhainonContent.IsPhainonBody(attackerBody)) {
				return;
			}
			int count = inventory.GetItemCountEffective(RoR2Content.Items.Behemoth);
			if (count <= 0 || ProcItemTable.IsConverted(RoR2Content.Items.Behemoth.itemIndex)) {
				return;
			}
			// Radius in meters per stack; damage is the vanilla proc formula plus ItemQualities' higher-tier bonus on top.
			float radius = BaseRadius + RadiusPerStack * count;
			float qualityShare = QualityShare(inventory);
			// Quality part example: a 100 hit with one rare-tier stack adds 100 * 0.5 * 0.30 = 15
			// on top of the vanilla proc damage.
			float damage = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, DamageCoefficient) + damageInfo.damage * QualityDamageRate * qualityShare;
			ProcChainMask procChainMask = damageInfo.procChainMask;
			// Only the local copy carries the Behemoth proc, so the blast's hits fail the HasProc
			// check above.
			procChainMask.AddProc(ProcType.Behemoth);
			DamageTypeCombo damageType = DamageTypeCombo.Generic;
			damageType.damageSource = damageInfo.damageType.damageSource; // the blast keeps the hit's skill source
			// Proc coefficient 0 keeps the blast from rolling on-hit procs. No falloff means full
			// damage across the whole radius.
			BlastAttack blast = new BlastAttack {
				position = damageInfo.position,
				baseDamage = damage,
				baseForce = 0f,
				radius = radius,
				attacker = damageInfo.attacker,
				inflictor = null,
				teamIndex = TeamComponent.GetObjectTeam(damageInfo.attacker),
				crit = damageInfo.crit,
				procChainMask = procChainMask,
				procCoefficient = 0f,
				damageColorIndex = DamageColorIndex.Item,
				falloffModel = BlastAttack.FalloffModel.None,
				damageType = damageType
			};
			// The effect comes before the blast but is optional. The blast fires even when the
			// effect is capped or failed to load.
			SpawnEffect(damageInfo, radius);
			blast.Fire();
			if (!loggedFirst) {
				loggedFirst = true;
				Log.Info($"BehemothHooks: first blast this session ({count} stack(s), radius {radius:0.#} m, "
					+ $"{damage:0} damage from a {damageInfo.damage:0} hit"
					+ (qualityShare > 0f ? $", quality +{qualityShare * QualityDamageRate:P0} of the hit" : "") + ").");
			}
		}

		/// <summary>The explosion effect, per blast, capped per frame so a fast-hitting stack can't spawn a pile of them.</summary>

		private static void SpawnEffect(DamageInfo damageInfo, float radius)
		{
			if (effectFrame != Time.frameCount) {
				effectFrame = Time.frameCount;
				effectsThisFrame = 0;
			}
			if (effectsThisFrame >= MaxEffectsPerFrame) {
				return;
			}
			// Counted before the prefab loads, so a failed load attempt also uses one of this
			// frame's slots.
			effectsThisFrame++;
			if (!effectPrefab) {
				if (effectMissing) {
					return;
				}
				string reason = "";
				try {
					effectPrefab = LegacyResourcesAPI.Load<GameObject>(EffectPath);
				} catch (Exception exception) {
					effectPrefab = null;
					reason = $" ({exception.GetType().Name}: {exception.Message})";
				}
				if (!effectPrefab) {
					effectMissing = true;
					Log.Warning($"BehemothHooks: effect {EffectPath} did not load{reason}; the blasts go on without the visual (game update?).");
					return;
				}
			}
			// transmit sends the effect to clients. Scale is the blast radius, so the visual
			// matches the area hit.
			EffectManager.SpawnEffect(effectPrefab, new EffectData {
				origin = damageInfo.position,
				scale = radius,
				rotation = Util.QuaternionSafeLookRotation(damageInfo.force)
			}, transmit: true);
		}


		/// <summary>Share of the hit one stack's higher-tier Behemoth items add on top of the blast a normal hit makes.</summary>

		private static float QualityShare(Inventory inventory)

		{
			float qualityShare = 0f;
			// Bounded by both arrays, so an empty qualityItems (no ItemQualities loaded) gives 0.
			for (int tier = 0; tier < qualityItems.Length && tier < QualityShares.Length; tier++) {
				if (qualityItems[tier] != RoR2.ItemIndex.None) {
					qualityShare += QualityShares[tier] * inventory.GetItemCountEffective(qualityItems[tier]);
				}
			}
			return qualityShare;
		}


		/// <summary>Reads ItemQualities' Behemoth group through its public catalog lookups, once the game has loaded.</summary>

		private static void ResolveQuality()

		{
			// Found by assembly name at runtime, so the mod works without ItemQualities and needs
			// no compile-time reference to it.
			Assembly qualities = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(static (a) => a.GetName().Name == "ItemQualities");
			if (qualities == null) {
				return;
			}
			try {
				Type catalog = qualities.GetType("ItemQualities.QualityCatalog", throwOnError: true);
				object groupIndex = catalog.GetMethod("FindItemQualityGroupIndex", new[] { typeof(RoR2.ItemIndex) }).Invoke(null, new object[] { RoR2Content.Items.Behemoth.itemIndex });
				// The group-index argument type comes from the first call's result, so no
				// ItemQualities type is named here.
				object group = catalog.GetMethod("GetItemQualityGroup", new[] { groupIndex.GetType() }).Invoke(null, new object[] { groupIndex });
				// The Unity null check also rejects a destroyed group object.
				if (group is not UnityEngine.Object unityGroup || !unityGroup) {
					Log.Warning("BehemothHooks: ItemQualities has no Behemoth group; quality Behemoth adds nothing for him.");
					return;
				}
				Type groupType = group.GetType();
				RoR2.ItemIndex Read(string property) => (RoR2.ItemIndex)groupType.GetProperty(property).GetValue(group);
				qualityItems = new[] { Read("UncommonItemIndex"), Read("RareItemIndex"), Read("EpicItemIndex"), Read("LegendaryItemIndex") };
				Log.Info("BehemothHooks: quality Behemoth items " + string.Join(", ", qualityItems.Select(static (i) => ((int)i).ToString()))
					+ " (+5/15/35/45% of the hit per stack).");
			} catch (Exception exception) {
				// Any reflection failure leaves the tiers empty, so quality adds 0 and base
				// Behemoth still works.
				qualityItems = Array.Empty<RoR2.ItemIndex>();
				Log.Warning($"BehemothHooks: could not read ItemQualities' Behemoth group, quality Behemoth adds nothing for him: {exception.Message}");
			}
		}

	}

}
