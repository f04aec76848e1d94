// Stand-in for RoR2 (absent here): LevelText, the HUD's level number (holds its text).
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public partial class LevelText : MonoBehaviour
    {
        public TextMeshProUGUI targetText;
        public CharacterBody source;

        private void Update()
        {
            if (targetText && source) targetText.text = "Lv: " + Mathf.FloorToInt(source.level);
        }
    }
}
