// Stand-in for the generated hook events of RoR2.MasterSummon (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class MasterSummon
    {
        public delegate global::RoR2.CharacterMaster orig_Perform(global::RoR2.MasterSummon self);
        public delegate global::RoR2.CharacterMaster hook_Perform(orig_Perform orig, global::RoR2.MasterSummon self);
        public static event hook_Perform Perform;
        public static orig_Perform Chain_Perform(orig_Perform body)
        {
            if (Perform == null) return body;
            foreach (hook_Perform hook in Perform.GetInvocationList())
            {
                orig_Perform inner = body;
                body = (global::RoR2.MasterSummon p0) => { return hook(inner, p0); };
            }
            return body;
        }
    }
}
