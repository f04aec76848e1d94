// Stand-in for the generated hook events of RoR2.EscapeSequenceController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class EscapeSequenceController
    {
        public delegate void orig_KillAllCharacters(global::RoR2.EscapeSequenceController self);
        public delegate void hook_KillAllCharacters(orig_KillAllCharacters orig, global::RoR2.EscapeSequenceController self);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler and detours no game method.
        /// </summary>
        public static event hook_KillAllCharacters KillAllCharacters;
        public static orig_KillAllCharacters Chain_KillAllCharacters(orig_KillAllCharacters body)
        {
            if (KillAllCharacters == null) return body;
            foreach (hook_KillAllCharacters hook in KillAllCharacters.GetInvocationList())
            {
                orig_KillAllCharacters inner = body;
                body = (global::RoR2.EscapeSequenceController p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
