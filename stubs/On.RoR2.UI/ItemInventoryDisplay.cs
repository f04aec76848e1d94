// Stand-in for the generated hook events of RoR2.UI.ItemInventoryDisplay (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2.UI
{
    public static partial class ItemInventoryDisplay
    {
        public delegate void orig_OnInventoryChanged(global::RoR2.UI.ItemInventoryDisplay self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.UI.ItemInventoryDisplay self);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler, with no detour.
        /// </summary>
        public static event hook_OnInventoryChanged OnInventoryChanged;
        /// <summary>
        /// HookGen has no Chain_ member; this one wraps body once per handler, so the last one
        /// subscribed ends up outermost.
        /// </summary>
        public static orig_OnInventoryChanged Chain_OnInventoryChanged(orig_OnInventoryChanged body)
        {
            if (OnInventoryChanged == null) return body;
            foreach (hook_OnInventoryChanged hook in OnInventoryChanged.GetInvocationList())
            {
                orig_OnInventoryChanged inner = body;
                body = (global::RoR2.UI.ItemInventoryDisplay p0) => { hook(inner, p0); };
            }
            return body;
        }
        public delegate void orig_UpdateDisplay(global::RoR2.UI.ItemInventoryDisplay self);
        public delegate void hook_UpdateDisplay(orig_UpdateDisplay orig, global::RoR2.UI.ItemInventoryDisplay self);
        public static event hook_UpdateDisplay UpdateDisplay;
        public static orig_UpdateDisplay Chain_UpdateDisplay(orig_UpdateDisplay body)
        {
            if (UpdateDisplay == null) return body;
            foreach (hook_UpdateDisplay hook in UpdateDisplay.GetInvocationList())
            {
                orig_UpdateDisplay inner = body;
                body = (global::RoR2.UI.ItemInventoryDisplay p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
