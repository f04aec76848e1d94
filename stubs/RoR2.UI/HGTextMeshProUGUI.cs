// Stand-in for RoR2 (absent here): HGTextMeshProUGUI, the game's text component, with the font of the current language.
using TMPro;

namespace RoR2.UI
{
    public partial class HGTextMeshProUGUI : TextMeshProUGUI
    {
        public static TMP_FontAsset defaultLanguageFont;
    }
}
