// Stand-in for the generated hook events of RoR2.TemporaryOverlayInstance (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class TemporaryOverlayInstance
    {
        public delegate void orig_AddToCharacterModel(global::RoR2.TemporaryOverlayInstance self, global::RoR2.CharacterModel characterModel);
        public delegate void hook_AddToCharacterModel(orig_AddToCharacterModel orig, global::RoR2.TemporaryOverlayInstance self, global::RoR2.CharacterModel characterModel);
        /// <summary>
        /// Adding a handler detours nothing here, unlike HookGen; Chain_ wraps the body with each,
        /// newest outermost.
        /// </summary>
        public static event hook_AddToCharacterModel AddToCharacterModel;
        public static orig_AddToCharacterModel Chain_AddToCharacterModel(orig_AddToCharacterModel body)
        {
            if (AddToCharacterModel == null) return body;
            foreach (hook_AddToCharacterModel hook in AddToCharacterModel.GetInvocationList())
            {
                orig_AddToCharacterModel inner = body;
                body = (global::RoR2.TemporaryOverlayInstance p0, global::RoR2.CharacterModel p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
