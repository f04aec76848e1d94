// Stand-in for RoR2 (absent here): CharacterMasterNotificationQueue, the pickup notifications queued on a master for its HUD.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterMasterNotificationQueue : MonoBehaviour
    {
        public partial struct PushItemNotificationArgs
        {
            public CharacterMaster characterMaster;
            public ItemIndex itemIndex;
            public int count;
        }

        public partial class NotificationInfo
        {
            public object data;
            public float duration;
        }

        public readonly List<NotificationInfo> notifications = new List<NotificationInfo>();

        public static CharacterMasterNotificationQueue GetNotificationQueueForMaster(CharacterMaster master)
        {
            if (!master) return null;
            return master.GetComponent<CharacterMasterNotificationQueue>() ?? master.gameObject.AddComponent<CharacterMasterNotificationQueue>();
        }

        public static void PushItemNotification(PushItemNotificationArgs args)
        {
            ItemDef def = ItemCatalog.GetItemDef(args.itemIndex);
            if (!def || !args.characterMaster) return;
            GetNotificationQueueForMaster(args.characterMaster).notifications.Add(new NotificationInfo { data = def, duration = 6f });
        }

        public static void PushItemNotification(CharacterMaster characterMaster, ItemIndex itemIndex)
            => PushItemNotification(new PushItemNotificationArgs { characterMaster = characterMaster, itemIndex = itemIndex, count = 1 });

        public static void PushPickupNotification(CharacterMaster characterMaster, PickupIndex pickupIndex)
        {
            PickupDef def = PickupCatalog.GetPickupDef(pickupIndex);
            // Only item pickups push a notification here; RoR2 also shows one for equipment.
            if (def != null && def.itemIndex != ItemIndex.None) PushItemNotification(characterMaster, def.itemIndex);
        }
    }
}
