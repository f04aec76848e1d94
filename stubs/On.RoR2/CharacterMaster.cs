// Stand-in for the generated hook events of RoR2.CharacterMaster (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class CharacterMaster
    {
        public delegate void orig_TrueKill_GameObject_GameObject_DamageTypeCombo(global::RoR2.CharacterMaster self, global::UnityEngine.GameObject killerOverride, global::UnityEngine.GameObject inflictorOverride, global::RoR2.DamageTypeCombo damageTypeOverride);
        public delegate void hook_TrueKill_GameObject_GameObject_DamageTypeCombo(orig_TrueKill_GameObject_GameObject_DamageTypeCombo orig, global::RoR2.CharacterMaster self, global::UnityEngine.GameObject killerOverride, global::UnityEngine.GameObject inflictorOverride, global::RoR2.DamageTypeCombo damageTypeOverride);
        /// <summary>
        /// Unlike MonoMod HookGen, both events only store their handlers and detour no game method.
        /// </summary>
        public static event hook_TrueKill_GameObject_GameObject_DamageTypeCombo TrueKill_GameObject_GameObject_DamageTypeCombo;
        public static orig_TrueKill_GameObject_GameObject_DamageTypeCombo Chain_TrueKill_GameObject_GameObject_DamageTypeCombo(orig_TrueKill_GameObject_GameObject_DamageTypeCombo body)
        {
            if (TrueKill_GameObject_GameObject_DamageTypeCombo == null) return body;
            foreach (hook_TrueKill_GameObject_GameObject_DamageTypeCombo hook in TrueKill_GameObject_GameObject_DamageTypeCombo.GetInvocationList())
            {
                orig_TrueKill_GameObject_GameObject_DamageTypeCombo inner = body;
                body = (global::RoR2.CharacterMaster p0, global::UnityEngine.GameObject p1, global::UnityEngine.GameObject p2, global::RoR2.DamageTypeCombo p3) => { hook(inner, p0, p1, p2, p3); };
            }
            return body;
        }
        public delegate global::RoR2.CharacterBody orig_Respawn_Vector3_Quaternion_bool(global::RoR2.CharacterMaster self, global::UnityEngine.Vector3 footPosition, global::UnityEngine.Quaternion rotation, bool wasRevivedMidStage);
        public delegate global::RoR2.CharacterBody hook_Respawn_Vector3_Quaternion_bool(orig_Respawn_Vector3_Quaternion_bool orig, global::RoR2.CharacterMaster self, global::UnityEngine.Vector3 footPosition, global::UnityEngine.Quaternion rotation, bool wasRevivedMidStage);
        public static event hook_Respawn_Vector3_Quaternion_bool Respawn_Vector3_Quaternion_bool;
        /// <summary>
        /// HookGen has no Chain_ members; the composed delegate returns whatever the
        /// last-subscribed hook returns, and that hook may never call orig.
        /// </summary>
        public static orig_Respawn_Vector3_Quaternion_bool Chain_Respawn_Vector3_Quaternion_bool(orig_Respawn_Vector3_Quaternion_bool body)
        {
            if (Respawn_Vector3_Quaternion_bool == null) return body;
            foreach (hook_Respawn_Vector3_Quaternion_bool hook in Respawn_Vector3_Quaternion_bool.GetInvocationList())
            {
                orig_Respawn_Vector3_Quaternion_bool inner = body;
                body = (global::RoR2.CharacterMaster p0, global::UnityEngine.Vector3 p1, global::UnityEngine.Quaternion p2, bool p3) => { return hook(inner, p0, p1, p2, p3); };
            }
            return body;
        }
    }
}
