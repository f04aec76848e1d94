// Stand-in for the generated hook events of RoR2.SummonMasterBehavior (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class SummonMasterBehavior
    {
        public delegate global::RoR2.CharacterMaster orig_OpenSummonReturnMaster(global::RoR2.SummonMasterBehavior self, global::RoR2.Interactor activator);
        public delegate global::RoR2.CharacterMaster hook_OpenSummonReturnMaster(orig_OpenSummonReturnMaster orig, global::RoR2.SummonMasterBehavior self, global::RoR2.Interactor activator);
        /// <summary>
        /// Unlike HookGen, subscribing installs no detour; hooks run only via Chain_, the newest
        /// subscriber called first.
        /// </summary>
        public static event hook_OpenSummonReturnMaster OpenSummonReturnMaster;
        public static orig_OpenSummonReturnMaster Chain_OpenSummonReturnMaster(orig_OpenSummonReturnMaster body)
        {
            if (OpenSummonReturnMaster == null) return body;
            foreach (hook_OpenSummonReturnMaster hook in OpenSummonReturnMaster.GetInvocationList())
            {
                orig_OpenSummonReturnMaster inner = body;
                body = (global::RoR2.SummonMasterBehavior p0, global::RoR2.Interactor p1) => { return hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
