// Stand-in for RoR2 (absent here): BuffIcon, one buff with its stack count on a BuffDisplay (holds them).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class BuffIcon : MonoBehaviour
    {
        public BuffDef buffDef;
        public int buffCount;
        public Image iconImage;
        public TextMeshProUGUI stackCount;

        public void UpdateIcon()
        {
            if (iconImage) { iconImage.enabled = buffDef; if (buffDef) iconImage.sprite = buffDef.iconSprite; }
            if (stackCount) stackCount.text = buffCount > 1 ? buffCount.ToString() : "";
        }
    }
}
