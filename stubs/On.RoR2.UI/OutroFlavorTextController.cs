// Stand-in for the generated hook events of RoR2.UI.OutroFlavorTextController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2.UI
{
    public static partial class OutroFlavorTextController
    {
        public delegate void orig_UpdateFlavorText(global::RoR2.UI.OutroFlavorTextController self);
        public delegate void hook_UpdateFlavorText(orig_UpdateFlavorText orig, global::RoR2.UI.OutroFlavorTextController self);
        /// <summary>
        /// Unlike MonoMod HookGen, adding a handler only stores it and detours no game method.
        /// </summary>
        public static event hook_UpdateFlavorText UpdateFlavorText;
        public static orig_UpdateFlavorText Chain_UpdateFlavorText(orig_UpdateFlavorText body)
        {
            if (UpdateFlavorText == null) return body;
            foreach (hook_UpdateFlavorText hook in UpdateFlavorText.GetInvocationList())
            {
                orig_UpdateFlavorText inner = body;
                body = (global::RoR2.UI.OutroFlavorTextController p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
