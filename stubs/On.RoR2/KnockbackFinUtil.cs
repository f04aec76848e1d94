// Stand-in for the generated hook events of RoR2.KnockbackFinUtil (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class KnockbackFinUtil
    {
        public delegate void orig_ModifyDamageInfo(ref global::RoR2.DamageInfo damageInfo, global::RoR2.CharacterBody attacker, global::RoR2.CharacterBody victim);
        public delegate void hook_ModifyDamageInfo(orig_ModifyDamageInfo orig, ref global::RoR2.DamageInfo damageInfo, global::RoR2.CharacterBody attacker, global::RoR2.CharacterBody victim);
        /// <summary>
        /// Unlike HookGen, subscribing detours nothing; hooks run only through Chain_, the last
        /// subscribed one outermost.
        /// </summary>
        public static event hook_ModifyDamageInfo ModifyDamageInfo;
        public static orig_ModifyDamageInfo Chain_ModifyDamageInfo(orig_ModifyDamageInfo body)
        {
            if (ModifyDamageInfo == null) return body;
            foreach (hook_ModifyDamageInfo hook in ModifyDamageInfo.GetInvocationList())
            {
                orig_ModifyDamageInfo inner = body;
                body = (ref global::RoR2.DamageInfo p0, global::RoR2.CharacterBody p1, global::RoR2.CharacterBody p2) => { hook(inner, ref p0, p1, p2); };
            }
            return body;
        }
    }
}
