namespace PhainonMod.Hooks
{
	/// <summary>
	/// Run-end kills: active while the escape sequence kills all characters, the extraction zone
	/// kills stragglers, a trigger kills everyone outside with void death, or a Champ Rush fails.
	/// </summary>
	internal static class RunEndKill
	{
		/// <summary>
		/// This is a counter rather than a bool, so nested run-end kills keep active true until the
		/// outermost one returns.
		/// </summary>
		private static int depth;
		internal static bool active => depth > 0;

		internal static void Init()
		{
			On.RoR2.EscapeSequenceController.KillAllCharacters +=
				(orig, self) => { depth++; try { orig(self); } finally { depth--; } };

			On.RoR2.EscapeSequenceExtractionZone.KillAllStragglers +=
				(orig, self) => { depth++; try { orig(self); } finally { depth--; } };

			On.RoR2.MultiBodyTrigger.KillAllOutsideWithVoidDeath +=
				(orig, self) => { depth++; try { orig(self); } finally { depth--; } };

			// For a Champ Rush failure, active is true only during OnEnter.
			On.EntityStates.Missions.ChampRush.FailChampRush.OnEnter +=
				(orig, self) => { depth++; try { orig(self); } finally { depth--; } };
		}
	}
}
