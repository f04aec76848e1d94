// Stand-in for RoR2 (absent here): ButtonSkinController, gives a button its skin's colour and label text style.
using TMPro;
using UnityEngine.UI;

namespace RoR2.UI.SkinControllers
{
    public partial class ButtonSkinController : BaseSkinController
    {
        public bool useRecommendedButtonWidth = true;
        public bool useRecommendedButtonHeight = true;
        public bool useRecommendedImage = true;
        public bool useRecommendedMaterial = true;
        public bool useRecommendedAlignment = true;
        public bool useRecommendedLabel = true;

        protected override void OnSkinUI()
        {
            Image image = GetComponent<Image>();
            if (image && useRecommendedImage)
            {
                if (skinData.buttonStyle.sprite) image.sprite = skinData.buttonStyle.sprite;
                image.color = skinData.buttonStyle.color;
            }
            if (!useRecommendedLabel) return;
            TextMeshProUGUI label = GetComponentInChildren<TextMeshProUGUI>();
            if (!label) return;
            Button button = GetComponent<Button>();
            UISkinDef.TextStyle style = !button || button.interactable ? skinData.buttonStyle.interactableTextStyle : skinData.buttonStyle.disabledTextStyle;
            label.color = style.color;
            if (style.font) label.font = style.font;
            if (style.fontSize > 0f) label.fontSize = style.fontSize;
        }
    }
}
