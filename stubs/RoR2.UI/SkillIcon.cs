// Stand-in for RoR2 (absent here): SkillIcon, the HUD icon of one skill slot: icon, cooldown, stock and ready state (set as text and flags, drawn by nothing).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class SkillIcon : MonoBehaviour
    {
        public SkillSlot targetSkillSlot;
        public PlayerCharacterMasterController playerCharacterMasterController;
        public GenericSkill targetSkill;
        public Image iconImage;
        public RawImage cooldownRemapPanel;
        public TextMeshProUGUI cooldownText;
        public TextMeshProUGUI stockText;
        public GameObject flashPanelObject;
        public GameObject isReadyPanelObject;
        public bool isReady { get; private set; }

        private void Update()
        {
            if (!targetSkill)
            {
                if (iconImage) iconImage.enabled = false;
                return;
            }
            if (iconImage)
            {
                iconImage.enabled = true;
                iconImage.sprite = targetSkill.icon;
            }
            bool ready = targetSkill.IsReady();
            if (ready && !isReady && flashPanelObject) flashPanelObject.SetActive(true);
            isReady = ready;
            if (isReadyPanelObject) isReadyPanelObject.SetActive(ready);
            if (stockText)
            {
                bool showStock = targetSkill.maxStock > 1;
                stockText.gameObject.SetActive(showStock);
                stockText.text = targetSkill.stock.ToString();
            }
            if (cooldownText)
            {
                float remaining = targetSkill.cooldownRemaining;
                bool cooling = targetSkill.stock < 1 && remaining > 0f;
                cooldownText.gameObject.SetActive(cooling);
                cooldownText.text = Mathf.CeilToInt(remaining).ToString();
            }
        }
    }
}
