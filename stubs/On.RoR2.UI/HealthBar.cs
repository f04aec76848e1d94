// Stand-in for the generated hook events of RoR2.UI.HealthBar (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2.UI
{
    public static partial class HealthBar
    {
        public delegate void orig_UpdateBarInfos(global::RoR2.UI.HealthBar self);
        public delegate void hook_UpdateBarInfos(orig_UpdateBarInfos orig, global::RoR2.UI.HealthBar self);
        /// <summary>
        /// Unlike MonoMod HookGen, adding a handler here only stores it and detours no game method.
        /// </summary>
        public static event hook_UpdateBarInfos UpdateBarInfos;
        public static orig_UpdateBarInfos Chain_UpdateBarInfos(orig_UpdateBarInfos body)
        {
            if (UpdateBarInfos == null) return body;
            foreach (hook_UpdateBarInfos hook in UpdateBarInfos.GetInvocationList())
            {
                orig_UpdateBarInfos inner = body;
                body = (global::RoR2.UI.HealthBar p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
