// Stand-in for the generated hook events of RoR2.MasterCopySpawnCard (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class MasterCopySpawnCard
    {
        public delegate void orig_CopyDataFromMaster(global::RoR2.MasterCopySpawnCard spawnCard, global::RoR2.CharacterMaster srcCharacterMaster, bool copyItems, bool copyEquipment);
        public delegate void hook_CopyDataFromMaster(orig_CopyDataFromMaster orig, global::RoR2.MasterCopySpawnCard spawnCard, global::RoR2.CharacterMaster srcCharacterMaster, bool copyItems, bool copyEquipment);
        /// <summary>
        /// Unlike HookGen's event, adding a handler installs no detour; it runs only inside a
        /// delegate built by Chain_.
        /// </summary>
        public static event hook_CopyDataFromMaster CopyDataFromMaster;
        public static orig_CopyDataFromMaster Chain_CopyDataFromMaster(orig_CopyDataFromMaster body)
        {
            if (CopyDataFromMaster == null) return body;
            foreach (hook_CopyDataFromMaster hook in CopyDataFromMaster.GetInvocationList())
            {
                orig_CopyDataFromMaster inner = body;
                body = (global::RoR2.MasterCopySpawnCard p0, global::RoR2.CharacterMaster p1, bool p2, bool p3) => { hook(inner, p0, p1, p2, p3); };
            }
            return body;
        }
    }
}
