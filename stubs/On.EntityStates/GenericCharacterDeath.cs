// Stand-in for the generated hook events of EntityStates.GenericCharacterDeath (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.EntityStates
{
    public static partial class GenericCharacterDeath
    {
        public delegate void orig_OnEnter(global::EntityStates.GenericCharacterDeath self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.GenericCharacterDeath self);
        /// <summary>
        /// Unlike HookGen's events, adding a handler patches nothing; Chain_OnEnter calls it.
        /// </summary>
        public static event hook_OnEnter OnEnter;
        public static orig_OnEnter Chain_OnEnter(orig_OnEnter body)
        {
            if (OnEnter == null) return body;
            foreach (hook_OnEnter hook in OnEnter.GetInvocationList())
            {
                orig_OnEnter inner = body;
                body = (global::EntityStates.GenericCharacterDeath p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
