// Stand-in for R2API (absent here): the GetStatCoefficients event that the game's RecalculateStats collects.
using RoR2;

namespace R2API
{
    public static partial class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public partial class StatHookEventArgs
        {
            public float baseHealthAdd;
            public float levelHealthAdd;
            public float healthMultAdd;
            public float moveSpeedMultAdd;
            public float baseAttackSpeedAdd;
            public float levelAttackSpeedAdd;
            public float attackSpeedMultAdd;
            public float attackSpeedReductionMultAdd;
            public float attackSpeedTotalMult = 1f;
            public float armorAdd;
        }

        public static event StatHookEventHandler GetStatCoefficients;

        // Called by CharacterBody.RecalculateStats: every subscribed handler adds to fresh args.
        public static StatHookEventArgs StandInCollect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatMods(body, args);
            return args;
        }

        private static void GetStatMods(CharacterBody body, StatHookEventArgs args)
        {
            if (GetStatCoefficients == null) return;
            // Unlike R2API, which logs a throwing handler and goes on, an exception here skips the
            // remaining handlers and reaches the caller.
            foreach (StatHookEventHandler handler in GetStatCoefficients.GetInvocationList())
                handler.Invoke(body, args);
        }
    }
}
