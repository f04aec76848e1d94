/*
 * Builds and drives a HUD panel that sits on the scoreboard. The panel breaks the targeted body's
 * damage multiplier into item tiers, a clover row, attack speed and a total. Init makes a dormant
 * template. Once an instance finds its HUD, TryMount resolves fonts, builds every part once,
 * reparents the panel under the scoreboard and applies a palette. LateUpdate then picks the
 * palette every frame and runs Refresh at most every quarter second of unscaled time: Refresh lays
 * out the rows top to bottom, sets the panel height, then scales and raises the panel from the
 * measured canvas density, capped so it stays below the lowest visible scoreboard strip. Palettes
 * refit the authored translucent colours so that linear blending looks like the authored sRGB
 * composite, and missing item icons load asynchronously into a cache shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PhainonMod.Core;
using PhainonMod.Modules;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace PhainonMod.Components
{
    /// <summary>
    /// Awake fetches the HudElement and TryMount uses it first to find the HUD, so the attribute
    /// makes sure one exists on the same object.
    /// </summary>
    [RequireComponent(typeof(HudElement))]
    public class ConversionTable : MonoBehaviour
    {
        internal const string ChildLocatorEntry = "BottomLeftCluster";

        /// <summary>
        /// Seconds of unscaled time between content refreshes. A palette change or a finished icon
        /// load cuts the wait to zero.
        /// </summary>
        private const float RefreshInterval = 0.25f;
        private const string Title = "DAMAGE CONVERSION";
        private const float TitleSize = 13.5f;
        private const float TitleTrack = 2.6f;
        private const float TotalTrack = 3f;
        private const float TotalLabelSize = 11.5f;
        private const string CloverName = "57 Leaf Clover";
        private const float ShadowOffset = 0.45f;
        private const float ShadowSoftness = 0.35f;
        /// <summary>
        /// Three 8-bit steps. ForLinearBlending never returns a translucent alpha below this and
        /// reports whenever it had to raise one.
        /// </summary>
        private const float MinLinearAlpha = 3f / 255f;

        private static readonly Color TextShadow = new Color32(3, 5, 12, 170);
        /// <summary>
        /// One underlay material per font asset, shared by every instance and every text that uses
        /// that font.
        /// </summary>
        private static readonly Dictionary<TMP_FontAsset, Material> shadowMaterials = new Dictionary<TMP_FontAsset, Material>();
        /// <summary>
        /// Icons loaded through Addressables, keyed by item index. A null entry means a load was
        /// already started or failed, so IconOf never starts a second one for the same item.
        /// </summary>
        private static readonly Dictionary<ItemIndex, Sprite> icons = new Dictionary<ItemIndex, Sprite>();
        /// <summary>
        /// Scratch buffer for GetWorldCorners. It can be shared because each fill is read at once,
        /// before anything else writes it.
        /// </summary>
        private static readonly Vector3[] worldCorners = new Vector3[4];
        /// <summary>
        /// Raised by every successful icon load. Each instance compares it with iconLoadsSeen to
        /// refresh at once, so a new icon appears on the next frame rather than after the interval.
        /// </summary>
        private static int iconLoads;
        /// <summary>
        /// Makes the alpha refit summary appear once per process, however many tables mount.
        /// </summary>
        private static bool alphasLogged;

        private int iconLoadsSeen;
        private HudElement hudElement;
        private HUD hud;
        private bool mounted;
        private RectTransform rootRect;
        private float nextRefresh;
        private CanvasGroup group;
        private GameObject inspector;
        private ScoreboardController scoreboard;
        /// <summary>
        /// Screen pixels per parent unit from the last measurement, kept only for the scale log.
        /// </summary>
        private float measuredDensity;
        private float appliedScale = 1f;
        private float wantedScale = 1f;
        /// <summary>
        /// Largest scale the scoreboard strips allow; positive infinity when no visible strip was
        /// found. stripBottom holds the strip edge it was computed from.
        /// </summary>
        private float stripLimit = float.PositiveInfinity;
        private float stripBottom = float.PositiveInfinity;

        /// <summary>
        /// Target object last seen. Comparing against it is how TargetBody notices that the HUD
        /// switched bodies.
        /// </summary>
        private GameObject stateBodyObject;
        private CharacterBody stateBody;
        private EntityStateMachine formMachine;
        private readonly PhainonHudState formState = new PhainonHudState();
        /// <summary>
        /// Palette now applied. LateUpdate compares the wanted one against it by reference, which
        /// works because only the two static instances are ever used.
        /// </summary>
        private Palette palette;

        /// <summary>
        /// Per-tier stack totals filled by ProcItemTable.Breakdown. The seven slots line up with
        /// tierRows and held.
        /// </summary>
        private readonly int[] stacks = new int[7];
        /// <summary>
        /// Per-tier lists of item index and stack count, reused on every refresh rather than
        /// reallocated.
        /// </summary>
        private readonly List<KeyValuePair<ItemIndex, int>>[] held = NewHeldLists();

        /// <summary>
        /// Three slots indexed by the PanelFonts.Weight value cast to int, which the mount log
        /// reports as Regular, SemiBold and Bold.
        /// </summary>
        private readonly TMP_FontAsset[] fonts = new TMP_FontAsset[3];
        /// <summary>
        /// True when the panel font was missing and the HUD font stands in. NewText then skips the
        /// shadow material and fakes the weight with bold style.
        /// </summary>
        private readonly bool[] fontFallback = new bool[3];
        /// <summary>
        /// True when PanelFonts reports the weight as synthetic bold; NewText applies bold style to
        /// such fonts for non-Regular weights.
        /// </summary>
        private readonly bool[] fontSynthetic = new bool[3];
        private readonly string[] fontLabels = new string[3];
        /// <summary>
        /// Every sliced image with its density value, so that ScaleSlices can rescale them once the
        /// parent canvas is known.
        /// </summary>
        private readonly List<KeyValuePair<Image, float>> sliced = new List<KeyValuePair<Image, float>>();

        private GameObject content;
        private Image shadow;
        private Image outerGlow;
        private Image fill;
        private Image border;
        private Image headerMark;
        private Image headerDiamondLeft;
        private Image headerDiamondRight;
        private Image headerLineLeft;
        private Image headerLineRight;
        private TextMeshProUGUI title;
        /// <summary>
        /// The header never changes after it is built, so PlaceHeader lays it out once, on the
        /// first refresh that has a body.
        /// </summary>
        private bool headerPlaced;

        private SectionRow itemSection;
        private SectionRow aspdSection;
        private readonly TierRow[] tierRows = new TierRow[7];
        private RectTransform noteRow;
        private TextMeshProUGUI note;
        private RectTransform cloverRow;
        private Tile cloverTile;
        private TextMeshProUGUI cloverName;
        private TextMeshProUGUI cloverText;
        private TextMeshProUGUI cloverPower;
        private Image rule;
        private RectTransform aspdRow;
        private readonly Image[] chevrons = new Image[3];
        private TextMeshProUGUI aspdBonus;
        private TextMeshProUGUI aspdText;
        private TextMeshProUGUI aspdSlows;

        private GameObject totalBlock;
        private Image totalLine;
        private Image totalDiamond;
        private Image totalGlow;
        private Image totalHalo;
        private Image sparkBig;
        private Image sparkSmall;
        private TextMeshProUGUI totalValue;
        private TextMeshProUGUI totalLabel;

        /// <summary>
        /// Dormant prefab made by Init; it stays null when the config switch is off.
        /// </summary>
        internal static GameObject Template { get; private set; }

        internal bool Mounted => mounted;

        /// <summary>
        /// Builds the template only when the config switch is on. With it off Template stays null
        /// and nothing else here runs.
        /// </summary>
        internal static void Init()
        {
            if (!Config.conversionTable.Value)
            {
                Log.Info("Conversion table: off (config HUD / Conversion Table).");
                return;
            }
            Template = CreateTemplate();
            Log.Info("Conversion table: on (shown with the scoreboard).");
        }

        private static GameObject CreateTemplate()
        {
            var holder = new GameObject("PhainonConversionTemplates");
            // The holder is inactive, so the template's own ConversionTable never wakes or runs
            // LateUpdate. DontDestroyOnLoad keeps it across scene loads.
            holder.SetActive(false);
            DontDestroyOnLoad(holder);

            var uiLayer = LayerMask.NameToLayer("UI");
            var container = new GameObject("PhainonConversionTable", typeof(RectTransform))
            {
                layer = uiLayer >= 0 ? uiLayer : 5
            };
            container.transform.SetParent(holder.transform, false);

            var group = container.AddComponent<CanvasGroup>();
            // The group never takes raycasts or input, so the table cannot swallow clicks meant
            // for the scoreboard beneath it.
            group.blocksRaycasts = false;
            group.interactable = false;
            container.AddComponent<HudElement>();
            container.AddComponent<ConversionTable>();
            return container;
        }

        private static List<KeyValuePair<ItemIndex, int>>[] NewHeldLists()
        {
            var lists = new List<KeyValuePair<ItemIndex, int>>[7];
            for (int tier = 0; tier < lists.Length; tier++) lists[tier] = new List<KeyValuePair<ItemIndex, int>>();
            return lists;
        }

        private void Awake()
        {
            // The CanvasGroup may be absent on an instance built some other way; LateUpdate checks
            // it before use.
            hudElement = GetComponent<HudElement>();
            rootRect = (RectTransform)transform;
            group = GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            // A zero deadline makes the first LateUpdate after the object becomes active refresh
            // at once, so the panel never reappears with old numbers.
            nextRefresh = 0f;
        }

        private void LateUpdate()
        {
            // Mounting is retried every frame until a HUD is found. After a successful mount the
            // flag stays set and the retry is skipped.
            if (!mounted && !TryMount()) return;

            // The table fades out while the item inspector is open, rather than being deactivated,
            // so its timers and layout keep running.
            if (group) group.alpha = inspector && inspector.activeInHierarchy ? 0f : 1f;

            // The palette is checked every frame, not on the refresh timer, because the form
            // tracker is advanced with this frame's delta time.
            var wanted = PickPalette();
            if (wanted != palette)
            {
                ApplyPalette(wanted);
                nextRefresh = 0f;
            }

            // An icon finished loading since the last refresh, so refresh now to show it.
            if (iconLoadsSeen != iconLoads) nextRefresh = 0f;

            // Unscaled time keeps the throttle ticking even when the game's time scale is zero.
            if (Time.unscaledTime < nextRefresh) return;
            nextRefresh = Time.unscaledTime + RefreshInterval;
            iconLoadsSeen = iconLoads;
            Refresh();
        }

        /// <summary>
        /// Advances the form tracker for the current target and maps its KhaslanaLook flag to the
        /// Khaslana palette. Any other state, including no body, gives Phainon.
        /// </summary>
        private Palette PickPalette()
        {
            var body = TargetBody();
            formState.Update(body, formMachine, Time.deltaTime);
            return formState.KhaslanaLook ? Palette.Khaslana : Palette.Phainon;
        }

        /// <summary>
        /// Looks up the CharacterBody and the state machine named "Form" only when the HUD's target
        /// object changes. It resets the form tracker at the same moment so no state carries over
        /// from the previous body. Returns null when there is no target or the target has no
        /// CharacterBody.
        /// </summary>
        private CharacterBody TargetBody()
        {
            var targetObject = hud ? hud.targetBodyObject : null;
            if (targetObject != stateBodyObject)
            {
                stateBodyObject = targetObject;
                stateBody = targetObject ? targetObject.GetComponent<CharacterBody>() : null;
                formMachine = targetObject ? EntityStateMachine.FindByCustomName(targetObject, "Form") : null;
                formState.ResetForm();
            }
            return stateBody;
        }

        private bool TryMount()
        {
            // Prefers the HudElement's HUD and otherwise takes the nearest HUD above this object.
            // With neither, mounting waits for a later frame.
            hud = hudElement && hudElement.hud ? hudElement.hud : GetComponentInParent<HUD>();
            if (!hud) return false;

            mounted = true;
            // Fonts must be resolved before Build, because every NewText reads the fonts and
            // fallback arrays.
            ResolveFonts();
            Build();

            if (hud.scoreboardPanel)
            {
                // With worldPositionStays false, the anchor, offset and scale set below are taken
                // in the scoreboard panel's space. As the last sibling, the table draws above the
                // panel's other children.
                transform.SetParent(hud.scoreboardPanel.transform, false);
                transform.SetAsLastSibling();
                // The inspector is looked up by a fixed path. If it is not found the table is
                // simply never faded.
                var inspectPanel = hud.scoreboardPanel.transform.Find(Layout.InspectorPath);
                inspector = inspectPanel ? inspectPanel.gameObject : null;
                // includeInactive finds the controller even while its object is hidden. StripLimit
                // later scans its container for strips.
                scoreboard = hud.scoreboardPanel.GetComponentInChildren<ScoreboardController>(true);
            }
            else
            {
                Log.Warning("Conversion table: hud.scoreboardPanel is missing; the table stays hidden.");
                // Deactivating stops LateUpdate, so no further mount attempts happen. The parts
                // Build made stay in place.
                gameObject.SetActive(false);
                return false;
            }

            // Anchored and pivoted at the bottom centre, so added height and scale grow upward
            // from a fixed bottom edge. The height of 100 is a placeholder that the first refresh
            // replaces.
            rootRect.anchorMin = rootRect.anchorMax = Layout.Anchor;
            rootRect.pivot = Layout.Pivot;
            rootRect.anchoredPosition = Layout.Offset;
            rootRect.localRotation = Quaternion.identity;
            rootRect.localScale = Vector3.one;
            appliedScale = 1f;
            rootRect.sizeDelta = new Vector2(Layout.Width, 100f);

            // Must follow both Build, which filled the sliced list, and the reparenting, because
            // the canvas is found through the new parents.
            var referenceDensity = ScaleSlices();
            // Starts with Phainon colours. LateUpdate swaps them on the next frame if the form
            // tracker wants Khaslana.
            ApplyPalette(Palette.Phainon);

            Log.Info($"Conversion table: mounted under {ParentPath()} (scoreboard " +
                $"{(hud.scoreboardPanel.activeSelf ? "open" : "closed")}), " +
                $"fonts Regular {fontLabels[0]}, SemiBold {fontLabels[1]}, Bold {fontLabels[2]}, " +
                $"canvas reference {referenceDensity:0.#} px/unit, " +
                $"item inspector {(inspector ? "found (hides the table)" : "not found")}, " +
                $"scoreboard strips {(scoreboard && scoreboard.container ? "found (limit the scale)" : "not found (no scale limit)")}.");
            if (!alphasLogged)
            {
                alphasLogged = true;
                Log.Info($"Conversion table: linear-blend alphas (mock->game, /255): {LinearAlphaText()}.");
            }
            // Forces a refresh in the same LateUpdate that mounted the table.
            nextRefresh = 0f;
            return true;
        }

        /// <summary>
        /// The HUD fallback font is TMP's default language font, or failing that the level text's
        /// font, and it may itself be null. Each weight uses its panel font when present; otherwise
        /// it takes the fallback, and the label records which one it got for the mount log.
        /// </summary>
        private void ResolveFonts()
        {
            var hudFont = HGTextMeshProUGUI.defaultLanguageFont;
            if (!hudFont && hud.levelText && hud.levelText.targetText) hudFont = hud.levelText.targetText.font;
            for (int w = 0; w < fonts.Length; w++)
            {
                var panel = PanelFonts.Get((PanelFonts.Weight)w);
                fonts[w] = panel ? panel : hudFont;
                fontFallback[w] = !panel;
                fontSynthetic[w] = panel && PanelFonts.SyntheticBold((PanelFonts.Weight)w);
                fontLabels[w] = panel
                    ? panel.name + (fontSynthetic[w] ? " (synthetic bold)" : "")
                    : "HUD font fallback (" + (hudFont ? hudFont.name : "none") + ")";
            }
        }

        /// <summary>
        /// Sets each sliced image's pixelsPerUnitMultiplier to its density times the canvas
        /// reference pixels per unit, divided by 100. A density of 4 gives 4 on a canvas with
        /// reference 100 and 2 on one with reference 50. Without a canvas the reference is taken as
        /// 100. The reference is returned for the mount log.
        /// </summary>
        private float ScaleSlices()
        {
            var canvas = GetComponentInParent<Canvas>();
            var referenceDensity = canvas ? canvas.referencePixelsPerUnit : 100f;
            foreach (var slice in sliced) slice.Key.pixelsPerUnitMultiplier = slice.Value * referenceDensity / 100f;
            return referenceDensity;
        }

        /// <summary>
        /// Creates every part once, in draw order: later siblings draw on top, so the shadow and
        /// glow sit under the fill and border, and those sit under the header and rows. Rows keep
        /// their local contents here; RefreshContent positions them, shows them and fills them.
        /// </summary>
        private void Build()
        {
            content = NewRect("Panel", transform).gameObject;
            Stretch((RectTransform)content.transform, Vector2.zero, Vector2.zero);
            var parent = content.transform;

            // Soft sprites reach past the panel edge by their blur margin. The shadow is also
            // shifted down by ShadowDrop.
            var shadowMargin = ConversionTableArt.SoftMargin(Layout.ShadowBlur);
            shadow = NewImage("Shadow", parent, ConversionTableArt.Soft(Layout.Radius, Layout.ShadowBlur), 2f);
            Stretch(shadow.rectTransform, new Vector2(-shadowMargin, -shadowMargin - Layout.ShadowDrop), new Vector2(shadowMargin, shadowMargin - Layout.ShadowDrop));

            var glowMargin = ConversionTableArt.SoftMargin(Layout.GlowBlur);
            outerGlow = NewImage("OuterGlow", parent, ConversionTableArt.Soft(Layout.Radius, Layout.GlowBlur), 2f);
            Stretch(outerGlow.rectTransform, new Vector2(-glowMargin, -glowMargin), new Vector2(glowMargin, glowMargin));

            fill = NewImage("Fill", parent, ConversionTableArt.Rounded(Layout.Radius, 0f), 4f);
            Stretch(fill.rectTransform, Vector2.zero, Vector2.zero);
            border = NewImage("Border", parent, ConversionTableArt.Rounded(Layout.Radius, 1f), 4f);
            Stretch(border.rectTransform, Vector2.zero, Vector2.zero);

            headerLineLeft = NewImage("HeaderLineLeft", parent, ConversionTableArt.Fade(), 0f);
            // The left line is a mirrored copy of the right fade. PlaceHeader gives it a centre
            // pivot so the flip keeps it over its intended span.
            headerLineLeft.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
            headerLineRight = NewImage("HeaderLineRight", parent, ConversionTableArt.Fade(), 0f);
            headerDiamondLeft = NewImage("HeaderDiamondLeft", parent, ConversionTableArt.Diamond(), 0f);
            headerDiamondRight = NewImage("HeaderDiamondRight", parent, ConversionTableArt.Diamond(), 0f);
            headerMark = NewArt("HeaderMark", parent, "texPhainonItemConverted");
            title = NewText("Title", parent, PanelFonts.Weight.SemiBold, TitleSize, 'l', TitleTrack);
            title.text = Title;

            itemSection = NewSection("ItemSection", parent, "Item conversion");
            // Seven tier rows, one per slot of stacks and held, named after ProcItemTable's
            // labels.
            for (int tier = 0; tier < tierRows.Length; tier++) tierRows[tier] = NewTierRow("Tier" + ProcItemTable.TierLabels[tier], parent);

            noteRow = NewRect("Note", parent);
            note = NewText("Text", noteRow, PanelFonts.Weight.Regular, 14f, 'l');
            At(note, 50f, 17.5f);

            cloverRow = NewRect("Clover", parent);
            cloverTile = NewTile("Tile", cloverRow, false);
            cloverTile.rect.anchoredPosition = new Vector2(26f, -3f);
            cloverName = NewText("Name", cloverRow, PanelFonts.Weight.SemiBold, 15f, 'l');
            cloverName.text = CloverName;
            At(cloverName, 58f, 20f);
            cloverText = NewText("Text", cloverRow, PanelFonts.Weight.Regular, TitleSize, 'l');
            cloverText.text = "amplifies the tiers above";
            cloverPower = NewText("Power", cloverRow, PanelFonts.Weight.SemiBold, 16f, 'r');
            At(cloverPower, Layout.Right, 20.5f);

            // With no sprite the rule draws as a plain rectangle tinted by the palette's hairline
            // colour.
            rule = NewImage("Rule", parent, null, 0f);

            aspdSection = NewSection("AttackSpeedSection", parent, "Attack speed conversion");

            aspdRow = NewRect("AttackSpeed", parent);
            var chevronSprite = ConversionTableArt.Chevron();
            float chevronOverhang = 3.78f;
            float chevronPitch = 7.02f;
            // Places the group of three chevrons, spaced chevronPitch apart, centred on x 40 of
            // the row.
            float chevronFirstX = 40f - (chevronPitch * 2f + chevronOverhang + 4.5f) / 2f;
            for (int c = 0; c < chevrons.Length; c++)
            {
                chevrons[c] = NewImage($"Chevron{c}", aspdRow, chevronSprite, 0f);
                Box(chevrons[c], chevronFirstX + c * chevronPitch, 8f, 8.28f, 9f);
            }
            aspdBonus = NewText("Bonus", aspdRow, PanelFonts.Weight.SemiBold, 14f, 'l');
            At(aspdBonus, 58f, 17.5f);
            aspdText = NewText("Text", aspdRow, PanelFonts.Weight.Regular, 14f, 'l');
            aspdSlows = NewText("Slows", aspdRow, PanelFonts.Weight.Regular, 13f, 'r');
            aspdSlows.text = "Slows ignored";
            At(aspdSlows, Layout.Right, 17.5f);

            var totalRow = NewRect("Total", parent);
            totalBlock = totalRow.gameObject;
            totalLine = NewImage("Line", totalRow, null, 0f);
            totalDiamond = NewImage("Diamond", totalRow, ConversionTableArt.Diamond(), 0f);
            totalGlow = NewArt("Glow", totalRow, "LightGlow");
            totalHalo = NewArt("Halo", totalRow, "DecoHeadHalo");
            sparkBig = NewArt("SparkBig", totalRow, "SpecialSpCenter1408_Active");
            sparkSmall = NewArt("SparkSmall", totalRow, "SpecialSpCenter1408_Active");
            totalValue = NewText("Value", totalRow, PanelFonts.Weight.Bold, 31f, 'm');
            totalLabel = NewText("Label", totalRow, PanelFonts.Weight.SemiBold, TotalLabelSize, 'm', TotalTrack);
            totalLabel.text = "TOTAL";
        }

        /// <summary>
        /// A section header: a diamond, a label starting at x 32, and a right-aligned value that
        /// ends at Layout.Right and whose text RefreshContent sets.
        /// </summary>
        private SectionRow NewSection(string name, Transform parent, string label)
        {
            var section = new SectionRow();
            section.rect = NewRect(name, parent);
            section.diamond = NewImage("Diamond", section.rect, ConversionTableArt.Diamond(), 0f);
            CentreBox(section.diamond, 21f, 14f, 3.6f);
            section.label = NewText("Label", section.rect, PanelFonts.Weight.SemiBold, 15f, 'l');
            section.label.text = label;
            At(section.label, 32f, 19.5f);
            section.value = NewText("Value", section.rect, PanelFonts.Weight.Bold, 17f, 'r');
            At(section.value, Layout.Right, 20f);
            return section;
        }

        /// <summary>
        /// The quarter-diamond highlight shares the gem's centre and size, so it lies over the tier
        /// gem. Tiles start at Layout.TilesX and step Icon plus IconGap, 28 units, so tile i sits
        /// at 202 + 28i. Only the last tile carries the "+n" text, used when a tier holds more
        /// items than fit.
        /// </summary>
        private TierRow NewTierRow(string name, Transform parent)
        {
            var row = new TierRow();
            row.rect = NewRect(name, parent);
            const float tierDiamond = 6f;
            row.gem = NewImage("Gem", row.rect, ConversionTableArt.Diamond(), 0f);
            CentreBox(row.gem, 38f, 15f, tierDiamond);
            row.gemLight = NewImage("GemLight", row.rect, ConversionTableArt.DiamondQuarter(), 0f);
            CentreBox(row.gemLight, 38f, 15f, tierDiamond);
            row.label = NewText("Label", row.rect, PanelFonts.Weight.SemiBold, 15f, 'l');
            At(row.label, 50f, 20f);
            row.rate = NewText("Rate", row.rect, PanelFonts.Weight.SemiBold, 14f, 'l');
            At(row.rate, 112f, 20f);
            row.tiles = new Tile[8];
            for (int i = 0; i < row.tiles.Length; i++)
            {
                var tile = NewTile("Item" + i, row.rect, i == 7);
                tile.rect.anchoredPosition = new Vector2(Layout.TilesX + i * (Layout.Icon + Layout.IconGap), -3f);
                row.tiles[i] = tile;
            }
            row.factor = NewText("Factor", row.rect, PanelFonts.Weight.SemiBold, 16f, 'r');
            At(row.factor, Layout.Right, 20.5f);
            return row;
        }

        /// <summary>
        /// Fill and outline stretch over the 24-unit square. The icon is inset 1.5 units on each
        /// side, giving 21 units, and stays hidden until ShowItem gives it a sprite. The stack
        /// count is right-aligned near the lower right corner.
        /// </summary>
        private Tile NewTile(string name, Transform parent, bool withMore)
        {
            var tile = new Tile();
            tile.rect = NewRect(name, parent);
            tile.rect.sizeDelta = new Vector2(Layout.Icon, Layout.Icon);

            tile.fill = NewImage("Fill", tile.rect, ConversionTableArt.Rounded(Layout.TileRadius, 0f), 4f);
            Stretch(tile.fill.rectTransform, Vector2.zero, Vector2.zero);
            tile.outline = NewImage("Outline", tile.rect, ConversionTableArt.Rounded(Layout.TileRadius, Layout.TileOutline), 4f);
            Stretch(tile.outline.rectTransform, Vector2.zero, Vector2.zero);

            tile.icon = NewImage("Icon", tile.rect, null, 0f);
            tile.icon.preserveAspect = true;
            tile.icon.enabled = false;
            Box(tile.icon, Layout.IconInset, Layout.IconInset, Layout.Icon - 2f * Layout.IconInset, Layout.Icon - 2f * Layout.IconInset);

            tile.count = NewText("Count", tile.rect, PanelFonts.Weight.Bold, 10.5f, 'r');
            At(tile.count, 22.5f, 22f);

            if (withMore)
            {
                tile.more = NewText("More", tile.rect, PanelFonts.Weight.SemiBold, TotalLabelSize, 'm');
                At(tile.more, 12f, 16.5f);
                tile.more.enabled = false;
            }
            return tile;
        }

        /// <summary>
        /// Every part is anchored and pivoted at its parent's top-left, so anchoredPosition y is
        /// minus the distance down from the top. All the layout helpers take y as a positive
        /// downward distance and negate it.
        /// </summary>
        private RectTransform NewRect(string name, Transform parent)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)) { layer = gameObject.layer }.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;
            rect.localRotation = Quaternion.identity;
            rect.localScale = Vector3.one;
            return rect;
        }

        /// <summary>
        /// Images never take raycasts. Only a positive density together with a real sprite makes a
        /// sliced image and registers it for ScaleSlices; anything else is drawn Simple and left
        /// unscaled.
        /// </summary>
        private Image NewImage(string name, Transform parent, Sprite sprite, float density = 0f)
        {
            var image = NewRect(name, parent).gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            image.sprite = sprite;
            if (density > 0f && sprite)
            {
                image.type = Image.Type.Sliced;
                image.fillCenter = true;
                sliced.Add(new KeyValuePair<Image, float>(image, density));
            }
            else
            {
                image.type = Image.Type.Simple;
            }
            return image;
        }

        private Image NewArt(string name, Transform parent, string art)
        {
            var image = NewImage(name, parent, GaugeArt.Get(art));
            image.enabled = image.sprite;
            return image;
        }

        /// <summary>
        /// The anchor character picks both pivot and alignment: 'r' is right, 'l' is left, anything
        /// else is centred. At's x is therefore the right edge, the left edge or the centre. Rich
        /// text is off, so values show exactly as formatted.
        /// </summary>
        private TextMeshProUGUI NewText(string name, Transform parent, PanelFonts.Weight weight, float size, char anchor, float track = 0f)
        {
            var rect = NewRect(name, parent);
            rect.pivot = new Vector2(anchor == 'r' ? 1f : anchor == 'l' ? 0f : 0.5f, 0.5f);
            rect.sizeDelta = Layout.TextBox;
            var text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            int w = (int)weight;
            if (fonts[w])
            {
                text.font = fonts[w];
                // Fallback fonts keep their own material; only panel fonts get the shared underlay
                // copy.
                var shadowMaterial = fontFallback[w] ? null : ShadowMaterial(fonts[w]);
                if (shadowMaterial) text.fontSharedMaterial = shadowMaterial;
            }
            text.fontSize = size;
            // Bold style fakes the weight only for SemiBold and Bold, and only when the font is a
            // fallback or synthetic bold. Regular always stays normal.
            text.fontStyle = (fontFallback[w] || fontSynthetic[w]) && weight != PanelFonts.Weight.Regular ? FontStyles.Bold : FontStyles.Normal;
            text.enableAutoSizing = false;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.alignment = anchor == 'r' ? TextAlignmentOptions.MidlineRight : anchor == 'l' ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.Midline;
            // Converts tracking from layout units to TMP's em-based spacing: 2.6 units at size
            // 13.5 gives about 19.26.
            text.characterSpacing = track > 0f ? track * 100f / size : 0f;
            text.margin = Vector4.zero;
            text.richText = false;
            text.raycastTarget = false;
            text.color = Color.white;
            text.text = "";
            return text;
        }

        /// <summary>
        /// Cached per font. A cached material that has since been destroyed fails the check and is
        /// rebuilt. Returns null when the font has no material, leaving the text on its default.
        /// The copy turns on the underlay keyword and drops the shadow downward by ShadowOffset,
        /// with no dilation and ShadowSoftness blur.
        /// </summary>
        private static Material ShadowMaterial(TMP_FontAsset font)
        {
            if (shadowMaterials.TryGetValue(font, out var cached) && cached) return cached;
            if (!font.material) return null;

            var material = new Material(font.material)
            {
                name = font.name + " Shadow",
                hideFlags = HideFlags.HideAndDontSave
            };
            material.EnableKeyword(ShaderUtilities.Keyword_Underlay);
            material.SetColor(ShaderUtilities.ID_UnderlayColor, TextShadow);
            material.SetFloat(ShaderUtilities.ID_UnderlayOffsetX, 0f);
            material.SetFloat(ShaderUtilities.ID_UnderlayOffsetY, -ShadowOffset);
            material.SetFloat(ShaderUtilities.ID_UnderlayDilate, 0f);
            material.SetFloat(ShaderUtilities.ID_UnderlaySoftness, ShadowSoftness);
            shadowMaterials[font] = material;
            return material;
        }

        /// <summary>
        /// x is the edge or centre chosen by the text's pivot. baseline is a distance down from the
        /// parent's top, applied to the vertically centred pivot.
        /// </summary>
        private static void At(TextMeshProUGUI text, float x, float baseline)
        {
            text.rectTransform.anchoredPosition = new Vector2(x, -baseline);
        }

        /// <summary>
        /// Places a graphic by its top-left corner, with y measured downward.
        /// </summary>
        private static void Box(Graphic graphic, float x, float y, float width, float height)
        {
            var rect = graphic.rectTransform;
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Places a graphic by its centre, with y measured downward.
        /// </summary>
        private static void Centre(Graphic graphic, float cx, float cy, float width, float height)
        {
            var rect = graphic.rectTransform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(cx, -cy);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// r is half the side: r 3.6 gives a square 7.2 units wide.
        /// </summary>
        private static void CentreBox(Graphic graphic, float cx, float cy, float r)
        {
            Centre(graphic, cx, cy, 2f * r, 2f * r);
        }

        /// <summary>
        /// Sizes art to the given height and keeps the sprite's aspect, so a 200 by 100 sprite at
        /// height 12 becomes 24 by 12. With no sprite the image is left untouched.
        /// </summary>
        private static void ArtByHeight(Image image, float cx, float cy, float height)
        {
            if (!image.sprite) return;
            var art = image.sprite.rect;
            Centre(image, cx, cy, height * art.width / art.height, height);
        }

        /// <summary>
        /// Fills the parent's rect, inset or outset by the offsets: negative min and positive max
        /// push it outward.
        /// </summary>
        private static void Stretch(RectTransform rect, Vector2 offsetMin, Vector2 offsetMax)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = offsetMin;
            rect.offsetMax = offsetMax;
            rect.localRotation = Quaternion.identity;
            rect.localScale = Vector3.one;
        }

        /// <summary>
        /// Toggles only when the state differs, so the periodic refresh makes no needless SetActive
        /// calls.
        /// </summary>
        private static void Show(Component part, bool on)
        {
            if (part.gameObject.activeSelf != on) part.gameObject.SetActive(on);
        }

        /// <summary>
        /// Skips the assignment when the text is unchanged, so periodic refreshes leave steady
        /// values alone.
        /// </summary>
        private static void SetText(TextMeshProUGUI text, string value)
        {
            if (text.text != value) text.text = value;
        }

        private static Color WithAlpha(Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }

        /// <summary>
        /// Standard sRGB decoding: 0.5 decodes to about 0.214.
        /// </summary>
        private static float SrgbToLinear(float v)
        {
            return v <= 0.04045f
                ? v / 12.92f
                : Mathf.Pow((v + 0.055f) / 1.055f, 2.4f);
        }

        /// <summary>
        /// The game's UI shaders alpha-blend linearly; the mock's CSS blends
        /// its colours in gamma sRGB. Returns the alpha giving a linear blend
        /// nearest to the authored composite over that background (c in 0..1
        /// space), for the colour unchanged. floored reports when that drops below
        /// three 8-bit steps (3/255), where broad translucent fills posterise.
        /// </summary>
        internal static Color ForLinearBlending(Color c, Color background, out bool floored)
        {
            floored = false;
            if (c.a <= 0f || c.a >= 1f) return c;

            // Per channel, a linear blend at alpha a gives background plus a times delta. The
            // alpha that minimises the squared error against the composite across the three
            // channels is the sum of (composite − background) × delta over the sum of delta
            // squared. Example: white at alpha 0.5 over black composites to sRGB 0.5, which is
            // linear 0.214; delta is 1, so alpha ≈ 0.214, about 55/255.
            float numerator = 0f, denominator = 0f;
            for (int channel = 0; channel < 3; channel++)
            {
                float backgroundLinear = SrgbToLinear(background[channel]);
                float delta = SrgbToLinear(c[channel]) - backgroundLinear;
                float compositeLinear = SrgbToLinear(c.a * c[channel] + (1f - c.a) * background[channel]);
                numerator += (compositeLinear - backgroundLinear) * delta;
                denominator += delta * delta;
            }
            // When the colour matches the background in every channel, alpha changes nothing, so
            // the colour is returned as it is.
            if (denominator < 1e-8f) return c;

            float alpha = Mathf.Clamp01(numerator / denominator);
            if (alpha < MinLinearAlpha)
            {
                alpha = MinLinearAlpha;
                floored = true;
            }
            return new Color(c.r, c.g, c.b, alpha);
        }

        internal static Color ForLinearBlending(Color c, Color background)
        {
            return ForLinearBlending(c, background, out _);
        }

        /// <summary>
        /// Builds the one-time log line. For each palette it gives the alpha summary plus the tile
        /// outline alpha refitted over that palette's converted fill, using the tier 0 and tier 2
        /// colours.
        /// </summary>
        private static string LinearAlphaText()
        {
            string Outline(int tier, Palette p)
            {
                return Mathf.RoundToInt(ForLinearBlending(WithAlpha(TierColour(tier), Palette.TileOutlineAlpha / 255f), p.fill).a * 255f)
                    .ToString(CultureInfo.InvariantCulture);
            }
            string Line(Palette p) => $"{p.name}: {p.AlphaSummary()}; tile outline {Palette.TileOutlineAlpha}->{Outline(0, p)} white, ->{Outline(2, p)} red";
            return Line(Palette.Phainon) + " | " + Line(Palette.Khaslana);
        }

        /// <summary>
        /// Sets only palette-driven colours. Tier gems, tier labels and tiles are coloured per
        /// refresh in FillTier and ShowItem, which read the current palette then; that is why
        /// LateUpdate refreshes at once after a palette change. The halo and sparks use fixed white
        /// tints whatever the palette.
        /// </summary>
        private void ApplyPalette(Palette p)
        {
            palette = p;
            shadow.color = p.shadow;
            outerGlow.color = p.outerGlow;
            // Disabled when its alpha is zero, as with the Phainon palette's outer glow.
            outerGlow.enabled = p.outerGlow.a > 0f;
            fill.color = p.fill;
            border.color = p.border;

            title.color = p.gold;
            headerDiamondLeft.color = headerDiamondRight.color = p.accent;
            headerLineLeft.color = headerLineRight.color = p.accentLine;

            foreach (var section in new[] { itemSection, aspdSection })
            {
                section.diamond.color = p.gold;
                section.label.color = p.white;
                section.value.color = p.white;
            }
            foreach (var row in tierRows)
            {
                row.gemLight.color = p.gemLight;
                row.rate.color = p.soft;
                row.factor.color = p.value;
            }
            note.color = p.label;
            cloverName.color = p.white;
            cloverText.color = p.label;
            cloverPower.color = p.value;
            rule.color = p.hair;
            for (int c = 0; c < chevrons.Length; c++) chevrons[c].color = p.chevrons[c];
            aspdBonus.color = p.white;
            aspdText.color = p.soft;
            aspdSlows.color = p.label;

            totalLine.color = p.hairGold;
            totalDiamond.color = p.accent;
            totalGlow.color = p.glow;
            totalHalo.color = new Color(1f, 1f, 1f, 0.95f);
            sparkBig.color = new Color(1f, 1f, 1f, 0.9f);
            sparkSmall.color = new Color(1f, 1f, 1f, 0.75f);
            totalValue.color = p.goldBright;
            totalLabel.color = p.gold;
        }

        private void Refresh()
        {
            // Content must come first, because StripLimit reads the panel height that
            // RefreshContent has just set.
            RefreshContent();
            UpdateScale();
        }

        private void UpdateScale()
        {
            var parentRect = transform.parent as RectTransform;
            if (!parentRect || parentRect.rect.height <= 0f) return;

            var canvas = parentRect.GetComponentInParent<Canvas>();
            if (canvas) canvas = canvas.rootCanvas;
            var eventCamera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;

            // World corners 0 and 1 are the parent's bottom-left and top-left. Their screen-space
            // gap divided by the parent's height gives screen pixels per parent unit. Overlay
            // canvases project with no camera.
            parentRect.GetWorldCorners(worldCorners);
            float density = Mathf.Abs(RectTransformUtility.WorldToScreenPoint(eventCamera, worldCorners[1]).y
                - RectTransformUtility.WorldToScreenPoint(eventCamera, worldCorners[0]).y) / parentRect.rect.height;
            // Skips a zero, negative, NaN or infinite measurement, which can happen while the
            // canvas is not laid out yet.
            if (!(density > 0f) || float.IsInfinity(density)) return;

            measuredDensity = density;
            // Density 1.2 gives 1.11; density 1 gives 1.33, capped to 1.25; density 2 gives 1,
            // because the table never shrinks below its stock size.
            wantedScale = Mathf.Clamp(Layout.ReferenceDensity / density, 1f, Layout.MaxScale);
            stripLimit = StripLimit(parentRect);
            // The strip limit can lower the wanted scale but never takes it below 1.
            float scale = Mathf.Max(1f, Mathf.Min(wantedScale, stripLimit));
            // A scale within one step of 1 snaps to 1. A change within one step of the applied
            // scale is ignored, so tiny density jitter does not rescale the panel each refresh.
            if (scale - 1f <= Layout.ScaleStep) scale = 1f;
            if (Mathf.Abs(scale - appliedScale) <= Layout.ScaleStep) return;

            float from = appliedScale;
            appliedScale = scale;
            rootRect.localScale = new Vector3(scale, scale, 1f);
            // The table rises with its scale, so the larger panel moves up from its stock place.
            rootRect.anchoredPosition = new Vector2(Layout.Offset.x, Layout.Offset.y + Raise(scale));
            Log.Info($"Conversion table: scale {from:0.00} -> {scale:0.00} ({ScaleText()}).");
        }

        /// <summary>
        /// How far the scaled table rises above its stock place: 28 units at the size cap.
        /// </summary>
        private static float Raise(float scale)
        {
            // Linear from 0 at scale 1. With MaxScale 1.25, scale 1.1 raises 28 × 0.1 / 0.25 =
            // 11.2 units.
            return Layout.RaiseAtMax * (scale - 1f) / (Layout.MaxScale - 1f);
        }

        /// <summary>
        /// The largest scale that keeps the raised table's top edge at least
        /// StripGap below the bottom of the lowest visible scoreboard strip.
        /// </summary>
        private float StripLimit(RectTransform parentRect)
        {
            stripBottom = float.PositiveInfinity;
            var container = scoreboard ? scoreboard.container : null;
            if (!container) return float.PositiveInfinity;

            // Walks the active children of the scoreboard container that carry a ScoreboardStrip
            // and keeps the lowest bottom edge in the parent's local space; corners 0 and 3 are
            // the bottom pair. If none qualify the limit is infinite.
            for (int c = 0; c < container.childCount; c++)
            {
                var child = container.GetChild(c) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                if (!child.GetComponent<ScoreboardStrip>()) continue;
                child.GetWorldCorners(worldCorners);
                stripBottom = Mathf.Min(stripBottom,
                    parentRect.InverseTransformPoint(worldCorners[0]).y,
                    parentRect.InverseTransformPoint(worldCorners[3]).y);
            }
            if (float.IsPositiveInfinity(stripBottom)) return float.PositiveInfinity;

            // At scale s the table's bottom sits at parent yMin + Offset.y + raised × (s − 1), and
            // its top adds height × s. raised is 28 / 0.25 = 112 units of rise per unit of scale.
            // Requiring top ≤ stripBottom − StripGap and solving for s gives this formula.
            // Example: yMin −540, strip bottom 300 and height 400 give (300 − 12 + 540 + 60 + 112)
            // / (112 + 400) ≈ 1.95, which is above MaxScale and so changes nothing.
            const float raised = Layout.RaiseAtMax / (Layout.MaxScale - 1f);
            return (stripBottom - Layout.StripGap - parentRect.rect.yMin
                    - Layout.Offset.y + raised) / (raised + rootRect.sizeDelta.y);
        }

        private string ScaleText()
        {
            // Text for the scale log only. It notes when the strip limit pulled the scale below
            // what density asked for.
            string bounds = float.IsPositiveInfinity(stripLimit)
                ? "no strip limit (no visible strips found)"
                : $"strip limit {stripLimit:0.00} (lowest strip bottom {stripBottom:0} units in the parent)"
                + (wantedScale > 1f && stripLimit < wantedScale ? $", reduced from {wantedScale:0.00} by it" : ", not reducing it");
            return $"{measuredDensity:0.###} px per HUD unit, density scale {wantedScale:0.00}, {bounds}";
        }

        private void RefreshContent()
        {
            // With no PhainonBodyBehaviour on the target, all content is hidden while the root
            // keeps its last size. Otherwise y runs down from the panel top in layout units. Each
            // shown row is placed at y and then y grows by the row's height; the final y plus
            // Bottom becomes the panel height.
            var body = TargetBody();
            var script = body ? body.GetComponent<PhainonBodyBehaviour>() : null;
            if (!script)
            {
                content.SetActive(false);
                return;
            }
            content.SetActive(true);
            PlaceHeader();

            var snapshot = script.conversion;
            // Rows start below the top margin and the header: 10 + 32 = 42 units.
            const float top = Layout.Top + Layout.HeaderHeight;
            float y = top;

            if (!snapshot.valid)
            {
                // No computed state yet (first frame of a body); show the empty state
                // rather than a zeroed table.
                Show(itemSection.rect, false);
                foreach (var row in tierRows) Show(row.rect, false);
                Show(cloverRow, false);
                Show(rule, false);
                Show(aspdSection.rect, false);
                Show(aspdRow, false);
                totalBlock.SetActive(false);

                Show(noteRow, true);
                noteRow.anchoredPosition = new Vector2(0f, -y);
                SetText(note, "Waiting for stats...");
                y += Layout.NoteRow;
                rootRect.sizeDelta = new Vector2(Layout.Width, y + Layout.Bottom);
                return;
            }

            var inventory = body.inventory;
            // Fills stacks and held from this inventory; the tier loops below read both.
            ProcItemTable.Breakdown(inventory, stacks, held);

            int tiersUsed = 0;
            float itemProduct = 1f;
            // Product of the per-tier factors for tiers that hold items, used only to compute the
            // clover factor. The item multiplier shown comes from the snapshot, not from this
            // product.
            for (int tier = 0; tier < stacks.Length; tier++)
            {
                if (stacks[tier] <= 0) continue;
                tiersUsed++;
                itemProduct *= ProcItemTable.Factor(stacks[tier], ProcItemTable.TierRate(tier, inventory));
            }
            float clover = ProcItemTable.CloverFactor(itemProduct, ProcItemTable.CloverPower(inventory));
            // The clover row appears only for a factor above 1.0005 and only when at least one
            // tier holds items for it to amplify.
            bool cloverRunning = clover > 1.0005f && tiersUsed > 0;

            // More than five rows, counting tiers plus the clover, switch to the 26-unit pitch.
            // iconGap then becomes (26 − 30) / 2 = −2, which lifts each row 2 units so its 30-unit
            // contents stay centred in the tighter pitch; at the normal pitch it is 0.
            float rowPitch = tiersUsed + (cloverRunning ? 1 : 0) > Layout.CompactAbove
                ? Layout.CompactRow : Layout.TierRow;
            float iconGap = (rowPitch - Layout.TierRow) / 2f;

            Show(itemSection.rect, true);
            itemSection.rect.anchoredPosition = new Vector2(0f, -y);
            SetText(itemSection.value, Mult(snapshot.itemMultiplier));
            y += Layout.SectionRow;

            for (int tier = 0; tier < tierRows.Length; tier++)
            {
                var row = tierRows[tier];
                // Empty tiers are hidden and take no space, so the shown rows close up.
                if (stacks[tier] <= 0) { Show(row.rect, false); continue; }
                Show(row.rect, true);
                row.rect.anchoredPosition = new Vector2(0f, -(y + iconGap));
                FillTier(row, tier, inventory);
                y += rowPitch;
            }

            // The note row replaces the tier rows only when no tier holds any items.
            Show(noteRow, tiersUsed == 0);
            if (tiersUsed == 0)
            {
                noteRow.anchoredPosition = new Vector2(0f, -y);
                SetText(note, "No converted items");
                y += Layout.NoteRow;
            }

            Show(cloverRow, cloverRunning);
            if (cloverRunning)
            {
                cloverRow.anchoredPosition = new Vector2(0f, -(y + iconGap));
                FillClover(clover);
                y += rowPitch;
            }

            Show(rule, true);
            // A 1-unit hairline centred in the 12-unit rule row, running from Pad to Layout.Right.
            Box(rule, Layout.Pad, y + Layout.RuleRow / 2f - 0.5f, Layout.Right - Layout.Pad, 1f);
            y += Layout.RuleRow;

            Show(aspdSection.rect, true);
            aspdSection.rect.anchoredPosition = new Vector2(0f, -y);
            SetText(aspdSection.value, Mult(snapshot.attackSpeedMultiplier));
            y += Layout.SectionRow;

            Show(aspdRow, true);
            aspdRow.anchoredPosition = new Vector2(0f, -y);
            string bonus = Signed(snapshot.attackSpeedBonus);
            SetText(aspdBonus, bonus);
            // The explanation starts 5 units after the measured width of the bonus text, so it
            // follows a bonus of any length.
            At(aspdText, 58f + aspdBonus.GetPreferredValues(bonus).x + 5f, 17.5f);
            // A rate within 0.001 of 1 gets the short wording. A rate of 0.5 reads "attack speed ×
            // 50% becomes damage".
            SetText(aspdText, Mathf.Abs(snapshot.attackSpeedRate - 1f) > 0.001f
                ? "attack speed × " + Pct(snapshot.attackSpeedRate) + " becomes damage"
                : "attack speed becomes damage");
            // The "Slows ignored" note shows when the snapshot reports a penalty below 0.999 or a
            // slow that was ignored.
            aspdSlows.enabled = snapshot.attackSpeedPenalty < 0.999f || snapshot.attackSpeedSlowIgnored;
            y += Layout.AspdRow;

            float height = y + Layout.Bottom;
            totalBlock.SetActive(true);
            // The total block spans from the top of the rows down to the content bottom, beside
            // all the rows.
            PlaceTotal(top, height - Layout.Bottom);
            // Item multiplier times attack speed multiplier: 1.40 and 1.25 show as "×1.75".
            SetText(totalValue, Mult(snapshot.itemMultiplier * snapshot.attackSpeedMultiplier));

            rootRect.sizeDelta = new Vector2(Layout.Width, height);
        }

        /// <summary>
        /// Colours the gem and label with the tier colour. The rate reads stacks × rate, such as "3
        /// × 12.5%", and the factor comes from ProcItemTable.Factor. Up to eight items fill all
        /// eight tiles; with more, seven icons show and the last tile reads "+n", so ten items give
        /// seven icons and "+3". Unused tiles are hidden.
        /// </summary>
        private void FillTier(TierRow row, int tier, Inventory inventory)
        {
            float rate = ProcItemTable.TierRate(tier, inventory);
            var colour = TierColour(tier);
            row.gem.color = colour;
            row.label.color = colour;
            SetText(row.label, ProcItemTable.TierLabels[tier]);
            SetText(row.rate, stacks[tier].ToString(CultureInfo.InvariantCulture) + " × " + Pct(rate));
            SetText(row.factor, Mult(ProcItemTable.Factor(stacks[tier], rate)));

            var items = held[tier];
            int shown = items.Count <= Layout.MaxIcons ? items.Count : Layout.MaxIcons - 1;
            for (int i = 0; i < row.tiles.Length; i++)
            {
                var tile = row.tiles[i];
                if (i < shown)
                {
                    var def = ItemCatalog.GetItemDef(items[i].Key);
                    ShowItem(tile, IconOf(def), items[i].Value, colour);
                }
                else if (i == Layout.MaxIcons - 1 && items.Count > Layout.MaxIcons)
                {
                    ShowMore(tile, items.Count - shown);
                }
                else
                {
                    Show(tile.rect, false);
                }
            }
        }

        /// <summary>
        /// The clover tile takes the clover item's tier colour, or white when the item or tier
        /// definition is missing. The description starts 10 units after the measured clover name.
        /// </summary>
        private void FillClover(float factor)
        {
            var def = RoR2Content.Items.Clover;
            var tierDef = def ? ItemTierCatalog.GetItemTierDef(def.tier) : null;
            var colour = tierDef ? (Color)ColorCatalog.GetColor(tierDef.colorIndex) : Color.white;
            ShowItem(cloverTile, IconOf(def), 1, colour);
            float nameWidth = cloverName.GetPreferredValues(CloverName).x;
            At(cloverText, 58f + nameWidth + 10f, 20f);
            SetText(cloverPower, Mult(factor));
        }

        /// <summary>
        /// Prefers the definition's own icon. Otherwise it starts one Addressables load per item
        /// index and returns null for now. The completion callback stores the sprite and raises
        /// iconLoads, which makes every table refresh and find the sprite in the cache. A failed
        /// load is logged at trace level and leaves the null entry, so it is never retried.
        /// </summary>
        private static Sprite IconOf(ItemDef def)
        {
            if (!def) return null;
            var sprite = def.GetIcon();
            if (sprite) return sprite;

            var index = def.itemIndex;
            if (icons.TryGetValue(index, out sprite)) return sprite;
            icons[index] = null; // already asked; would otherwise re-load every refresh

            var reference = def.GetIconReference();
            if (reference == null || !reference.RuntimeKeyIsValid()) return null;
            try
            {
                var handle = Addressables.LoadAssetAsync<Sprite>(reference.RuntimeKey);
                handle.Completed += op =>
                {
                    if (op.Status == AsyncOperationStatus.Succeeded && op.Result)
                    {
                        icons[index] = op.Result;
                        iconLoads++;
                    }
                    else
                    {
                        Log.Trace($"Conversion table: no icon for {def.name} ({op.Status}).");
                    }
                };
            }
            catch (Exception e)
            {
                Log.Trace($"Conversion table: icon of {def.name} not loaded ({e.GetType().Name}: {e.Message}).");
            }
            // Reads the cache rather than returning null, so a sprite stored while the callback
            // was being attached is used at once.
            return icons[index];
        }

        /// <summary>
        /// The tile fill comes from the palette. The outline is the tier colour at
        /// TileOutlineAlpha, refitted on each call over the palette's converted fill. A count shows
        /// only for stacks above 1, and any "+n" text is hidden.
        /// </summary>
        private void ShowItem(Tile tile, Sprite icon, int count, Color tierColour)
        {
            Show(tile.rect, true);
            tile.fill.color = palette.tileFill;
            tile.outline.color = ForLinearBlending(WithAlpha(tierColour, Palette.TileOutlineAlpha / 255f), palette.fill);
            tile.icon.sprite = icon;
            tile.icon.enabled = icon;
            tile.count.color = palette.white;
            SetText(tile.count, count > 1 ? count.ToString(CultureInfo.InvariantCulture) : "");
            if (tile.more) tile.more.enabled = false;
        }

        /// <summary>
        /// Only tile 7 is ever passed here, and it is the only tile built with the "+n" text.
        /// </summary>
        private void ShowMore(Tile tile, int more)
        {
            Show(tile.rect, true);
            tile.fill.color = palette.moreFill;
            tile.outline.color = palette.moreOutline;
            tile.icon.enabled = false;
            SetText(tile.count, "");
            tile.more.enabled = true;
            tile.more.color = palette.label;
            SetText(tile.more, "+" + more.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Centres the mark and the title as one group across the panel width. The title is
        /// measured with spacing off; TitleTrack is then added for each gap between its 17
        /// characters (16 × 2.6 = 41.6 units), and the spacing is restored. The diamonds sit 12
        /// units outside the group, and the lines run from Pad to 15 units short of it.
        /// </summary>
        private void PlaceHeader()
        {
            if (headerPlaced) return;
            headerPlaced = true;

            const float markHeight = 22f;
            const float markGap = 6f;
            const float diamondGap = 12f;
            const float lineGap = 15f;
            const float baseline = 26f;

            title.characterSpacing = 0f;
            float titleWidth = title.GetPreferredValues(Title).x + TitleTrack * (Title.Length - 1);
            title.characterSpacing = TitleTrack * 100f / TitleSize;
            float totalWidth = markHeight + markGap + titleWidth;
            float left = Layout.Width / 2f - totalWidth / 2f;

            ArtByHeight(headerMark, left + markHeight / 2f, baseline - 1f, markHeight);
            At(title, left + markHeight + markGap, baseline + 4.5f);
            CentreBox(headerDiamondLeft, left - diamondGap, baseline, 2.6f);
            CentreBox(headerDiamondRight, left + totalWidth + diamondGap, baseline, 2.6f);
            Box(headerLineLeft, Layout.Pad, baseline - 0.5f, left - lineGap - Layout.Pad, 1f);
            // A centre pivot under the mirrored scale keeps the flipped left line over the same
            // span that Box gave it.
            headerLineLeft.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            headerLineLeft.rectTransform.anchoredPosition = new Vector2((Layout.Pad + left - lineGap) / 2f, -baseline);
            Box(headerLineRight, left + totalWidth + lineGap, baseline - 0.5f, Layout.Width - Layout.Pad - (left + totalWidth + lineGap), 1f);
        }

        /// <summary>
        /// The medallion size is the available height minus 74, clamped to 46..88. The block of
        /// medallion, an 8-unit gap and the two text lines (24 and 20) is centred vertically in
        /// y0..y1. Example: 200 available gives size 88, block 140 and top at y0 + 30. A divider
        /// runs at LeftWidth with a diamond at its middle, and the number column is 78 units to its
        /// right.
        /// </summary>
        private void PlaceTotal(float y0, float y1)
        {
            float center = Layout.LeftWidth;
            float numberX = center + 78f;
            float available = y1 - y0;
            float size = Mathf.Clamp(available - 74f, 46f, 88f);
            float block = size + 8f + 24f + 20f;
            float top = y0 + (available - block) / 2f;
            float medallionY = top + size / 2f;

            Box(totalLine, center - 0.5f, y0 + 2f, 1f, available - 4f);
            CentreBox(totalDiamond, center, (y0 + y1) / 2f, 3f);
            ArtByHeight(totalGlow, numberX, medallionY + 4f, size * 1.45f);
            ArtByHeight(totalHalo, numberX + 2f, medallionY, size);
            ArtByHeight(sparkBig, center + 22f, top + 8f, 12f);
            ArtByHeight(sparkSmall, center + Layout.SideWidth - 22f, top + size - 6f, 8f);
            At(totalValue, numberX, top + size + 8f + 24f);
            At(totalLabel, numberX, top + size + 8f + 24f + 19f);
        }

        /// <summary>
        /// Tier 6 uses GodTierDef's colour when it has one that is either BossItemDark itself or a
        /// colour whose hex differs from BossItemDark's. Every other case looks up the tier in
        /// ProcItemTable.TierColours and uses that tier definition's catalog colour, or white when
        /// the definition is missing.
        /// </summary>
        private static Color TierColour(int tier)
        {
            if (tier == 6)
            {
                var godTier = ProcItemTable.GodTierDef;
                if (godTier && godTier.colorIndex != ColorCatalog.ColorIndex.None)
                {
                    var override_ = ColorCatalog.GetColorHexString(godTier.colorIndex);
                    if (godTier.colorIndex == ColorCatalog.ColorIndex.BossItemDark
                        || override_ != ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.BossItemDark))
                        return ColorCatalog.GetColor(godTier.colorIndex);
                }
            }
            var def = ItemTierCatalog.GetItemTierDef(ProcItemTable.TierColours[tier]);
            return def ? (Color)ColorCatalog.GetColor(def.colorIndex) : Color.white;
        }

        private static string Num(float value)
        {
            // Up to two decimals with trailing zeros dropped, and always a point whatever the
            // locale: 12.50 prints as "12.5".
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>Multipliers always show two places ("×1.40").</summary>
        private static string Mult(float value)
        {
            return "×" + value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string Pct(float fraction)
        {
            // Takes a fraction: 0.125 becomes "12.5%".
            return Num(fraction * 100f) + "%";
        }

        private static string Signed(float fraction)
        {
            // Negative values get their minus sign from the number format; zero shows as "+0%".
            return (fraction >= 0f ? "+" : "") + Pct(fraction);
        }

        private string ParentPath()
        {
            // Joins the names from the parent upward, stopping below the HUD object, for the mount
            // log.
            var path = transform.parent ? transform.parent.name : "<none>";
            var walk = transform.parent ? transform.parent.parent : null;
            while (walk && !walk.GetComponent<HUD>()) { path = walk.name + "/" + path; walk = walk.parent; }
            return path;
        }

        /// <summary>
        /// Colours for one look. Each published palette is made from an authored palette by
        /// Converted during type initialisation, and mock keeps the authored values for the alpha
        /// log.
        /// </summary>
        internal sealed class Palette
        {
            /// <summary>
            /// Alphas here are on a 0..255 scale and are applied to white or to a palette colour
            /// before refitting.
            /// </summary>
            internal const int GemLightAlpha = 110;
            internal const int TileFillAlpha = 18;
            internal const int MoreFillAlpha = 14;
            internal const int MoreOutlineAlpha = 90;
            internal const int TileOutlineAlpha = 120;
            /// <summary>
            /// Neutral grey that the panel's own layers (fill, shadow, outer glow) are refitted
            /// over.
            /// </summary>
            private const float SceneGrey = 0.5f;

            internal string name;
            internal Color fill, border, hair, hairGold, gold, goldBright, white;
            internal Color label, soft, value, accent, accentLine, glow;
            internal Color shadow, outerGlow;
            internal Color gemLight, tileFill, moreFill, moreOutline;
            internal Color[] chevrons;
            /// <summary>
            /// Comma-separated names of the parts whose alpha was held at the 3/255 floor.
            /// </summary>
            internal string floored = "";

            /// <summary>
            /// One alpha per chevron, dim to bright, in the same order as the chevrons array.
            /// </summary>
            static readonly int[] ChevronAlphas = { 90, 160, 245 };

            internal Palette mock;

            /// <summary>
            /// Refits each of the mock's translucent colours for linear blending over
            /// what it sits on: the scene grey for the panel's own layers, the panel
            /// fill for everything drawn on the panel.
            /// </summary>
            static Palette Converted(Palette m)
            {
                var grey = new Color(SceneGrey, SceneGrey, SceneGrey);
                // Parts drawn on the panel are refitted over the authored fill, not over the
                // refitted one.
                var fill = m.fill;
                var floor = new List<string>();
                Color On(string part, Color g, Color background)
                {
                    var converted = ConversionTable.ForLinearBlending(g, background, out bool didFloor);
                    if (didFloor) floor.Add(part);
                    return converted;
                }
                var p = new Palette
                {
                    name = m.name,
                    mock = m,
                    fill = On("fill", m.fill, grey),
                    border = On("border", m.border, fill),
                    hair = On("hairline", m.hair, fill),
                    hairGold = On("gold hairline", m.hairGold, fill),
                    gold = On("gold", m.gold, fill),
                    goldBright = On("gold bright", m.goldBright, fill),
                    white = On("white", m.white, fill),
                    label = On("label", m.label, fill),
                    soft = On("soft", m.soft, fill),
                    value = On("value", m.value, fill),
                    accent = On("accent", m.accent, fill),
                    accentLine = On("accent line", m.accentLine, fill),
                    glow = On("glow", m.glow, fill),
                    shadow = On("shadow", m.shadow, grey),
                    outerGlow = On("outer glow", m.outerGlow, grey),
                    gemLight = On("gem highlight", Alpha(Color.white, GemLightAlpha), fill),
                    tileFill = On("tile fill", Alpha(Color.white, TileFillAlpha), fill),
                    moreFill = On("+n fill", Alpha(Color.white, MoreFillAlpha), fill),
                    moreOutline = On("+n outline", Alpha(m.label, MoreOutlineAlpha), fill),
                    chevrons = new Color[ChevronAlphas.Length]
                };
                // Each chevron is the authored gold at its own alpha, refitted over the fill.
                for (int c = 0; c < ChevronAlphas.Length; c++)
                    p.chevrons[c] = On("chevron " + ChevronAlphas[c],
                        Alpha(m.gold, ChevronAlphas[c]), fill);
                p.floored = string.Join(", ", floor);
                return p;
            }

            /// <summary>
            /// Authored-to-refitted alpha pairs for a few layers, followed by any floored parts. It
            /// needs mock, which only Converted sets.
            /// </summary>
            internal string AlphaSummary()
            {
                string A(Color c) => Mathf.RoundToInt(c.a * 255f).ToString(CultureInfo.InvariantCulture);
                string Pair(string part, Color from, Color to) => part + " " + A(from) + "->" + A(to);
                return Pair("fill", mock.fill, fill) + ", "
                    + Pair("border", mock.border, border) + ", "
                    + Pair("hairline", mock.hair, hair) + ", "
                    + Pair("tile fill", Alpha(Color.white, TileFillAlpha), tileFill) + ", "
                    + Pair("glow", mock.glow, glow) + ", "
                    + Pair("shadow", mock.shadow, shadow)
                    + (floored.Length > 0 ? "; held at 3/255: " + floored : "");
            }

            /// <summary>
            /// Builds a colour from 0..255 channels.
            /// </summary>
            static Color Rgba(int r, int g, int b, int a) { return new Color32((byte)r, (byte)g, (byte)b, (byte)a); }
            /// <summary>
            /// Keeps the RGB and sets alpha from a 0..255 value.
            /// </summary>
            static Color Alpha(Color c, int a) { return new Color(c.r, c.g, c.b, a / 255f); }

            /// <summary>
            /// Static fields initialise in textual order. Phainon and KhaslanaMock both read this
            /// field, so it must stay declared above them.
            /// </summary>
            internal static readonly Palette PhainonMock = new Palette
            {
                name = "Phainon",
                fill = Rgba(17, 25, 52, 226),
                border = Rgba(150, 172, 228, 84),
                hair = Rgba(150, 172, 228, 58),
                hairGold = Rgba(232, 199, 122, 90),
                gold = Rgba(232, 199, 122, 255),
                goldBright = Rgba(255, 222, 150, 255),
                white = Rgba(244, 246, 250, 255),
                label = Rgba(170, 182, 214, 255),
                soft = Rgba(208, 216, 238, 255),
                value = Rgba(234, 238, 247, 255),
                accent = Rgba(232, 199, 122, 230),
                accentLine = Rgba(232, 199, 122, 200),
                glow = new Color(1f, 196f / 255f, 110f / 255f, 0.5f),
                shadow = Rgba(0, 0, 0, 125),
                outerGlow = Rgba(0, 0, 0, 0)
            };

            internal static readonly Palette Phainon = Converted(PhainonMock);

            /// <summary>
            /// These three must stay above KhaslanaMock, which reads them during its own
            /// initialisation.
            /// </summary>
            static readonly Color RingGlow = new Color(0.89f, 0.51f, 0.16f);
            static readonly Color Arc = new Color(1f, 0.82f, 0.42f);
            static readonly Color Rays = new Color(1f, 0.85f, 0.5f);

            /// <summary>
            /// Unlike the Phainon authored palette, its outer glow is translucent rather than fully
            /// clear, so ApplyPalette leaves the outer glow enabled.
            /// </summary>
            internal static readonly Palette KhaslanaMock = new Palette
            {
                name = "Khaslana (sun)",
                fill = Rgba(15, 11, 9, 234),
                border = Alpha(RingGlow, 140),
                hair = Alpha(RingGlow, 72),
                hairGold = Alpha(Arc, 120),
                gold = Alpha(Arc, 255),
                goldBright = Alpha(Rays, 255),
                white = PhainonMock.white,
                label = Rgba(200, 184, 166, 255),
                soft = Rgba(238, 226, 210, 255),
                value = Rgba(248, 242, 232, 255),
                accent = Alpha(RingGlow, 245),
                accentLine = Alpha(RingGlow, 215),
                glow = new Color(RingGlow.r, RingGlow.g, RingGlow.b, 0.62f),
                shadow = PhainonMock.shadow,
                outerGlow = Alpha(RingGlow, 80)
            };

            internal static readonly Palette Khaslana = Converted(KhaslanaMock);
        }

        /// <summary>
        /// more is set only on tiles built with withMore; on every other tile it stays null.
        /// </summary>
        private sealed class Tile
        {
            internal RectTransform rect;
            internal Image fill, outline, icon;
            internal TextMeshProUGUI count, more;
        }

        private sealed class SectionRow
        {
            internal RectTransform rect;
            internal Image diamond;
            internal TextMeshProUGUI label, value;
        }

        private sealed class TierRow
        {
            internal RectTransform rect;
            internal Image gem, gemLight;
            internal TextMeshProUGUI label;
            internal TextMeshProUGUI rate, factor;
            internal Tile[] tiles;
        }

        /// <summary>
        /// Layout constants in the panel's own units, with y measured downward from the panel top.
        /// </summary>
        private static class Layout
        {
            // --- Where it lands ---
            internal static readonly Vector2 Anchor = new Vector2(0.5f, 0f);
            internal static readonly Vector2 Pivot = new Vector2(0.5f, 0f);
            /// <summary>
            /// Base offset from the bottom of the scoreboard panel; UpdateScale adds Raise(scale)
            /// to its y.
            /// </summary>
            internal static readonly Vector2 Offset = new Vector2(0f, -60f);
            internal static readonly Vector2 TextBox = new Vector2(400f, 40f);

            /// <summary>
            /// Path below the scoreboard panel where TryMount looks for the item inspector.
            /// </summary>
            internal const string InspectorPath = "Container/InspectPanel/InspectPanelArea";

            // --- Canvas density ---
            // Below this many screen pixels per HUD unit the table grows, up to MaxScale.
            internal const float ReferenceDensity = 4f / 3f;
            /// <summary>
            /// Upper bound on the density scale; Raise and StripLimit both divide by MaxScale − 1.
            /// </summary>
            internal const float MaxScale = 1.25f;

            /// <summary>A scale change smaller than this is not worth the seam between frames.</summary>
            internal const float ScaleStep = 0.005f;

            /// <summary>Gap kept between the table's top and the lowest strip's bottom edge.</summary>
            internal const float StripGap = 12f;

            /// <summary>At the size cap the panel sits 28 units above the stock place.</summary>
            internal const float RaiseAtMax = 28f;

            // --- Metrics in the units the chrome is drawn in ---
            internal const float LeftWidth = 520f;
            internal const float SideWidth = 156f;
            /// <summary>
            /// The left section plus the side column: 520 + 156 = 676.
            /// </summary>
            internal const float Width = 676f;
            internal const float Pad = 16f;
            /// <summary>
            /// Right edge for right-aligned values and for the end of the rule.
            /// </summary>
            internal const float Right = 504f;
            internal const float HeaderHeight = 32f;
            internal const float Top = 10f;
            internal const float Bottom = 12f;

            // --- Surface ---
            internal const float Radius = 10f;
            internal const float ShadowBlur = 6f;
            internal const float ShadowDrop = 3f;
            internal const float GlowBlur = 5f;

            // --- Rows ---
            internal const float SectionRow = 28f;
            internal const float TierRow = 30f;
            internal const float CompactRow = 26f;
            /// <summary>
            /// More rows than this, counting tiers plus the clover, use CompactRow instead of
            /// TierRow.
            /// </summary>
            internal const int CompactAbove = 5;
            internal const float NoteRow = 26f;
            internal const float RuleRow = 12f;
            internal const float AspdRow = 26f;

            // --- Icons and holders ---
            internal const float Icon = 24f;
            internal const float IconGap = 4f;
            /// <summary>
            /// Also the number of tiles per tier row; the last one turns into "+n" when a tier
            /// holds more items.
            /// </summary>
            internal const int MaxIcons = 8;

            internal const float TilesX = 202f;
            internal const float TileRadius = 4f;
            internal const float TileOutline = 0.8f;
            internal const float IconInset = 1.5f;
        }
    }
}
