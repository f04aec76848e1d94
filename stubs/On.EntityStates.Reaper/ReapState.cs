// Stand-in for the generated hook events of EntityStates.Reaper.ReapState (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.EntityStates.Reaper
{
    public static partial class ReapState
    {
        public delegate void orig_HandleReapHits(global::EntityStates.Reaper.ReapState self, global::System.Collections.Generic.List<global::RoR2.HurtBox> hurtBoxes);
        public delegate void hook_HandleReapHits(orig_HandleReapHits orig, global::EntityStates.Reaper.ReapState self, global::System.Collections.Generic.List<global::RoR2.HurtBox> hurtBoxes);
        /// <summary>
        /// Unlike HookGen's events, adding a handler here patches nothing on the game method;
        /// Chain_HandleReapHits is what calls it.
        /// </summary>
        public static event hook_HandleReapHits HandleReapHits;
        public static orig_HandleReapHits Chain_HandleReapHits(orig_HandleReapHits body)
        {
            if (HandleReapHits == null) return body;
            foreach (hook_HandleReapHits hook in HandleReapHits.GetInvocationList())
            {
                orig_HandleReapHits inner = body;
                body = (global::EntityStates.Reaper.ReapState p0, global::System.Collections.Generic.List<global::RoR2.HurtBox> p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
