// Stand-in for RoR2 (absent here): ItemIcon, one item with its stack count on an ItemInventoryDisplay (holds them).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class ItemIcon : MonoBehaviour
    {
        public RawImage image;
        public Image disabledImage;
        public TextMeshProUGUI stackText;
        public ItemIndex itemIndex { get; private set; } = ItemIndex.None;
        public int itemCount { get; private set; }
        public bool _isItemDisabled;

        internal static ItemIcon StandInCreate(Transform parent)
        {
            GameObject go = new GameObject("ItemIcon", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ItemIcon icon = go.AddComponent<ItemIcon>();
            icon.image = HUD.StandInChild(go.transform, "Image").AddComponent<RawImage>();
            icon.disabledImage = HUD.StandInChild(go.transform, "DisabledImage").AddComponent<Image>();
            icon.disabledImage.enabled = false;
            icon.stackText = HUD.StandInChild(go.transform, "StackText").AddComponent<TextMeshProUGUI>();
            return icon;
        }

        public void SetItemIndex(ItemIndex newItemIndex, int newItemCount, bool isItemDisabled = false)
        {
            itemIndex = newItemIndex;
            itemCount = newItemCount;
            _isItemDisabled = isItemDisabled;
            ItemDef def = ItemCatalog.GetItemDef(newItemIndex);
            if (image && def && def.pickupIconSprite) image.texture = def.pickupIconSprite.texture;
            if (disabledImage) disabledImage.enabled = isItemDisabled;
            if (stackText)
            {
                stackText.enabled = newItemCount > 1;
                stackText.text = "x" + newItemCount;
            }
        }
    }
}
