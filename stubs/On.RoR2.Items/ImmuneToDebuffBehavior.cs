// Stand-in for the generated hook events of RoR2.Items.ImmuneToDebuffBehavior (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2.Items
{
    public static partial class ImmuneToDebuffBehavior
    {
        public delegate bool orig_OverrideDebuff_BuffDef_CharacterBody(global::RoR2.BuffDef buffDef, global::RoR2.CharacterBody body);
        public delegate bool hook_OverrideDebuff_BuffDef_CharacterBody(orig_OverrideDebuff_BuffDef_CharacterBody orig, global::RoR2.BuffDef buffDef, global::RoR2.CharacterBody body);
        /// <summary>
        /// Unlike HookGen's events, adding a handler here patches nothing on the game method;
        /// Chain_OverrideDebuff_BuffDef_CharacterBody is what calls it.
        /// </summary>
        public static event hook_OverrideDebuff_BuffDef_CharacterBody OverrideDebuff_BuffDef_CharacterBody;
        public static orig_OverrideDebuff_BuffDef_CharacterBody Chain_OverrideDebuff_BuffDef_CharacterBody(orig_OverrideDebuff_BuffDef_CharacterBody body)
        {
            if (OverrideDebuff_BuffDef_CharacterBody == null) return body;
            foreach (hook_OverrideDebuff_BuffDef_CharacterBody hook in OverrideDebuff_BuffDef_CharacterBody.GetInvocationList())
            {
                orig_OverrideDebuff_BuffDef_CharacterBody inner = body;
                body = (global::RoR2.BuffDef p0, global::RoR2.CharacterBody p1) => { return hook(inner, p0, p1); };
            }
            return body;
        }
        public delegate bool orig_OverrideDot(global::RoR2.InflictDotInfo inflictDotInfo);
        public delegate bool hook_OverrideDot(orig_OverrideDot orig, global::RoR2.InflictDotInfo inflictDotInfo);
        /// <summary>
        /// As above, adding a handler patches nothing; Chain_OverrideDot is what calls it.
        /// </summary>
        public static event hook_OverrideDot OverrideDot;
        public static orig_OverrideDot Chain_OverrideDot(orig_OverrideDot body)
        {
            if (OverrideDot == null) return body;
            foreach (hook_OverrideDot hook in OverrideDot.GetInvocationList())
            {
                orig_OverrideDot inner = body;
                body = (global::RoR2.InflictDotInfo p0) => { return hook(inner, p0); };
            }
            return body;
        }
    }
}
