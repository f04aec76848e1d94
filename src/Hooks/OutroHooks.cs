using System.Collections.Generic;
using RoR2;
using RoR2.Stats;
using RoR2.UI;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// The Phainon outro lines get the body's win count as their format argument,
    /// and from ten wins on the flavor line becomes the "endured" one. The count
    /// comes from the survivor's own completed-run stat.
    /// A run that won and is still on its way back to the menu counts as its win too:
    /// the tally may not be committed yet when the outro picks its text, so the
    /// snapshot taken at run start is added in instead.
    /// </summary>
    internal static class OutroHooks
    {
        internal const ulong EnduredWins = 10;

        /// <summary>
        /// Keyed by local profile. It holds only the users present at the most recent run start.
        /// </summary>
        private static readonly Dictionary<UserProfile, ulong> winsAtRunStart = new Dictionary<UserProfile, ulong>();

        internal static void Init()
        {
            Run.onRunStartGlobal += OnRunStart;
            On.RoR2.UI.OutroFlavorTextController.UpdateFlavorText += OnUpdateFlavorText;
        }

        private static void OnRunStart(Run run)
        {
            // Cleared each run so that a profile from an earlier run cannot supply a stale
            // snapshot.
            winsAtRunStart.Clear();
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                if (user?.userProfile != null)
                    winsAtRunStart[user.userProfile] = Wins(user.userProfile);
            }
        }

        private static void OnUpdateFlavorText(On.RoR2.UI.OutroFlavorTextController.orig_UpdateFlavorText orig, OutroFlavorTextController self)
        {
            // The original runs first, so the token checked below is the one it picked.
            orig(self);
            LanguageTextMeshController controller = self.languageTextMeshController;
            // Only the Phainon lines are touched; any other pick stands as it is.
            if (!controller || (controller.token != "PHAINON_BODY_OUTRO_FLAVOR" && controller.token != "PHAINON_BODY_OUTRO_FAILURE"))
                return;
            UserProfile profile = self.GetComponent<MPEventSystemLocator>()?.eventSystem?.localUser?.userProfile;
            // Without a resolvable profile, the count is 0.
            ulong wins = profile != null ? Wins(profile) : 0;
            // On a winning run this outro is speaking for its own victory, which
            // must already be in the tally.
            RunReport report = GameOverController.instance ? GameOverController.instance.runReport : null;
            // Only a winning ending in a game mode of exactly the Run type counts. Subclassed
            // modes do not.
            bool countedWin = report != null && report.gameEnding && report.gameEnding.isWin
                && report.gameMode && report.gameMode.GetType() == typeof(Run);
            // The count becomes at least the snapshot plus one. For example, snapshot 4 with the
            // stat still at 4 gives 5, while a committed stat of 5 stays 5.
            if (countedWin && profile != null && winsAtRunStart.TryGetValue(profile, out ulong atRunStart) && atRunStart + 1 > wins)
                wins = atRunStart + 1;

            // The lines carry the win count; the endured line also carries the
            // count of wins before this one.
            object[] args = { wins };
            // Only the flavor line can switch. The failure line keeps its token and a single
            // argument.
            if (controller.token == "PHAINON_BODY_OUTRO_FLAVOR" && wins >= EnduredWins)
            {
                controller.token = "PHAINON_BODY_OUTRO_FLAVOR_ENDURED";
                // Because wins is at least 10 here, wins - 1 cannot wrap. For example, 10 wins
                // gives arguments 10 and 9.
                args = new object[] { wins, wins - 1 };
            }
            controller.formatArgs = args;
            Log.Info($"Outro: {controller.token}, Phainon wins {wins} (counted win {countedWin}).");
        }

        private static ulong Wins(UserProfile profile)
            => profile.statSheet.GetStatValueULong(PerBodyStatDef.totalWins, "PhainonBody");
    }
}
