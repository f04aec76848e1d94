// Stand-in for the generated hook events of RoR2.CharacterBody (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class CharacterBody
    {
        public delegate void orig_OnKilledOtherServer(global::RoR2.CharacterBody self, global::RoR2.DamageReport damageReport);
        public delegate void hook_OnKilledOtherServer(orig_OnKilledOtherServer orig, global::RoR2.CharacterBody self, global::RoR2.DamageReport damageReport);
        /// <summary>
        /// Unlike MonoMod HookGen, these events only store their handlers and detour no game
        /// method.
        /// </summary>
        public static event hook_OnKilledOtherServer OnKilledOtherServer;
        /// <summary>
        /// HookGen has no Chain_ members; here each handler wraps the current body, so hooks A then
        /// B give B(orig: A(orig: body)).
        /// </summary>
        public static orig_OnKilledOtherServer Chain_OnKilledOtherServer(orig_OnKilledOtherServer body)
        {
            if (OnKilledOtherServer == null) return body;
            foreach (hook_OnKilledOtherServer hook in OnKilledOtherServer.GetInvocationList())
            {
                orig_OnKilledOtherServer inner = body;
                body = (global::RoR2.CharacterBody p0, global::RoR2.DamageReport p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats;
        public static orig_RecalculateStats Chain_RecalculateStats(orig_RecalculateStats body)
        {
            if (RecalculateStats == null) return body;
            foreach (hook_RecalculateStats hook in RecalculateStats.GetInvocationList())
            {
                orig_RecalculateStats inner = body;
                body = (global::RoR2.CharacterBody p0) => { hook(inner, p0); };
            }
            return body;
        }
        public delegate void orig_SetBuffCount(global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType, int newCount);
        public delegate void hook_SetBuffCount(orig_SetBuffCount orig, global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType, int newCount);
        public static event hook_SetBuffCount SetBuffCount;
        public static orig_SetBuffCount Chain_SetBuffCount(orig_SetBuffCount body)
        {
            if (SetBuffCount == null) return body;
            foreach (hook_SetBuffCount hook in SetBuffCount.GetInvocationList())
            {
                orig_SetBuffCount inner = body;
                body = (global::RoR2.CharacterBody p0, global::RoR2.BuffIndex p1, int p2) => { hook(inner, p0, p1, p2); };
            }
            return body;
        }
        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterBody self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.CharacterBody self);
        public static event hook_OnInventoryChanged OnInventoryChanged;
        public static orig_OnInventoryChanged Chain_OnInventoryChanged(orig_OnInventoryChanged body)
        {
            if (OnInventoryChanged == null) return body;
            foreach (hook_OnInventoryChanged hook in OnInventoryChanged.GetInvocationList())
            {
                orig_OnInventoryChanged inner = body;
                body = (global::RoR2.CharacterBody p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
