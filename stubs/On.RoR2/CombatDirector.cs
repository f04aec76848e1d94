// Stand-in for the generated hook events of RoR2.CombatDirector (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class CombatDirector
    {
        public delegate bool orig_Spawn_SpawnArgs(global::RoR2.CombatDirector self, global::RoR2.CombatDirector.SpawnArgs spawnArgs);
        public delegate bool hook_Spawn_SpawnArgs(orig_Spawn_SpawnArgs orig, global::RoR2.CombatDirector self, global::RoR2.CombatDirector.SpawnArgs spawnArgs);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler and detours no game method.
        /// </summary>
        public static event hook_Spawn_SpawnArgs Spawn_SpawnArgs;
        public static orig_Spawn_SpawnArgs Chain_Spawn_SpawnArgs(orig_Spawn_SpawnArgs body)
        {
            if (Spawn_SpawnArgs == null) return body;
            foreach (hook_Spawn_SpawnArgs hook in Spawn_SpawnArgs.GetInvocationList())
            {
                orig_Spawn_SpawnArgs inner = body;
                body = (global::RoR2.CombatDirector p0, global::RoR2.CombatDirector.SpawnArgs p1) => { return hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
