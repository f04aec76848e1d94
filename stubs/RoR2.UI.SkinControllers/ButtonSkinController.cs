// Stand-in for RoR2 (absent here): ButtonSkinController, gives a button its skin's colour and, unless told not to, its label's text colour.
using TMPro;
using UnityEngine.UI;

namespace RoR2.UI.SkinControllers
{
    public partial class ButtonSkinController : BaseSkinController
    {
        public bool useRecommendedLabel = true;

        protected override void OnSkinUI()
        {
            Image image = GetComponent<Image>();
            if (image) image.color = skinData.buttonStyle.color;
            if (!useRecommendedLabel) return;
            TextMeshProUGUI label = GetComponentInChildren<TextMeshProUGUI>();
            if (!label) return;
            Button button = GetComponent<Button>();
            label.color = !button || button.interactable ? skinData.buttonStyle.interactableTextStyle.color : skinData.buttonStyle.disabledTextStyle.color;
        }
    }
}
