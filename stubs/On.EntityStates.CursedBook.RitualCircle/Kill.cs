// Stand-in for the generated hook events of EntityStates.CursedBook.RitualCircle.Kill (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.EntityStates.CursedBook.RitualCircle
{
    public static partial class Kill
    {
        public delegate bool orig_KillAllMarked(global::EntityStates.CursedBook.RitualCircle.Kill self);
        public delegate bool hook_KillAllMarked(orig_KillAllMarked orig, global::EntityStates.CursedBook.RitualCircle.Kill self);
        /// <summary>
        /// Unlike HookGen's events, adding a handler here patches nothing; Chain_KillAllMarked is
        /// what calls it.
        /// </summary>
        public static event hook_KillAllMarked KillAllMarked;
        public static orig_KillAllMarked Chain_KillAllMarked(orig_KillAllMarked body)
        {
            if (KillAllMarked == null) return body;
            foreach (hook_KillAllMarked hook in KillAllMarked.GetInvocationList())
            {
                orig_KillAllMarked inner = body;
                body = (global::EntityStates.CursedBook.RitualCircle.Kill p0) => { return hook(inner, p0); };
            }
            return body;
        }
    }
}
