using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using PhainonMod.Components;

namespace PhainonMod.Content
{
	// Holds the built content for the survivor so other code can find it.
	internal static class PhainonContent
	{
		internal static GameObject bodyPrefab;
		internal static GameObject displayPrefab;
		internal static SurvivorDef survivorDef;

		// The survivor's catalog index, resolved once from its body prefab after the catalog loads, so the per-event
		// checks compare an integer.
		internal static void ResolveBodyIndexWhenAvailable()
		{
			BodyCatalog.availability.CallWhenAvailable(delegate
			{
				bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab);
				Log.Info($"PhainonBody body index: {(int)bodyIndex}");
			});
		}

		// Whether a live body is the survivor; false until the index is resolved.
		internal static bool IsPhainonBody(CharacterBody body)
		{
			return body && bodyIndex != BodyIndex.None && body.bodyIndex == bodyIndex;
		}

		// Whether a master is the survivor: by its live body, else by its body prefab.
		internal static bool IsPhainonMaster(CharacterMaster master)
		{
			if (!master) return false;
			CharacterBody body = master.GetBody();
			// With no live body, the master's body prefab is compared instead.
			return body ? IsPhainonBody(body) : bodyPrefab && master.bodyPrefab == bodyPrefab;
		}

		internal static bool IsKhaslana(CharacterBody body)
		{
			if (!IsPhainonBody(body)) return false;
			// Needs the swap controller on the body; without one the body is not Khaslana.
			KhaslanaSwapController ctrl = KhaslanaSwapController.Find(body);
			return ctrl && ctrl.isKhaslana;
		}

		internal static bool IsKhaslanaActive(CharacterMaster master)
		{
			// Read from the master's permanent item count, so the answer holds while the master
			// has no body.
			return master && master.inventory && master.inventory.GetItemCountPermanent(PhainonItems.KhaslanaActive) > 0;
		}

		/// <summary>
		/// None until the catalog resolves it; IsPhainonBody returns false until then.
		/// </summary>
		internal static BodyIndex bodyIndex = BodyIndex.None;
	}
}
