// Stand-in for the generated hook events of RoR2.GenericPickupController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class GenericPickupController
    {
        public delegate void orig_SendPickupMessage_CharacterMaster_UniquePickup_int(global::RoR2.CharacterMaster master, global::RoR2.UniquePickup pickup, int addedQuantity);
        public delegate void hook_SendPickupMessage_CharacterMaster_UniquePickup_int(orig_SendPickupMessage_CharacterMaster_UniquePickup_int orig, global::RoR2.CharacterMaster master, global::RoR2.UniquePickup pickup, int addedQuantity);
        /// <summary>
        /// Unlike MonoMod HookGen, both events only store their handlers and detour no game method.
        /// </summary>
        public static event hook_SendPickupMessage_CharacterMaster_UniquePickup_int SendPickupMessage_CharacterMaster_UniquePickup_int;
        public static orig_SendPickupMessage_CharacterMaster_UniquePickup_int Chain_SendPickupMessage_CharacterMaster_UniquePickup_int(orig_SendPickupMessage_CharacterMaster_UniquePickup_int body)
        {
            if (SendPickupMessage_CharacterMaster_UniquePickup_int == null) return body;
            foreach (hook_SendPickupMessage_CharacterMaster_UniquePickup_int hook in SendPickupMessage_CharacterMaster_UniquePickup_int.GetInvocationList())
            {
                orig_SendPickupMessage_CharacterMaster_UniquePickup_int inner = body;
                body = (global::RoR2.CharacterMaster p0, global::RoR2.UniquePickup p1, int p2) => { hook(inner, p0, p1, p2); };
            }
            return body;
        }
        public delegate bool orig_BodyHasPickupPermission(global::RoR2.CharacterBody body, global::RoR2.UniquePickup pickupState);
        public delegate bool hook_BodyHasPickupPermission(orig_BodyHasPickupPermission orig, global::RoR2.CharacterBody body, global::RoR2.UniquePickup pickupState);
        public static event hook_BodyHasPickupPermission BodyHasPickupPermission;
        /// <summary>
        /// HookGen has no Chain_ members; the composed delegate's bool comes from the
        /// last-subscribed hook.
        /// </summary>
        public static orig_BodyHasPickupPermission Chain_BodyHasPickupPermission(orig_BodyHasPickupPermission body)
        {
            if (BodyHasPickupPermission == null) return body;
            foreach (hook_BodyHasPickupPermission hook in BodyHasPickupPermission.GetInvocationList())
            {
                orig_BodyHasPickupPermission inner = body;
                body = (global::RoR2.CharacterBody p0, global::RoR2.UniquePickup p1) => { return hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
