// Stand-in for RoR2 (absent here): DamageColor, the colour of each DamageColorIndex for damage numbers.
using UnityEngine;

namespace RoR2
{
    public static partial class DamageColor
    {
        public static Color[] colors =
        {
            Color.white, new Color(0.79f, 1f, 0.41f), new Color(0.62f, 0.07f, 0.12f), new Color(0.67f, 1f, 0.41f), new Color(0.51f, 1f, 0.24f),
            new Color(1f, 0.85f, 0.12f), new Color(0.95f, 0.76f, 0.39f), new Color(0.58f, 0.55f, 0.61f), new Color(0.62f, 0.07f, 0.42f),
            new Color(0.94f, 0.35f, 0.86f), new Color(0.5f, 0.76f, 1f), new Color(0.38f, 0.1f, 0.55f),
        };

        public static Color FindColor(DamageColorIndex colorIndex) => On.RoR2.DamageColor.Chain_FindColor(FindColorBody)(colorIndex);

        private static Color FindColorBody(DamageColorIndex colorIndex)
            => (int)colorIndex < colors.Length ? colors[(int)colorIndex] : Color.white;
    }
}
