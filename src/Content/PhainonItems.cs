/*
 * Loads the mystery icon once and gives it to five hidden items, each with its own name and token.
 * The static fields stay null until Create runs.
 */
using System.Collections.Generic;
using UnityEngine;
using PhainonMod.Modules;
using R2API;
using RoR2;

namespace PhainonMod.Content
{
	internal static partial class PhainonItems
	{
		// The hidden items all use the mystery icon.
		internal const string MysteryIconKey = "RoR2/Base/Common/MiscIcons/texMysteryIcon.png";

		/// <summary>
		/// PhainonContent.IsKhaslanaActive checks KhaslanaActive through the master's permanent
		/// item count.
		/// </summary>
		internal static ItemDef Coreflame, Scourge, Eidolon, KhaslanaActive, ScepterCharge;

		internal static void Create()
		{
			Sprite mystery = Asset.Load<Sprite>(MysteryIconKey);

			Coreflame = CreateHiddenItem("PhainonCoreflame", "PHAINON_ITEM_COREFLAME", mystery);
			Scourge = CreateHiddenItem("PhainonScourge", "PHAINON_ITEM_SCOURGE", mystery);
			Eidolon = CreateHiddenItem("PhainonEidolon", "PHAINON_ITEM_EIDOLON", mystery);
			KhaslanaActive = CreateHiddenItem("PhainonKhaslanaActive", "PHAINON_ITEM_KHASLANA_ACTIVE", mystery);
			ScepterCharge = CreateHiddenItem("PhainonScepterCharge", "PHAINON_ITEM_SCEPTER_CHARGE", mystery);
		}

		internal static readonly List<ItemDef> All = new List<ItemDef>();
	}
}
