using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.IO;
using PhainonMod.Core;
using PhainonMod.Modules;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// What Phainon sees of his converted items: his item bar and the tier item counts.
    /// The item bar gets the stacks of his gated items added and marks them as disabled;
    /// the tier count adds OwnCount of every gated item of the tier.
    /// Icons showing a gated disabled item get the converted mark as overlay and a dimmed item image;
    /// other icons get back exactly what the game drew.
    /// </summary>
    internal static class ItemGateViewHooks
    {
        /// <summary>
        /// This is the asset name without an extension. The log lines append ".png".
        /// </summary>
        private const string ConvertedMarkPng = "texPhainonItemConverted";

        /// <summary>The converted mark's alpha: items show through it.</summary>
        internal static float ConvertedMarkAlpha = 0.75f;

        /// <summary>
        /// The factor applied to the converted item's image colour (not its alpha),
        /// so it reads as a dimmed copy of the item.
        /// </summary>
        internal static float ConvertedItemDim = 0.5f;

        /// <summary>The game's overlay sprite, colour and aspect flag plus the item image colour, per icon,
        /// held weakly so destroyed icons drop out.</summary>
        private static readonly ConditionalWeakTable<ItemIcon, VanillaLook> looks = new ConditionalWeakTable<ItemIcon, VanillaLook>();

        /// <summary>
        /// This is the game's look of one icon, kept so that removing the mark puts back exactly
        /// what was drawn.
        /// </summary>
        private sealed class VanillaLook
        {
            internal Sprite sprite;
            internal Color color;
            internal bool preserveAspect;
            internal Color itemColor;
            // Applied state, so an icon is only rewritten when the look or its settings change.
            internal bool applied;
            /// <summary>
            /// These are compared with the current settings, so a changed alpha or dim is applied
            /// on the next update.
            /// </summary>
            internal float appliedAlpha;
            internal float appliedDim;
        }

        /// <summary>
        /// The first captured vanilla look; used for icons that already show the mark when captured.
        /// </summary>
        private static VanillaLook firstVanilla;

        private static Sprite convertedMark;
        private static bool markTried;

        /// <summary>
        /// Each hook has its own try, so one failure leaves the other two working.
        /// </summary>
        internal static void Init()
        {
            var hookedDisplay = false;
            var hookedCount = false;
            var hookedIcon = false;
            try
            {
                On.RoR2.UI.ItemInventoryDisplay.OnInventoryChanged += OnDisplayInventoryChanged;
                hookedDisplay = true;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(ItemGateViewHooks)}: could not hook {nameof(ItemInventoryDisplay)}.{nameof(ItemInventoryDisplay.OnInventoryChanged)}; "
                          + $"converted items stay hidden from Phainon's item bar: {ex}");
            }
            try
            {
                On.RoR2.Inventory.GetTotalItemCountOfTier += OnGetTotalItemCountOfTier;
                hookedCount = true;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(ItemGateViewHooks)}: could not hook {nameof(Inventory)}.{nameof(Inventory.GetTotalItemCountOfTier)}; "
                          + $"tier counts leave out Phainon's converted items: {ex}");
            }
            try
            {
                On.RoR2.UI.ItemInventoryDisplay.UpdateDisplay += OnUpdateDisplay;
                hookedIcon = true;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(ItemGateViewHooks)}: could not hook {nameof(ItemInventoryDisplay)}.{nameof(ItemInventoryDisplay.UpdateDisplay)}; "
                          + $"converted items keep the game's own disabled look: {ex}");
            }
            Log.Info($"{nameof(ItemGateViewHooks)}: registered (item bar {(hookedDisplay ? "on" : "off")}, tier count "
                     + $"{(hookedCount ? "on" : "off")}, converted look {(hookedIcon ? "on" : "off")}).");
        }

        // orig runs first, then the patch.

        private static void OnDisplayInventoryChanged(On.RoR2.UI.ItemInventoryDisplay.orig_OnInventoryChanged orig,
                                                      ItemInventoryDisplay self)
        {
            // Orig runs first so the game's stacks and disabled set are filled before they are
            // changed.
            orig(self);
            if (!self.isActiveAndEnabled)
                return;

            var inventory = self.inventory;
            if (inventory == null || !ItemGate.IsGated(inventory))
                return; // an ordinary player: the game's bar is already the truth

            var stacks = self.itemStacks;
            var disabled = self.disabledItems;
            if (stacks == null || disabled == null)
                return;
            foreach (var index in ItemGate.GatedIndexes)
            {
                var count = ItemGate.OwnCount(inventory, index);
                // A count of 0 leaves the slot alone. The bounds check skips ItemIndex.None (-1)
                // and indexes past the array.
                if (count > 0 && (int)index >= 0 && (int)index < stacks.Length)
                {
                    // This replaces the game's count for that index; it does not add to it.
                    stacks[(int)index] = count;
                    // The icon pass below only restyles icons the game flags as disabled.
                    disabled.Add(index);
                }
            }
        }

        private static void OnUpdateDisplay(On.RoR2.UI.ItemInventoryDisplay.orig_UpdateDisplay orig,
                                            ItemInventoryDisplay self)
        {
            orig(self);
            if (!self || !self.isActiveAndEnabled)
                return;
            var icons = self.itemIcons;
            if (icons == null || icons.Count == 0)
                return;

            // Re-read per pass, so an inventory that stops being gated drops the mark on the next update.
            var inventory = self.inventory;
            var gated = inventory != null && ItemGate.IsGated(inventory);
            // For an ordinary player this never triggers the file load, and the mark is not used
            // anyway, because gated is false.
            var mark = gated ? ConvertedMark() : convertedMark;
            var markAlpha = ConvertedMarkAlpha;
            var dim = ConvertedItemDim;
            for (var i = 0; i < icons.Count; i++)
            {
                var icon = icons[i];
                if (!icon)
                    continue;
                var overlay = icon.disabledImage;
                var art = icon.image;
                if (!overlay || !art)
                    continue;
                var index = icon.itemIndex;
                // All of these must hold. A missing mark file leaves every icon with the game's
                // look.
                var disabledNow = mark && gated && icon._isItemDisabled
                                  && ItemGate.IsGatedIndex(index) && ItemGate.OwnCount(inventory, index) > 0;
                looks.TryGetValue(icon, out var look);
                if (disabledNow)
                {
                    if (look == null)
                    {
                        // The look is captured once per icon, before the first rewrite, so what it
                        // saves is the game's look.
                        look = Capture(icon, overlay, art, mark);
                        looks.Add(icon, look);
                    }
                    // For example, changing ConvertedItemDim from 0.5 to 0.3 rewrites the icon on
                    // the next update.
                    if (!look.applied || look.appliedAlpha != markAlpha || look.appliedDim != dim)
                    {
                        overlay.sprite = mark;
                        overlay.color = new Color(1f, 1f, 1f, markAlpha);
                        overlay.preserveAspect = true;
                        // This reads the captured colour, not art.color, so repeated passes do not
                        // compound the dim (0.5 and then 0.25).
                        var c = look.itemColor;
                        // Only RGB is scaled: white (1, 1, 1, 1) at 0.5 becomes (0.5, 0.5, 0.5,
                        // 1). Keeping the alpha stops the icon from fading out.
                        art.color = new Color(c.r * dim, c.g * dim, c.b * dim, c.a);
                        look.applied = true;
                        look.appliedAlpha = markAlpha;
                        look.appliedDim = dim;
                    }
                }
                else if (look != null && look.applied)
                {
                    // This restores the captured look and clears applied, so a later disable
                    // writes the mark again.
                    overlay.sprite = look.sprite;
                    overlay.color = look.color;
                    overlay.preserveAspect = look.preserveAspect;
                    art.color = look.itemColor;
                    look.applied = false;
                }
            }
        }

        /// <summary>
        /// Captures the game's look of an icon before the mark is applied; the first capture is also
        /// written to the log with its sprite, texture, colours and sizes.
        /// </summary>
        private static VanillaLook Capture(ItemIcon icon, Image overlay, RawImage art, Sprite mark)
        {
            VanillaLook look;
            // An icon already drawing the mark: take the first captured vanilla look instead.
            if (overlay.sprite == mark && firstVanilla != null)
            {
                return new VanillaLook
                {
                    sprite = firstVanilla.sprite,
                    color = firstVanilla.color,
                    preserveAspect = firstVanilla.preserveAspect,
                    itemColor = firstVanilla.itemColor,
                };
            }
            look = new VanillaLook
            {
                sprite = overlay.sprite,
                color = overlay.color,
                preserveAspect = overlay.preserveAspect,
                itemColor = art.color,
            };
            // Only the first capture is logged.
            if (firstVanilla == null)
            {
                firstVanilla = look;
                var overlaySprite = overlay.sprite;
                var texture = overlaySprite ? overlaySprite.texture : null;
                var overlayRect = overlay.rectTransform.rect;
                var iconRect = icon.transform is RectTransform iconTransform ? iconTransform.rect : new Rect();
                Log.Info($"{nameof(ItemGateViewHooks)}: the game's disabled overlay: sprite '{(overlaySprite ? overlaySprite.name : "none")}' "
                         + $"{Px(overlaySprite ? overlaySprite.rect.width : 0f)}x{Px(overlaySprite ? overlaySprite.rect.height : 0f)} px "
                         + $"(texture '{(texture ? texture.name : "none")}' {(texture ? texture.width : 0)}x{(texture ? texture.height : 0)}), "
                         + $"Image colour {Rgba(look.color)}, type {overlay.type}, preserveAspect {look.preserveAspect}, "
                         + $"rect {Px(overlayRect.width)}x{Px(overlayRect.height)}; item image colour {Rgba(look.itemColor)}, "
                         + $"icon rect {Px(iconRect.width)}x{Px(iconRect.height)}.");
            }
            return look;
        }

        /// <summary>The converted mark, loaded once when first needed; null when the file is missing (a
        /// warning then, and the vanilla disabled look is what shows).</summary>
        private static Sprite ConvertedMark()
        {
            // The load is tried only once, so a missing file warns once and is not retried.
            if (markTried)
                return convertedMark;
            markTried = true;
            var path = UiArt.Find(ConvertedMarkPng, out var source);
            Texture2D texture = null;
            string failure;
            if (path == null)
            {
                // The ?? "" is needed because Path.Combine throws on a null path.
                failure = $"not in {Path.Combine(Asset.pluginDirectory ?? "", "ui")}, "
                          + "plugins/ui/ or the plugin folder";
            }
            else
            {
                texture = UiArt.ReadPng(path, ConvertedMarkPng, out failure, true);
            }
            if (!texture)
            {
                Log.Warning($"{nameof(ItemGateViewHooks)}: {ConvertedMarkPng}.png not found ({failure}); converted items keep the game's own disabled look.");
                return null;
            }
            // The sprite covers the whole texture, with its pivot at the centre and 100 pixels per
            // unit. FullRect makes it draw as one quad over the full image.
            convertedMark = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                                          new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect);
            convertedMark.name = ConvertedMarkPng;
            Log.Info($"{nameof(ItemGateViewHooks)}: converted mark <- {ConvertedMarkPng}.png ({source}, {texture.width}x{texture.height}, "
                     + $"{texture.mipmapCount} mip levels, {texture.filterMode}).");
            return convertedMark;
        }

        /// <summary>One decimal at most, for log lines.</summary>
        private static string Px(float value) =>
            value.ToString("0.#", CultureInfo.InvariantCulture);

        /// <summary>Three decimals, for colour lines.</summary>
        private static string Rgba(Color c) =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.000}, {1:0.000}, {2:0.000}, {3:0.000})", c.r, c.g, c.b, c.a);

        private static int OnGetTotalItemCountOfTier(On.RoR2.Inventory.orig_GetTotalItemCountOfTier orig,
                                                     Inventory self, ItemTier itemTier)
        {
            // For example, if the game counts 3 items of the tier and Phainon owns 2 gated ones,
            // this returns 5.
            var count = orig(self, itemTier);
            // Ordinary inventories get the game's count unchanged.
            if (!ItemGate.IsGated(self))
                return count;
            foreach (var index in ItemGate.GatedIndexesOfTier(itemTier))
                count += ItemGate.OwnCount(self, index);
            return count;
        }
    }
}
