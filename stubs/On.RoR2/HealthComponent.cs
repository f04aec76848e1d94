// Stand-in for the generated hook events of RoR2.HealthComponent (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class HealthComponent
    {
        public delegate void orig_OnInventoryChanged(global::RoR2.HealthComponent self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.HealthComponent self);
        /// <summary>
        /// Unlike MonoMod HookGen, these events only store their handlers and detour no game
        /// method.
        /// </summary>
        public static event hook_OnInventoryChanged OnInventoryChanged;
        public static orig_OnInventoryChanged Chain_OnInventoryChanged(orig_OnInventoryChanged body)
        {
            if (OnInventoryChanged == null) return body;
            foreach (hook_OnInventoryChanged hook in OnInventoryChanged.GetInvocationList())
            {
                orig_OnInventoryChanged inner = body;
                body = (global::RoR2.HealthComponent p0) => { hook(inner, p0); };
            }
            return body;
        }
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public static event hook_TakeDamageProcess TakeDamageProcess;
        /// <summary>
        /// HookGen has no Chain_ members; a handler that never calls orig stops the inner handlers
        /// and body from running.
        /// </summary>
        public static orig_TakeDamageProcess Chain_TakeDamageProcess(orig_TakeDamageProcess body)
        {
            if (TakeDamageProcess == null) return body;
            foreach (hook_TakeDamageProcess hook in TakeDamageProcess.GetInvocationList())
            {
                orig_TakeDamageProcess inner = body;
                body = (global::RoR2.HealthComponent p0, global::RoR2.DamageInfo p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
        public delegate void orig_Suicide(global::RoR2.HealthComponent self, global::UnityEngine.GameObject killerOverride, global::UnityEngine.GameObject inflictorOverride, global::RoR2.DamageTypeCombo damageType);
        public delegate void hook_Suicide(orig_Suicide orig, global::RoR2.HealthComponent self, global::UnityEngine.GameObject killerOverride, global::UnityEngine.GameObject inflictorOverride, global::RoR2.DamageTypeCombo damageType);
        public static event hook_Suicide Suicide;
        public static orig_Suicide Chain_Suicide(orig_Suicide body)
        {
            if (Suicide == null) return body;
            foreach (hook_Suicide hook in Suicide.GetInvocationList())
            {
                orig_Suicide inner = body;
                body = (global::RoR2.HealthComponent p0, global::UnityEngine.GameObject p1, global::UnityEngine.GameObject p2, global::RoR2.DamageTypeCombo p3) => { hook(inner, p0, p1, p2, p3); };
            }
            return body;
        }
        public delegate void orig_StartDeath(global::RoR2.HealthComponent self);
        public delegate void hook_StartDeath(orig_StartDeath orig, global::RoR2.HealthComponent self);
        public static event hook_StartDeath StartDeath;
        public static orig_StartDeath Chain_StartDeath(orig_StartDeath body)
        {
            if (StartDeath == null) return body;
            foreach (hook_StartDeath hook in StartDeath.GetInvocationList())
            {
                orig_StartDeath inner = body;
                body = (global::RoR2.HealthComponent p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
