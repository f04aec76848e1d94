// Stand-in for the generated hook events of RoR2.DevotionInventoryController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class DevotionInventoryController
    {
        public delegate void orig_UpdateMinionInventory(global::RoR2.DevotionInventoryController self, global::RoR2.DevotedLemurianController devotedLemurianController, bool shouldEvolve);
        public delegate void hook_UpdateMinionInventory(orig_UpdateMinionInventory orig, global::RoR2.DevotionInventoryController self, global::RoR2.DevotedLemurianController devotedLemurianController, bool shouldEvolve);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler and detours no game method.
        /// </summary>
        public static event hook_UpdateMinionInventory UpdateMinionInventory;
        public static orig_UpdateMinionInventory Chain_UpdateMinionInventory(orig_UpdateMinionInventory body)
        {
            if (UpdateMinionInventory == null) return body;
            foreach (hook_UpdateMinionInventory hook in UpdateMinionInventory.GetInvocationList())
            {
                orig_UpdateMinionInventory inner = body;
                body = (global::RoR2.DevotionInventoryController p0, global::RoR2.DevotedLemurianController p1, bool p2) => { hook(inner, p0, p1, p2); };
            }
            return body;
        }
    }
}
