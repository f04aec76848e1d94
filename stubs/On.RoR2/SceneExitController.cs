// Stand-in for the generated hook events of RoR2.SceneExitController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class SceneExitController
    {
        public delegate void orig_SetState(global::RoR2.SceneExitController self, global::RoR2.SceneExitController.ExitState newState);
        public delegate void hook_SetState(orig_SetState orig, global::RoR2.SceneExitController self, global::RoR2.SceneExitController.ExitState newState);
        /// <summary>
        /// Unlike HookGen, adding a hook patches nothing; only Chain_ applies the hooks, newest
        /// outermost.
        /// </summary>
        public static event hook_SetState SetState;
        public static orig_SetState Chain_SetState(orig_SetState body)
        {
            if (SetState == null) return body;
            foreach (hook_SetState hook in SetState.GetInvocationList())
            {
                orig_SetState inner = body;
                body = (global::RoR2.SceneExitController p0, global::RoR2.SceneExitController.ExitState p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
