// Stand-in for the generated hook events of RoR2.CharacterAI.LemurianEggController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2.CharacterAI
{
    public static partial class LemurianEggController
    {
        public delegate void orig_SummonLemurian(global::RoR2.CharacterAI.LemurianEggController self, global::RoR2.PickupIndex pickupIndex);
        public delegate void hook_SummonLemurian(orig_SummonLemurian orig, global::RoR2.CharacterAI.LemurianEggController self, global::RoR2.PickupIndex pickupIndex);
        /// <summary>
        /// Unlike HookGen's events, adding a handler here patches nothing; Chain_SummonLemurian is
        /// what calls it.
        /// </summary>
        public static event hook_SummonLemurian SummonLemurian;
        public static orig_SummonLemurian Chain_SummonLemurian(orig_SummonLemurian body)
        {
            if (SummonLemurian == null) return body;
            foreach (hook_SummonLemurian hook in SummonLemurian.GetInvocationList())
            {
                orig_SummonLemurian inner = body;
                body = (global::RoR2.CharacterAI.LemurianEggController p0, global::RoR2.PickupIndex p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
