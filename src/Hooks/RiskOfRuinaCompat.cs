using System;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;

namespace PhainonMod.Hooks
{
	/// <summary>
	/// Risk of Ruina compatibility without a hard dependency: when its LockState type is present,
	/// its chains overlay is not added to a body where ForcedStateGuard would refuse that LockState.
	/// </summary>
	internal static class RiskOfRuinaCompat
	{
		internal const string PluginGuid = "com.Almetro.UnofficialRiskOfRuina";
		private const string LockStateTypeName = "RiskOfRuinaMod.Modules.Misc.LockState";
		private const string ChainsMaterial = "matChains";
		/// <summary>
		/// This stays null unless Setup found the type, and SafeSetup sets it back to null on any
		/// failure.
		/// </summary>
		private static Type lockStateType;

		internal static void Init()
		{
			// The plugin is looked up once the game has loaded.
			RoR2Application.onLoad += SafeSetup;
		}

		private static void SafeSetup()
		{
			try
			{
				Setup();
			}
			catch (Exception e)
			{
				lockStateType = null;
				Log.Warning($"RiskOfRuinaCompat: Risk of Ruina changed ({e.GetType().Name}: {e.Message}); off.");
			}
		}

		/// <summary>
		/// With NoInlining, a type-load failure from Risk of Ruina types surfaces when Setup is
		/// called, inside SafeSetup's try.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Setup()
		{
			// A registered plugin with no live Instance is treated as not installed.
			if (!Chainloader.PluginInfos.TryGetValue(PluginGuid, out var info) || !info.Instance)
			{
				Log.Info("RiskOfRuinaCompat: Risk of Ruina not installed.");
				return;
			}

			lockStateType = info.Instance.GetType().Assembly.GetType(LockStateTypeName);
			if (lockStateType == null)
			{
				Log.Warning($"RiskOfRuinaCompat: Risk of Ruina {info.Metadata.Version} has no {LockStateTypeName}; the chains "
					+ "overlay stays on a refused Lock.");
				return;
			}

			// The hook is registered only after lockStateType was found.
			On.RoR2.TemporaryOverlayInstance.AddToCharacterModel += OnAddToCharacterModel;

			Log.Info($"RiskOfRuinaCompat: Risk of Ruina {info.Metadata.Version}: Lock's chains are skipped wherever "
				+ "ForcedStateGuard refuses its LockState.");
		}

		/// <summary>
		/// Skips the chains overlay on a character model whose body ForcedStateGuard would refuse
		/// the LockState.
		/// </summary>
		private static void OnAddToCharacterModel(On.RoR2.TemporaryOverlayInstance.orig_AddToCharacterModel orig,
			TemporaryOverlayInstance self, CharacterModel characterModel)
		{
			Material material = self != null ? self.originalMaterial : null;
			// The material name must equal matChains exactly; every other overlay passes through.
			if (material && material.name == ChainsMaterial && characterModel
				&& ForcedStateGuard.WouldRefuse(characterModel.body, lockStateType))
				return;
			orig(self, characterModel);
		}
	}
}
