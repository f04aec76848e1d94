// Stand-in for the generated hook events of RoR2.MultiBodyTrigger (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class MultiBodyTrigger
    {
        public delegate void orig_KillAllOutsideWithVoidDeath(global::RoR2.MultiBodyTrigger self);
        public delegate void hook_KillAllOutsideWithVoidDeath(orig_KillAllOutsideWithVoidDeath orig, global::RoR2.MultiBodyTrigger self);
        /// <summary>
        /// Subscribing patches nothing here, unlike HookGen; Chain_ builds the chain, latest hook
        /// outermost.
        /// </summary>
        public static event hook_KillAllOutsideWithVoidDeath KillAllOutsideWithVoidDeath;
        public static orig_KillAllOutsideWithVoidDeath Chain_KillAllOutsideWithVoidDeath(orig_KillAllOutsideWithVoidDeath body)
        {
            if (KillAllOutsideWithVoidDeath == null) return body;
            foreach (hook_KillAllOutsideWithVoidDeath hook in KillAllOutsideWithVoidDeath.GetInvocationList())
            {
                orig_KillAllOutsideWithVoidDeath inner = body;
                body = (global::RoR2.MultiBodyTrigger p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
