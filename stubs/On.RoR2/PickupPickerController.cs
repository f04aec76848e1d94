// Stand-in for the generated hook events of RoR2.PickupPickerController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class PickupPickerController
    {
        public delegate global::RoR2.Interactability orig_GetInteractability(global::RoR2.PickupPickerController self, global::RoR2.Interactor activator);
        public delegate global::RoR2.Interactability hook_GetInteractability(orig_GetInteractability orig, global::RoR2.PickupPickerController self, global::RoR2.Interactor activator);
        /// <summary>
        /// Unlike HookGen, this plain event detours nothing; its hooks run only through Chain_,
        /// last subscribed first.
        /// </summary>
        public static event hook_GetInteractability GetInteractability;
        public static orig_GetInteractability Chain_GetInteractability(orig_GetInteractability body)
        {
            if (GetInteractability == null) return body;
            foreach (hook_GetInteractability hook in GetInteractability.GetInvocationList())
            {
                orig_GetInteractability inner = body;
                body = (global::RoR2.PickupPickerController p0, global::RoR2.Interactor p1) => { return hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
