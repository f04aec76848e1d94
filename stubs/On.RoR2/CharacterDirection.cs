// Stand-in for the generated hook events of RoR2.CharacterDirection (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class CharacterDirection
    {
        public delegate void orig_Simulate(global::RoR2.CharacterDirection self, float deltaTime);
        public delegate void hook_Simulate(orig_Simulate orig, global::RoR2.CharacterDirection self, float deltaTime);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler; no game method is detoured.
        /// </summary>
        public static event hook_Simulate Simulate;
        public static orig_Simulate Chain_Simulate(orig_Simulate body)
        {
            if (Simulate == null) return body;
            foreach (hook_Simulate hook in Simulate.GetInvocationList())
            {
                orig_Simulate inner = body;
                body = (global::RoR2.CharacterDirection p0, float p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
