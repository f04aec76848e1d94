// Stand-in for RoR2 (absent here): UISkinDef, the colours and fonts of a UI skin (button, panel and text styles).
using System;
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public partial class UISkinDef : ScriptableObject
    {
        [Serializable]
        public partial struct TextStyle
        {
            public TMP_FontAsset font;
            public float fontSize;
            public TextAlignmentOptions alignment;
            public Color color;
        }

        [Serializable]
        public partial struct ButtonStyle
        {
            public Sprite sprite;
            public Color color;
            public TextStyle interactableTextStyle;
            public TextStyle disabledTextStyle;
            public float recommendedHeight;
        }

        [Serializable]
        public partial struct PanelStyle
        {
            public Sprite sprite;
            public Color color;
        }

        public ButtonStyle buttonStyle = new ButtonStyle
        {
            color = Color.white,
            interactableTextStyle = new TextStyle { color = Color.white, fontSize = 20f },
            disabledTextStyle = new TextStyle { color = Color.gray, fontSize = 20f },
            recommendedHeight = 32f
        };
        public PanelStyle mainPanelStyle = new PanelStyle { color = Color.white };
        public TextStyle bodyTextStyle = new TextStyle { color = Color.white, fontSize = 20f };
        public TextStyle headerTextStyle = new TextStyle { color = Color.white, fontSize = 28f };
    }
}
