// Stand-in for RoR2 (absent here): HealthBarStyle, the look (colour, size, sprite) of each segment kind of a health bar.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class HealthBarStyle : ScriptableObject
    {
        [Serializable]
        public partial struct BarStyle
        {
            public bool enabled;
            public Color baseColor;
            public Sprite sprite;
            public Image.Type imageType;
            public Vector2 sizeDelta;
        }

        public BarStyle trailingUnderHealthBarStyle = Style(new Color(0.6f, 0.1f, 0.1f, 1f));
        public BarStyle trailingOverHealthBarStyle = Style(new Color(0.5f, 0.9f, 0.3f, 1f));
        public BarStyle instantHealthBarStyle = Style(new Color(0.8f, 1f, 0.6f, 1f));
        public BarStyle shieldBarStyle = Style(new Color(0.3f, 0.5f, 1f, 1f));
        public BarStyle curseBarStyle = Style(new Color(0.2f, 0.2f, 0.3f, 1f));
        public BarStyle barrierBarStyle = Style(new Color(1f, 0.8f, 0.3f, 1f));
        public BarStyle hullBarStyle = Style(new Color(0.5f, 0.5f, 0.5f, 1f));
        public BarStyle flashBarStyle = Style(Color.white);
        public BarStyle cullBarStyle = Style(Color.white);
        public BarStyle magneticStyle = Style(new Color(0.3f, 0.9f, 1f, 1f));
        public BarStyle ospStyle = Style(Color.white);
        public BarStyle lowHealthOverStyle = Style(Color.white);
        public BarStyle lowHealthUnderStyle = Style(Color.red);
        public BarStyle echoDamageStyle = Style(new Color(0.6f, 0.6f, 0.8f, 1f));
        public BarStyle lunarRuinStyle = Style(new Color(0.3f, 0.5f, 1f, 1f));
        public BarStyle repairingDroneStyle = Style(new Color(0.4f, 0.8f, 0.4f, 1f));
        public BarStyle collectiveEliteStyle = Style(new Color(0.8f, 0.4f, 0.8f, 1f));
        public BarStyle acolyteSacrificeStyle = Style(new Color(0.7f, 0.1f, 0.3f, 1f));
        public BarStyle disabledHealStyle = Style(new Color(0.4f, 0.4f, 0.4f, 1f));
        public BarStyle regainableHealthStyle = Style(new Color(0.8f, 0.8f, 0.8f, 1f));
        public bool flashOnHealthCritical = true;

        private static BarStyle Style(Color color) =>
            new BarStyle { enabled = true, baseColor = color, imageType = Image.Type.Sliced, sizeDelta = new Vector2(0f, 24f) };
    }
}
