// Stand-in for RoR2 (absent here): UISkinDef, the colours of a UI skin's buttons and their label text.
using System;
using UnityEngine;

namespace RoR2.UI
{
    public partial class UISkinDef : ScriptableObject
    {
        [Serializable]
        public partial struct TextStyle
        {
            public Color color;
        }

        [Serializable]
        public partial struct ButtonStyle
        {
            public Color color;
            public TextStyle interactableTextStyle;
            public TextStyle disabledTextStyle;
        }

        public ButtonStyle buttonStyle = new ButtonStyle
        {
            color = Color.white,
            interactableTextStyle = new TextStyle { color = Color.white },
            disabledTextStyle = new TextStyle { color = Color.gray }
        };
    }
}
