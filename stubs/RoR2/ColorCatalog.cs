// Stand-in for RoR2 (absent here): the game's named colours.
using UnityEngine;

namespace RoR2
{
    public static partial class ColorCatalog
    {
        public enum ColorIndex
        {
            None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment, Interactable, Teleporter, Money, Blood, Unaffordable,
            Unlockable, LunarCoin, BossItem, Error, EasyDifficulty, NormalDifficulty, HardDifficulty, Tier1ItemDark, Tier2ItemDark,
            Tier3ItemDark, LunarItemDark, BossItemDark, WIP, Artifact, VoidItem, VoidItemDark, VoidCoin, Count
        }

        private static readonly Color32[] colors =
        {
            new Color32(0, 0, 0, 0), new Color32(255, 255, 255, 255), new Color32(119, 255, 23, 255), new Color32(231, 84, 58, 255),
            new Color32(48, 127, 255, 255), new Color32(255, 128, 0, 255), new Color32(235, 232, 122, 255), new Color32(231, 84, 58, 255),
            new Color32(239, 235, 26, 255), new Color32(206, 0, 23, 255), new Color32(229, 56, 59, 255), new Color32(255, 255, 255, 255),
            new Color32(198, 173, 250, 255), new Color32(255, 235, 4, 255), new Color32(255, 0, 255, 255), new Color32(154, 208, 255, 255),
            new Color32(244, 230, 141, 255), new Color32(247, 154, 86, 255), new Color32(193, 193, 193, 255), new Color32(88, 149, 88, 255),
            new Color32(142, 49, 49, 255), new Color32(76, 103, 167, 255), new Color32(148, 130, 33, 255), new Color32(255, 0, 255, 255),
            new Color32(180, 60, 255, 255), new Color32(237, 127, 205, 255), new Color32(160, 60, 130, 255), new Color32(255, 194, 255, 255),
        };

        public static Color32 GetColor(ColorIndex colorIndex) => colorIndex > 0 && (int)colorIndex < colors.Length ? colors[(int)colorIndex] : colors[0];
        public static string GetColorHexString(ColorIndex colorIndex)
        {
            Color32 c = GetColor(colorIndex);
            // This stub gives eight hex digits with alpha last, while the game's version gives six
            // (RRGGBB) with no alpha.
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }
    }
}
