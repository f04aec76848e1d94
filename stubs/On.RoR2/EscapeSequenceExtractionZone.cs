// Stand-in for the generated hook events of RoR2.EscapeSequenceExtractionZone (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class EscapeSequenceExtractionZone
    {
        public delegate void orig_KillAllStragglers(global::RoR2.EscapeSequenceExtractionZone self);
        public delegate void hook_KillAllStragglers(orig_KillAllStragglers orig, global::RoR2.EscapeSequenceExtractionZone self);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler and detours no game method.
        /// </summary>
        public static event hook_KillAllStragglers KillAllStragglers;
        public static orig_KillAllStragglers Chain_KillAllStragglers(orig_KillAllStragglers body)
        {
            if (KillAllStragglers == null) return body;
            foreach (hook_KillAllStragglers hook in KillAllStragglers.GetInvocationList())
            {
                orig_KillAllStragglers inner = body;
                body = (global::RoR2.EscapeSequenceExtractionZone p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
