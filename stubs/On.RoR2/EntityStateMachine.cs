// Stand-in for the generated hook events of RoR2.EntityStateMachine (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class EntityStateMachine
    {
        public delegate void orig_SetNextState(global::RoR2.EntityStateMachine self, global::EntityStates.EntityState newNextState);
        public delegate void hook_SetNextState(orig_SetNextState orig, global::RoR2.EntityStateMachine self, global::EntityStates.EntityState newNextState);
        /// <summary>
        /// Unlike MonoMod HookGen, both events only store their handlers and detour no game method.
        /// </summary>
        public static event hook_SetNextState SetNextState;
        public static orig_SetNextState Chain_SetNextState(orig_SetNextState body)
        {
            if (SetNextState == null) return body;
            foreach (hook_SetNextState hook in SetNextState.GetInvocationList())
            {
                orig_SetNextState inner = body;
                body = (global::RoR2.EntityStateMachine p0, global::EntityStates.EntityState p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
        public delegate void orig_SetState(global::RoR2.EntityStateMachine self, global::EntityStates.EntityState newState);
        public delegate void hook_SetState(orig_SetState orig, global::RoR2.EntityStateMachine self, global::EntityStates.EntityState newState);
        public static event hook_SetState SetState;
        /// <summary>
        /// HookGen has no Chain_ member; with no handlers, this returns body unchanged.
        /// </summary>
        public static orig_SetState Chain_SetState(orig_SetState body)
        {
            if (SetState == null) return body;
            foreach (hook_SetState hook in SetState.GetInvocationList())
            {
                orig_SetState inner = body;
                body = (global::RoR2.EntityStateMachine p0, global::EntityStates.EntityState p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
