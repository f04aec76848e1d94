// Stand-in for the generated hook events of RoR2.Inventory (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class Inventory
    {
        public delegate int orig_GetTotalItemCountOfTier(global::RoR2.Inventory self, global::RoR2.ItemTier itemTier);
        public delegate int hook_GetTotalItemCountOfTier(orig_GetTotalItemCountOfTier orig, global::RoR2.Inventory self, global::RoR2.ItemTier itemTier);
        /// <summary>
        /// Unlike MonoMod HookGen, these events only store their handlers and detour no game
        /// method.
        /// </summary>
        public static event hook_GetTotalItemCountOfTier GetTotalItemCountOfTier;
        /// <summary>
        /// HookGen has no Chain_ members; the int result is whatever the outermost, last-subscribed
        /// hook returns.
        /// </summary>
        public static orig_GetTotalItemCountOfTier Chain_GetTotalItemCountOfTier(orig_GetTotalItemCountOfTier body)
        {
            if (GetTotalItemCountOfTier == null) return body;
            foreach (hook_GetTotalItemCountOfTier hook in GetTotalItemCountOfTier.GetInvocationList())
            {
                orig_GetTotalItemCountOfTier inner = body;
                body = (global::RoR2.Inventory p0, global::RoR2.ItemTier p1) => { return hook(inner, p0, p1); };
            }
            return body;
        }
        public delegate void orig_UpdateEffectiveItemStacks(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex);
        public delegate void hook_UpdateEffectiveItemStacks(orig_UpdateEffectiveItemStacks orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex);
        public static event hook_UpdateEffectiveItemStacks UpdateEffectiveItemStacks;
        public static orig_UpdateEffectiveItemStacks Chain_UpdateEffectiveItemStacks(orig_UpdateEffectiveItemStacks body)
        {
            if (UpdateEffectiveItemStacks == null) return body;
            foreach (hook_UpdateEffectiveItemStacks hook in UpdateEffectiveItemStacks.GetInvocationList())
            {
                orig_UpdateEffectiveItemStacks inner = body;
                body = (global::RoR2.Inventory p0, global::RoR2.ItemIndex p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
        public delegate void orig_OnDestroy(global::RoR2.Inventory self);
        public delegate void hook_OnDestroy(orig_OnDestroy orig, global::RoR2.Inventory self);
        public static event hook_OnDestroy OnDestroy;
        public static orig_OnDestroy Chain_OnDestroy(orig_OnDestroy body)
        {
            if (OnDestroy == null) return body;
            foreach (hook_OnDestroy hook in OnDestroy.GetInvocationList())
            {
                orig_OnDestroy inner = body;
                body = (global::RoR2.Inventory p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
