/*
 * Builds the survivor's BuffDefs and collects each one in All in the order made. CreateBuff makes
 * the five counter buffs: it reads their hidden flag from PhainonHudGauge.HideCounterBuffs and
 * gets their icon through UiArt.IconOr, with a fallback to a vanilla sprite. The three hidden
 * markers are built inline with the generic shield icon. Create must run before any of the static
 * fields are read, since they stay null until then.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using PhainonMod.Modules;
using PhainonMod.Components;

namespace PhainonMod.Content
{
	// Every buff of the survivor, made and registered in one place.
	internal static class PhainonBuffs
	{
		// Vanilla icons stand in where the bundled art is missing.
		internal const string FallbackIconKey = "RoR2/Base/Common/texBuffGenericShield.tif";
		internal const string CoreflameIconKey = "RoR2/Base/Common/texBuffOnFireIcon.tif";
		internal const string ScourgeIconKey = "RoR2/Base/Merc/texBuffMercExposeIcon.tif";
		internal const string EidolonIconKey = "RoR2/Base/WardOnLevel/texBuffWarbannerIcon.tif";
		internal const string KhaslanaTimeIconKey = "RoR2/Base/Tonic/texBuffTonicIcon.tif";
		internal const string KhaslanaEternalIconKey = "RoR2/Base/RandomDamageZone/texBuffPowerIcon.tif";
		internal const string CoreflameIconPng = "texPhainonBuff_Coreflame";
		internal const string ScourgeIconPng  = "texPhainonBuff_Scourge";
		internal const string EidolonIconPng  = "texPhainonBuff_Eidolon";
		internal const string KhaslanaTimeIconPng = "texPhainonBuff_KhaslanaTime";
		internal const string KhaslanaEternalIconPng = "texPhainonBuff_KhaslanaEternal";

		/// <summary>
		/// These five come from CreateBuff. The mirrors and KhaslanaTime can stack.
		/// </summary>
		internal static BuffDef CoreflameMirror, ScourgeMirror, EidolonMirror;
		internal static BuffDef KhaslanaTime, KhaslanaEternal;

		/// <summary>
		/// This one stacks, while the other two markers hold one stack at most.
		/// </summary>
		internal static BuffDef CastArmor;

		internal static BuffDef KhaslanaTimeHeld;

		internal static BuffDef BraceTaunt;

		internal static void Create()
		{
			CoreflameMirror = CreateBuff("PhainonCoreflameMirror", CoreflameIconPng, CoreflameIconKey, new Color(1f, 0.78f, 0.25f), true);
			ScourgeMirror   = CreateBuff("PhainonScourgeMirror", ScourgeIconPng, ScourgeIconKey, new Color(0.85f, 0.15f, 0.15f), true);
			EidolonMirror   = CreateBuff("PhainonEidolonMirror", EidolonIconPng, EidolonIconKey, Color.white, true);
			KhaslanaTime = CreateBuff("PhainonKhaslanaTime", KhaslanaTimeIconPng, KhaslanaTimeIconKey, new Color(0.35f, 0.6f, 1f), true);
			// This is the only counter buff made with canStack false, so it never shows more than
			// one stack.
			KhaslanaEternal = CreateBuff("PhainonKhaslanaEternal", KhaslanaEternalIconPng, KhaslanaEternalIconKey, new Color(1f, 0.93f, 0.7f), false);

			// These are built inline because they are always hidden, so they need no bundled art
			// and no counter-hiding setting.
			CastArmor = ScriptableObject.CreateInstance<BuffDef>();
			CastArmor.name = "PhainonCastArmor";
			CastArmor.buffColor = new Color(1f, 0.78f, 0.25f);
			CastArmor.canStack = true;
			CastArmor.isDebuff = false;
			CastArmor.isCooldown = false;
			CastArmor.isHidden = true;
			CastArmor.iconSprite = Asset.Load<Sprite>(FallbackIconKey);
			All.Add(CastArmor);

			KhaslanaTimeHeld = ScriptableObject.CreateInstance<BuffDef>();
			KhaslanaTimeHeld.name = "PhainonKhaslanaTimeHeld";
			KhaslanaTimeHeld.buffColor = new Color(0.35f, 0.6f, 1f);
			KhaslanaTimeHeld.canStack = false;
			KhaslanaTimeHeld.isDebuff = false;
			KhaslanaTimeHeld.isCooldown = false;
			KhaslanaTimeHeld.isHidden = true;
			KhaslanaTimeHeld.iconSprite = Asset.Load<Sprite>(FallbackIconKey);
			All.Add(KhaslanaTimeHeld);

			BraceTaunt = ScriptableObject.CreateInstance<BuffDef>();
			BraceTaunt.name = "PhainonBraceTaunt";
			BraceTaunt.buffColor = new Color(0.85f, 0.15f, 0.15f);
			BraceTaunt.canStack = false;
			BraceTaunt.isDebuff = false;
			BraceTaunt.isCooldown = false;
			BraceTaunt.isHidden = true;
			BraceTaunt.iconSprite = Asset.Load<Sprite>(FallbackIconKey);
			All.Add(BraceTaunt);
		}

		static BuffDef CreateBuff(string name, string iconPng, string iconKey, Color color, bool canStack)
		{
			BuffDef b = ScriptableObject.CreateInstance<BuffDef>();
			b.name = name;
			b.buffColor = color;
			b.canStack = canStack;
			b.isDebuff = false;
			b.isCooldown = false;
			// The setting's value is copied into the def when the def is made, so later changes to
			// it do not touch defs that already exist.
			b.isHidden = PhainonHudGauge.HideCounterBuffs;
			b.iconSprite = UiArt.IconOr(iconPng, delegate
			{
				// This delegate captures iconKey and name, and it only does work if IconOr calls
				// it.
				Sprite icon = Asset.Load<Sprite>(iconKey);
				if (!icon)
				{
					Log.Warning($"{name}: icon '{iconKey}' missing, using the generic shield icon.");
					icon = Asset.Load<Sprite>(FallbackIconKey);
				}
				return icon;
			}, $"buff {name}");
			// After Create, All holds eight defs: five from here and three built inline.
			All.Add(b);
			return b;
		}

		internal static readonly List<BuffDef> All = new List<BuffDef>();
	}
}
