// Stand-in for the generated hook events of RoR2.GlobalEventManager (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class GlobalEventManager
    {
        public delegate void orig_ProcessHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        public delegate void hook_ProcessHitEnemy(orig_ProcessHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        /// <summary>
        /// Unlike MonoMod HookGen, these events only store their handlers and detour no game
        /// method.
        /// </summary>
        public static event hook_ProcessHitEnemy ProcessHitEnemy;
        /// <summary>
        /// HookGen has no Chain_ members; each handler wraps the previous body, so with hooks A
        /// then B, B runs first and A runs when B calls orig.
        /// </summary>
        public static orig_ProcessHitEnemy Chain_ProcessHitEnemy(orig_ProcessHitEnemy body)
        {
            if (ProcessHitEnemy == null) return body;
            foreach (hook_ProcessHitEnemy hook in ProcessHitEnemy.GetInvocationList())
            {
                orig_ProcessHitEnemy inner = body;
                body = (global::RoR2.GlobalEventManager p0, global::RoR2.DamageInfo p1, global::UnityEngine.GameObject p2) => { hook(inner, p0, p1, p2); };
            }
            return body;
        }
        public delegate void orig_OnHitAllProcess(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject hitObject);
        public delegate void hook_OnHitAllProcess(orig_OnHitAllProcess orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject hitObject);
        public static event hook_OnHitAllProcess OnHitAllProcess;
        public static orig_OnHitAllProcess Chain_OnHitAllProcess(orig_OnHitAllProcess body)
        {
            if (OnHitAllProcess == null) return body;
            foreach (hook_OnHitAllProcess hook in OnHitAllProcess.GetInvocationList())
            {
                orig_OnHitAllProcess inner = body;
                body = (global::RoR2.GlobalEventManager p0, global::RoR2.DamageInfo p1, global::UnityEngine.GameObject p2) => { hook(inner, p0, p1, p2); };
            }
            return body;
        }
        public delegate void orig_OnCharacterHitGroundServer(global::RoR2.GlobalEventManager self, global::RoR2.CharacterBody characterBody, global::RoR2.CharacterMotor.HitGroundInfo hitGroundInfo);
        public delegate void hook_OnCharacterHitGroundServer(orig_OnCharacterHitGroundServer orig, global::RoR2.GlobalEventManager self, global::RoR2.CharacterBody characterBody, global::RoR2.CharacterMotor.HitGroundInfo hitGroundInfo);
        public static event hook_OnCharacterHitGroundServer OnCharacterHitGroundServer;
        public static orig_OnCharacterHitGroundServer Chain_OnCharacterHitGroundServer(orig_OnCharacterHitGroundServer body)
        {
            if (OnCharacterHitGroundServer == null) return body;
            foreach (hook_OnCharacterHitGroundServer hook in OnCharacterHitGroundServer.GetInvocationList())
            {
                orig_OnCharacterHitGroundServer inner = body;
                body = (global::RoR2.GlobalEventManager p0, global::RoR2.CharacterBody p1, global::RoR2.CharacterMotor.HitGroundInfo p2) => { hook(inner, p0, p1, p2); };
            }
            return body;
        }
    }
}
