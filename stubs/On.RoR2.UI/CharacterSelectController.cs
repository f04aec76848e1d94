// Stand-in for the generated hook events of RoR2.UI.CharacterSelectController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2.UI
{
    public static partial class CharacterSelectController
    {
        public delegate void orig_RebuildLocal(global::RoR2.UI.CharacterSelectController self, bool deselectButtons);
        public delegate void hook_RebuildLocal(orig_RebuildLocal orig, global::RoR2.UI.CharacterSelectController self, bool deselectButtons);
        /// <summary>
        /// Unlike HookGen's events, adding a handler here patches nothing; Chain_RebuildLocal calls
        /// it.
        /// </summary>
        public static event hook_RebuildLocal RebuildLocal;
        public static orig_RebuildLocal Chain_RebuildLocal(orig_RebuildLocal body)
        {
            if (RebuildLocal == null) return body;
            foreach (hook_RebuildLocal hook in RebuildLocal.GetInvocationList())
            {
                orig_RebuildLocal inner = body;
                body = (global::RoR2.UI.CharacterSelectController p0, bool p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
