/*
 * Draws a gauge under the special skill's HUD icon and drives it every frame from a per-gauge
 * PhainonHudState. Init builds an inactive template once from config. Each live gauge waits in
 * LateUpdate until it can mount under hud.skillIcons[3]. It then copies the icon's stock text for
 * its two labels, builds its images and scales them from the icon's width. After that, every
 * LateUpdate steps the state with game time, animates with unscaled time, and casts votes to hide
 * the stock text and icon frame. The votes go through the static Instances list, which the static
 * layout, rebuild and remount entry points also walk.
 */
using System.Collections.Generic;
using System.Text;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Phainon;
using PhainonMod.Visuals;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonMod.Components {
    /// <summary>
    /// HUD gauge mounted under the special's SkillIcon: a ring of twelve stars, a crown
    /// while Khaslana shows its timer, an emblem of Scourge pieces, Eidolon diamonds,
    /// and an overflow/infinity/hint label plus a charge number.
    /// Transitions: stars light over 0.25 s with a 0.35 s flash and go out over 0.17 s;
    /// Hidden hides with a 0.17 s fade.
    /// </summary>
    [RequireComponent(typeof(HudElement))]
    public class PhainonHudGauge : MonoBehaviour {
        internal const string ChildLocatorEntry = "SkillDisplayRoot";
        /// <summary>
        /// Index into hud.skillIcons that TryMount attaches to; the lookup first checks that the
        /// array is longer than this index.
        /// </summary>
        internal const int SpecialIconIndex = 3;
        /// <summary>
        /// These counts size the per-node, per-piece and diamond arrays; the emblem arrays hold
        /// EmblemPieces + ExtraDots = 7 entries, pieces first and then dots.
        /// </summary>
        private const int Nodes = 12;
        private const int EmblemPieces = 4;
        private const int ExtraDots = 3;
        private const int Diamonds = 6;
        private const char InfinityChar = '∞';
        private const string DiamondOwned = "ImgTimeLineType01_1408";
        private const string DiamondNotYet = "ImgTimeLineType02_1408";
        private const string CrownNormal = "DecoBtnBattleSkill_1408_03_Normal";
        private const string CrownActive = "DecoBtnBattleSkill_1408_03_Active";
        /// <summary>
        /// Fade times are full 0-to-1 spans, used as MoveTowards(current, target, dt / time); a
        /// star at alpha 0 reaches 1 after 0.25 s of unscaled time.
        /// </summary>
        private const float StarFadeIn = 0.25f;
        private const float StarFadeOut = 0.17f;
        /// <summary>
        /// A flash rises linearly to FlashPeak over FlashRise, then falls to zero at FlashDuration;
        /// Animate hard-codes the 0.35 − 0.12 = 0.23 s fall span.
        /// </summary>
        private const float FlashRise = 0.12f;
        private const float FlashDuration = 0.35f;
        private const float FlashPeak = 0.85f;
        /// <summary>
        /// The breathing value swings sinusoidally between 0.25 and 0.6 every 1.2 s; Animate maps
        /// it back to 0..1 with (breathe − 0.25) / 0.35, which matches these two constants.
        /// </summary>
        private const float BreatheMin = 0.25f;
        private const float BreatheMax = 0.6f;
        private const float BreathePeriod = 1.2f;
        /// <summary>
        /// The Khaslana pulse runs only while state.smoothTime is below 5, as a cosine with a 0.5 s
        /// period.
        /// </summary>
        private const float PulseBelowSeconds = 5f;
        private const float PulsePeriod = 0.5f;
        private const float PulseActiveMin = 0.45f;
        private const float PulseGlowMax = 0.6f;
        private const float PieceFadeIn = 0.35f;
        private const float PieceFadeOut = 0.17f;
        /// <summary>
        /// Shared fade span for the ring, crown, emblem and eidolon groups and for the crown's gold
        /// crossfade.
        /// </summary>
        private const float GroupFade = 0.25f;
        /// <summary>
        /// Animate picks the root fade span by mode: ShowFade when visible, ExitFade while Exiting
        /// and HideFade while Hidden.
        /// </summary>
        private const float ShowFade = 0.3f;
        private const float ExitFade = 0.3f;
        private const float HideFade = 0.17f;
        /// <summary>
        /// At the breathing peak the emblem scale is 0.8 × 1.06 = 0.848 with the default
        /// EmblemScale.
        /// </summary>
        private const float EmblemPulseAmplitude = 0.06f;

        /// <summary>
        /// Gauge geometry in gauge units, where the root is a 106-unit square scaled by
        /// ApplyLayout; the static, non-const and non-readonly values can change at runtime and
        /// take effect on the next ApplyLayout.
        /// </summary>
        internal static class Layout {
            /// <summary>
            /// Nominal ring radius: the node positions lie about 30 units from the centre, and
            /// ApplyLayout divides by this to turn RingRadiusFactor into a scale.
            /// </summary>
            internal const float HsrRingRadius = 30f;
            internal const float HsrRingSize = 106f;
            /// <summary>
            /// Used as the icon's half width when no special icon was found, giving the same scale
            /// as a 48-unit icon.
            /// </summary>
            internal const float FallbackIconHalfWidth = 24f;
            /// <summary>
            /// Init overwrites ScaleMultiplier from Config.gaugeScale, floored at 0.05 so the gauge
            /// cannot collapse to zero or flip.
            /// </summary>
            internal static float RingRadiusFactor = 1.65f;
            internal static float ScaleMultiplier = 1f;
            internal static Vector2 Offset = Vector2.zero;

            /// <summary>
            /// Centres of the twelve star nodes, running clockwise from the top. Index i matches
            /// star art number i + 1, and node i lights when i &lt; state.litCount.
            /// </summary>
            internal static readonly Vector2[] NodePositions = {
                new Vector2(0f, 31f), new Vector2(16f, 22f), new Vector2(26.6f, 14.1f),
                new Vector2(30f, 0f), new Vector2(26.3f, -14.3f), new Vector2(16f, -22f),
                new Vector2(0f, -28f), new Vector2(-16.8f, -21.6f), new Vector2(-26.5f, -13.6f),
                new Vector2(-30f, 0f), new Vector2(-26.3f, 14.2f), new Vector2(-16f, 22f),
            };

            /// <summary>
            /// Centres of the emblem pieces, indexed like the first EmblemPieces entries of
            /// pieceEmptyImages and pieceLitImages; PieceSizes below pairs with them.
            /// </summary>
            internal static readonly Vector2[] PiecePositions = {
                new Vector2(0.5f, -14f), new Vector2(0f, -1f),
                new Vector2(-10f, 10f), new Vector2(10f, 10f),
            };
            internal static readonly Vector2[] PieceSizes = {
                new Vector2(48f, 36f), new Vector2(33.6f, 33.6f),
                new Vector2(37.2f, 45.6f), new Vector2(37.2f, 45.6f),
            };
            /// <summary>
            /// Centres of the three extra dots, left of the pieces; dot n lives at emblem index
            /// EmblemPieces + n.
            /// </summary>
            internal static readonly Vector2[] ExtraDotPositions = {
                new Vector2(-40f, 16f), new Vector2(-44f, 1f), new Vector2(-40f, -14f),
            };
            internal const float ExtraDotSize = 16.8f;

            /// <summary>
            /// Positions of the emblem and the diamond row relative to the gauge centre; the emblem
            /// scale also sets the base size of its pulse.
            /// </summary>
            internal static Vector2 EmblemPosition = new Vector2(-52f, 56f);
            internal static float EmblemScale = 0.8f;
            internal static Vector2 EidolonPosition = new Vector2(56f, 50f);
            internal static float EidolonSpacing = 13f;
            internal static float EidolonScale = 0.35f;
            internal static float CrownScale = 0.45f;
            internal static Vector2 CrownOffset = Vector2.zero;
            /// <summary>
            /// Per-sprite offsets inside the crown rect; RingReach reads them back through
            /// anchoredPosition and multiplies them by CrownScale.
            /// </summary>
            internal static readonly Vector2 CrownNormalHoleOffset = new Vector2(11.5f, 15.5f);
            internal static readonly Vector2 CrownActiveHoleOffset = new Vector2(11.7f, 15.1f);
            /// <summary>
            /// Fixed rect given to both copied labels; their text overflows it rather than wrapping
            /// or auto-sizing.
            /// </summary>
            internal static readonly Vector2 LabelRect = new Vector2(80f, 30f);
            internal static Vector2 LabelPosition = new Vector2(0f, 58f);
            internal static float LabelSize = 18f;
            /// <summary>
            /// Base position of the charge number; UpdateChargeLabel adds LabelSize upward while
            /// the main label shows.
            /// </summary>
            internal static Vector2 ChargePosition = new Vector2(0f, 58f);
            internal static float ChargeSize = 18f;
            /// <summary>true = first under the icon, drawn behind its other children.</summary>
            internal static bool FirstSibling = true;
            /// <summary>Whether to shift the skill row apart so the ring has room
            /// (Config.spaceSkillRow).</summary>
            internal static bool SpaceRow = true;
            /// <summary>Gap the row spacing keeps between the ring and its neighbours.</summary>
            internal static float SpacingMargin = 4f;
        }

        /// <summary>
        /// Root built by CreateTemplate, or null when the gauge is off or GaugeArt lacks its core
        /// art; Init and HideCounterBuffs test it with Unity's bool conversion.
        /// </summary>
        internal static GameObject Template { get; private set; }

        /// <summary>True when the gauge is on and Config.showCounterBuffs is off.</summary>
        internal static bool HideCounterBuffs { get; private set; }

        /// <summary>
        /// Every enabled gauge, added in OnEnable and removed in OnDisable; ApplyStockText scans it
        /// for hiding votes, and the static All methods walk it.
        /// </summary>
        internal static readonly List<PhainonHudGauge> Instances = new List<PhainonHudGauge>();

        /// <summary>
        /// Immutable snapshot of gauge inputs. ToString appends eternal, exiting or the seconds
        /// only when khaslana is set, e.g. "… Khaslana True 7.5 s" for 7.5 seconds.
        /// </summary>
        internal sealed class Preview {
            internal readonly int coreflame, scourge, eidolon;
            internal readonly bool khaslana, eternal, exiting;
            internal readonly float seconds;
            internal Preview(int coreflame, int scourge, int eidolon,
                             bool khaslana, float seconds, bool eternal, bool exiting) {
                this.coreflame = coreflame; this.scourge = scourge; this.eidolon = eidolon;
                this.khaslana = khaslana; this.seconds = seconds; this.eternal = eternal;
                this.exiting = exiting;
            }
            public override string ToString() =>
                $"Coreflame {coreflame} Scourge {scourge} Eidolon {eidolon} Khaslana {khaslana}" +
                (khaslana ? (eternal ? " eternal" : exiting ? " exiting" : $" {seconds:0.#} s") : "");
        }

        /// <summary>
        /// Shared by all gauges; SetPreview replaces it and bumps previewVersion on every call,
        /// null included.
        /// </summary>
        private static Preview preview;
        private static int previewVersion;
        /// <summary>
        /// Keeps the missing-stock-text warning in CopyStockText to a single log across all gauges
        /// and both labels.
        /// </summary>
        private static bool labelSourceWarned;
        internal static Preview CurrentPreview => preview;
        internal static int PreviewVersion => previewVersion;

        /// <summary>
        /// Reads config and decides once. The template is made only when the gauge is enabled and
        /// GaugeArt reports its core art. Each of the three outcomes (off, art missing, on) logs
        /// one line that includes the counter-buff setting.
        /// </summary>
        internal static void Init() {
            GaugeArt.Init();
            Layout.ScaleMultiplier = Mathf.Max(0.05f, Config.gaugeScale.Value);
            Layout.SpaceRow = Config.spaceSkillRow.Value;
            bool enabled = Config.enableGauge.Value;
            if (enabled && GaugeArt.CoreAvailable) Template = CreateTemplate();
            // HideCounterBuffs requires the template, so with the gauge off or its art missing the
            // counter buffs stay shown whatever showCounterBuffs says.
            HideCounterBuffs = Template && !Config.showCounterBuffs.Value;
            string buffs = HideCounterBuffs ? "counter buffs hidden" : "counter buffs shown";
            if (!enabled) { Log.Info($"HUD gauge: off (config HUD / Enable Gauge); {buffs}."); return; }
            if (!Template) { Log.Warning(
                $"HUD gauge: off, the star art is missing ({GaugeArt.Summary}; run tools/ui/copy_ui_art.ps1 and rebuild); {buffs}."); return; }
            Log.Info($"HUD gauge: on ({GaugeArt.Summary}), scale x{Layout.ScaleMultiplier:0.##}, skill row spacing " +
                (Layout.SpaceRow ? "on" : "off") + $"; {buffs}.");
        }

        /// <summary>
        /// The template lives under an inactive, persistent root, so its components
        /// don't run there.
        /// </summary>
        private static GameObject CreateTemplate() {
            // The parent is inactive and kept across scene loads, so the template under it
            // survives loads without its own Awake or OnEnable running.
            GameObject stash = new GameObject("PhainonHudTemplates");
            stash.SetActive(false);
            Object.DontDestroyOnLoad(stash);
            // NameToLayer returns −1 for an unknown name; 5 is Unity's built-in UI layer index.
            int layer = LayerMask.NameToLayer("UI");
            GameObject root = new GameObject("PhainonHudGauge", typeof(RectTransform)) { layer = layer >= 0 ? layer : 5 };
            root.transform.SetParent(stash.transform, false);
            // Awake picks this CanvasGroup up as rootGroup; with raycasts and interaction off, the
            // gauge takes no pointer input from the icon it overlays.
            CanvasGroup group = root.AddComponent<CanvasGroup>();
            group.blocksRaycasts = false;
            group.interactable = false;
            // HudElement satisfies RequireComponent and is what Awake finds with GetComponent.
            root.AddComponent<HudElement>();
            root.AddComponent<PhainonHudGauge>();
            return root;
        }

        /// <summary>
        /// Per-node parts, indexed 0..11 like Layout.NodePositions.
        /// </summary>
        private readonly RectTransform[] nodeRects = new RectTransform[Nodes];
        private readonly Image[] glowImages = new Image[Nodes], emptyImages = new Image[Nodes], activeImages = new Image[Nodes];
        private readonly Image[] pieceEmptyImages = new Image[EmblemPieces + ExtraDots], pieceLitImages = new Image[EmblemPieces + ExtraDots];
        private readonly Image[] diamondImages = new Image[Diamonds];
        /// <summary>
        /// Every Image and label that Build creates, kept for Dump; cleared at the start of each
        /// Build.
        /// </summary>
        private readonly List<Graphic> parts = new List<Graphic>();
        /// <summary>
        /// Owned by this gauge: reset when a body is discovered and stepped in LateUpdate; its mode
        /// and counts drive all animation.
        /// </summary>
        private readonly PhainonHudState state = new PhainonHudState();

        private HudElement hudElement;
        private CanvasGroup rootGroup;
        private RectTransform rootRect;
        /// <summary>
        /// Cached from the discovered body; OnTargetBodyLost clears them only when the lost body is
        /// the current one.
        /// </summary>
        private CharacterBody targetBody;
        private EntityStateMachine formMachine, weaponMachine;
        private PhainonBodyBehaviour bodyBehaviour;
        /// <summary>
        /// False until TryMount succeeds; Unmount clears it so the next LateUpdate mounts again.
        /// </summary>
        private bool mounted;
        private HUD hud;

        private RectTransform iconRect;
        private SkillIcon icon;
        /// <summary>
        /// Icon rect size at the last ApplyLayout; LateUpdate compares against it to detect a
        /// resize.
        /// </summary>
        private Vector2 iconSize;
        private float scale;
        private PhainonSkillRowSpacing rowSpacing;
        /// <summary>
        /// Static, so the layout-group warning is logged once across all gauges.
        /// </summary>
        private static bool rowLayoutGroupWarned;
        private CanvasGroup stockGroup;
        /// <summary>
        /// This gauge's vote to hide the stock text; ApplyStockText hides the group if any
        /// registered gauge on the same group votes yes.
        /// </summary>
        private bool stockHideWanted;
        private PhainonIconFrame iconFrame;
        /// <summary>
        /// The last frame-hide vote sent to iconFrame; UpdateStockText forwards only changes.
        /// </summary>
        private bool frameHideWanted;
        /// <summary>
        /// Set by Animate each visible frame and cleared while Hidden; UpdateStockText reads it
        /// afterwards in the same LateUpdate.
        /// </summary>
        private bool crownShown;

        private RectTransform content;
        private CanvasGroup ringGroup;
        private RectTransform crownRect;
        private CanvasGroup crownGroup;
        private Image crownNormal, crownActive;
        private RectTransform emblemRect;
        private CanvasGroup emblemGroup;
        private RectTransform eidolonRect;
        private CanvasGroup eidolonGroup;
        private TextMeshProUGUI label;
        /// <summary>
        /// True only if the copied label's font has the infinity glyph; otherwise the Eternal mode
        /// shows no label.
        /// </summary>
        private bool infinitySupported;
        private TextMeshProUGUI chargeLabel;
        /// <summary>
        /// int.MinValue forces the first charge value to be written.
        /// </summary>
        private int chargeShown = int.MinValue;

        /// <summary>
        /// Current animated values, each eased toward a target in Animate unless snap makes it
        /// jump.
        /// </summary>
        private float rootAlpha, ringAlpha, crownAlpha, crownLit, emblemAlpha, eidolonAlpha;
        private readonly bool[] nodeLit = new bool[Nodes];
        private readonly float[] nodeActive = new float[Nodes];
        /// <summary>
        /// Seconds since a node's flash began, or −1 while no flash runs.
        /// </summary>
        private readonly float[] nodeFlash = new float[Nodes];
        private readonly float[] pieceAlpha = new float[EmblemPieces + ExtraDots];
        /// <summary>
        /// −1 forces the diamond sprites to be set on the first Animate.
        /// </summary>
        private int diamondsShown = -1;
        /// <summary>
        /// When true, the next Animate jumps every value to its target instead of fading. It is set
        /// on build, on body change, when state.Update returns true and while Hidden, and cleared
        /// at the end of Animate.
        /// </summary>
        private bool snap = true;

        /// <summary>What the label shows; kind and value are compared so unchanged text isn't reassigned.</summary>
        private enum LabelKind { None, Overflow, Infinity, Hint }
        /// <summary>
        /// The last applied label kind and value; UpdateLabel returns early when both match.
        /// </summary>
        private LabelKind labelKind;
        private int labelValue = int.MinValue;
        private string labelText = "";

        /// <summary>The hold-to-charge cue: the special's hold fills the lit stars;
        /// releasing drains it after <see cref="HoldDrainDelay"/> over <see cref="HoldDrainTime"/>.</summary>
        private const float HoldFillGlow = 1f;
        /// <summary>
        /// Time for holdDim to go from 0 to 1 or back; holdDim blends the inner glow down to its
        /// 0.25 cap.
        /// </summary>
        private const float HoldDimFade = 0.12f;
        private const float HoldDrainDelay = 0.12f;
        private const float HoldDrainTime = 0.45f;
        /// <summary>
        /// Ring fill from 0 to 1. Node i's hold glow is clamp01(holdFill × 12 − i), so a fill of
        /// 0.5 lights nodes 0–5 fully and none beyond.
        /// </summary>
        private float holdFill;
        private float holdDim;
        /// <summary>
        /// holdHeld marks an ongoing hold; holdDrainFrom is the fill at release and holdReleasedFor
        /// the seconds since then.
        /// </summary>
        private bool holdHeld;
        private float holdDrainFrom;
        private float holdReleasedFor;

        /// <summary>The hold hint: after an empty tap (<see cref="PhainonBodyBehaviour.EmptyTapTime"/>)
        /// the label shows a hint for <see cref="HintSeconds"/>. Config-gated (Config.holdHint).</summary>
        private const float HintSeconds = 2f;
        /// <summary>
        /// Fade-in at the start and fade-out at the end of the 2 s hint window, combined in
        /// HintAlpha.
        /// </summary>
        private const float HintFadeIn = 0.12f;
        private const float HintFadeOut = 0.4f;

        /// <summary>
        /// Caches the components CreateTemplate puts beside this one; the RectTransform cast holds
        /// because the root is created with one.
        /// </summary>
        private void Awake() {
            hudElement = GetComponent<HudElement>();
            rootGroup = GetComponent<CanvasGroup>();
            rootRect = (RectTransform)transform;
        }

        /// <summary>
        /// Registers first, then subscribes and adopts the HudElement's current target, which may
        /// be null and then clears the cached machines.
        /// </summary>
        private void OnEnable() {
            Instances.Add(this);
            hudElement.onTargetBodyDiscovered += OnTargetBodyDiscovered;
            hudElement.onTargetBodyLost += OnTargetBodyLost;
            OnTargetBodyDiscovered(hudElement.targetCharacterBody);
        }

        /// <summary>
        /// Unregisters, so this gauge's votes stop counting in ApplyStockText, then clears the
        /// target as if it were lost.
        /// </summary>
        private void OnDisable() {
            Instances.Remove(this);
            hudElement.onTargetBodyDiscovered -= OnTargetBodyDiscovered;
            hudElement.onTargetBodyLost -= OnTargetBodyLost;
            OnTargetBodyLost(targetBody);
        }

        // Restores the skill row spacing and the stock text.
        private void OnDestroy() {
            ReleaseRowSpacing("gauge destroyed");
            ReleaseStockText();
        }

        /// <summary>
        /// Caches the body's Form and Weapon state machines and its behaviour, all null for a null
        /// body. It also drops any hold cue, resets the form state and forces a snap, so the new
        /// body's values appear without fading from the old ones.
        /// </summary>
        private void OnTargetBodyDiscovered(CharacterBody body) {
            targetBody = body;
            formMachine = body ? EntityStateMachine.FindByCustomName(body.gameObject, "Form") : null;
            weaponMachine = body ? EntityStateMachine.FindByCustomName(body.gameObject, "Weapon") : null;
            bodyBehaviour = body ? body.GetComponent<PhainonBodyBehaviour>() : null;
            holdFill = 0f;
            holdHeld = false;
            state.ResetForm();
            snap = true;
        }

        /// <summary>
        /// Ignores a lost body that is not the current target, so a late notice for an earlier body
        /// cannot clear a newer one.
        /// </summary>
        private void OnTargetBodyLost(CharacterBody body) {
            if (body == targetBody) {
                targetBody = null;
                formMachine = null;
                weaponMachine = null;
                bodyBehaviour = null;
            }
        }

        /// <summary>
        /// Order matters: mount and layout first, then state.Update with game time, then Animate
        /// with unscaled time so fades still run at time scale zero, and last the hiding votes,
        /// which read the crownShown value Animate has just set.
        /// </summary>
        private void LateUpdate() {
            if (!mounted && !TryMount()) return;
            // The icon's size can change: re-measure it each frame and re-layout on change.
            if (iconRect) {
                if (iconRect.rect.size != iconSize) ApplyLayout();
            }
            // A true result means the state jumped, so this frame lands every part at its target.
            if (state.Update(targetBody, formMachine, Time.deltaTime)) snap = true;
            Animate(Time.unscaledDeltaTime);
            UpdateStockText();
        }

        /// <summary>
        /// Returns false, and LateUpdate retries next frame, until a HUD is found; once one exists
        /// it always mounts, staying under its current parent if there is no special icon.
        /// </summary>
        private bool TryMount() {
            // Prefers the HudElement's own HUD reference and falls back to the nearest HUD above
            // this object.
            hud = hudElement.hud ? hudElement.hud : GetComponentInParent<HUD>();
            if (!hud) return false;
            // Specials are skillIcons[3]; target it explicitly whichever HUD variant we got.
            SkillIcon special = hud.skillIcons != null && hud.skillIcons.Length > SpecialIconIndex ? hud.skillIcons[SpecialIconIndex] : null;
            if (special) {
                transform.SetParent(special.transform, false);
                icon = special;
                iconRect = (RectTransform)special.transform;
            } else {
                Log.Warning("HUD gauge: hud.skillIcons[3] (the special's SkillIcon) is missing; the gauge stays under SkillDisplayRoot.");
            }
            // Centred anchors and pivot make ApplyLayout's anchoredPosition and localScale act
            // around the icon centre.
            rootRect.anchorMin = rootRect.anchorMax = rootRect.pivot = new Vector2(0.5f, 0.5f);
            rootRect.sizeDelta = new Vector2(Layout.HsrRingSize, Layout.HsrRingSize); // HSR's ring size
            rootRect.localRotation = Quaternion.identity;
            mounted = true;
            // The stock text must be found before Build, because both labels are copies of it;
            // Build must precede ApplyLayout, which needs content.
            AttachStockText();
            Build();
            ApplyLayout();
            Log.Info($"HUD gauge: mounted for {(targetBody ? targetBody.name : "<no body yet>")} under {ParentPath()} " +
                     $"(sibling {transform.GetSiblingIndex()}/{(transform.parent ? transform.parent.childCount : 0)}), " +
                     $"icon {iconSize.x:0.##}x{iconSize.y:0.##}, scale {scale:0.###}, " +
                     $"label {(label ? infinitySupported ? "ok (font has the infinity sign)" : "ok (no infinity glyph: eternal shows no label)" : "none")}, " +
                     $"R stock text {(stockGroup ? "found (hidden while Khaslana)" : "none (its number stays)")}.");
            return true;
        }

        /// <summary>
        /// The special's stock text gets a CanvasGroup so it can be hidden while
        /// Khaslana; the icon's frame is looked up for the same hiding votes.
        /// </summary>
        private void AttachStockText() {
            // Clears all references and votes first, so a remount without a stock text or frame
            // leaves nothing stale.
            stockGroup = null;
            stockHideWanted = false;
            iconFrame = icon ? PhainonIconFrame.For(icon) : null;
            frameHideWanted = false;
            TextMeshProUGUI stock = icon ? icon.stockText : null;
            if (!stock) return;
            // Reuses a CanvasGroup already on the stock text, so two gauges on the same icon share
            // one group and vote on it together.
            CanvasGroup group = stock.GetComponent<CanvasGroup>();
            if (!group) group = stock.gameObject.AddComponent<CanvasGroup>();
            stockGroup = group; // the LateUpdate vote does the hiding
        }

        /// <summary>
        /// Votes to hide the stock text while Khaslana, and the icon frame while the
        /// crown shows (except while exiting).
        /// </summary>
        private void UpdateStockText() {
            // Recomputed and applied every frame, so a vote another gauge withdraws takes effect
            // by this gauge's next LateUpdate at the latest.
            stockHideWanted = mounted && state.KhaslanaLook;
            ApplyStockText(stockGroup);
            // The frame vote goes out only on change; Exiting drops it so the frame comes back
            // while the gauge fades.
            bool want = mounted && crownShown && state.mode != PhainonHudState.Mode.Exiting;
            if (want != frameHideWanted) {
                frameHideWanted = want;
                if (iconFrame) iconFrame.Vote(this, want);
            }
        }

        /// <summary>Destroy/unmount: release our votes and restore the stock text now.</summary>
        private void ReleaseStockText() {
            // Our vote is cleared before applying, so the group shows again unless another gauge
            // still votes to hide it.
            CanvasGroup group = stockGroup;
            stockGroup = null;
            stockHideWanted = false;
            ApplyStockText(group);
            if (iconFrame) iconFrame.Vote(this, false);
            iconFrame = null;
            frameHideWanted = false;
        }

        /// <summary>
        /// An OR over all registered gauges' votes for this group gives alpha 0 if any wants it
        /// hidden and 1 otherwise; the alpha is written only when it differs.
        /// </summary>
        private static void ApplyStockText(CanvasGroup group) {
            if (!group) return;
            bool hide = false;
            foreach (PhainonHudGauge instance in Instances)
                if (instance.stockHideWanted && instance.stockGroup == group) { hide = true; break; }
            float alpha = hide ? 0f : 1f;
            if (group.alpha != alpha) group.alpha = alpha;
        }

        /// <summary>
        /// Reports a group below half alpha as hidden; with no group, "none".
        /// </summary>
        private string StockTextState() => stockGroup
            ? (stockGroup.alpha < 0.5f ? "hidden" : "shown")
            : "none";

        #region Build

        /// <summary>
        /// Content holds every visual part: the crown, the star ring (glows and
        /// empty/active stars per node), the emblem's pieces and extra dots, the
        /// Eidolon diamonds and the two labels. Resets all animation state.
        /// </summary>
        private void Build() {
            // Expects no live Content: Rebuild and Unmount destroy the old one first, and the
            // arrays are simply overwritten with the new parts.
            parts.Clear();
            content = NewRect("Content", transform);
            // Crown is created before Ring, so it draws behind the ring; inside Ring, Glows comes
            // before Stars, so every glow draws under every star.
            crownRect = NewRect("Crown", content);
            crownGroup = NewGroup(crownRect);
            crownNormal = NewImage("Normal", crownRect, CrownNormal);
            crownActive = NewImage("Active", crownRect, CrownActive);
            RectTransform ring = NewRect("Ring", content);
            ringGroup = NewGroup(ring);
            RectTransform glows = NewRect("Glows", ring);
            RectTransform stars = NewRect("Stars", ring);
            // Art is numbered 1..12 while the arrays are 0-based. Each node rect stacks its Empty
            // and Active stars, and its glow sits in the Glows layer at the same position.
            for (int i = 0; i < Nodes; i++) {
                int number = i + 1;
                glowImages[i] = NewImage($"Glow{number:00}", glows, GaugeArt.StarName(number, "Glow"));
                nodeRects[i] = NewRect($"Node{number:00}", stars);
                emptyImages[i] = NewImage("Empty", nodeRects[i], GaugeArt.StarName(number, "Empty"));
                activeImages[i] = NewImage("Active", nodeRects[i], GaugeArt.StarName(number, "Active"));
            }
            emblemRect = NewRect("Emblem", content);
            emblemGroup = NewGroup(emblemRect);
            // Indices 0..3 are the emblem pieces, each with its own sprite; 4..6 are the extra
            // dots, sharing one sprite name. Each entry has an Empty image drawn under a Lit one.
            for (int i = 0; i < EmblemPieces + ExtraDots; i++) {
                bool dot = i >= EmblemPieces;
                string sprite = dot ? "ImgPassiveDot_1408_02" : $"ImgPassiveDot_1408_{i + 1:00}";
                string prefix = dot ? $"Extra{i - EmblemPieces + 1}" : $"Piece{i + 1:00}";
                pieceEmptyImages[i] = NewImage(prefix + "Empty", emblemRect, sprite + "_Empty");
                pieceLitImages[i] = NewImage(prefix + "Lit", emblemRect, sprite + "_Normal");
            }
            eidolonRect = NewRect("Eidolon", content);
            eidolonGroup = NewGroup(eidolonRect);
            for (int i = 0; i < Diamonds; i++)
                diamondImages[i] = NewImage($"Diamond{i + 1}", eidolonRect, DiamondNotYet);
            BuildLabel();
            BuildChargeLabel();
            // Zeroes the animation state so the first Animate after a build snaps from a blank
            // gauge, with no flashes.
            System.Array.Clear(nodeLit, 0, Nodes);
            System.Array.Clear(nodeActive, 0, Nodes);
            System.Array.Clear(pieceAlpha, 0, pieceAlpha.Length);
            for (int i = 0; i < Nodes; i++) nodeFlash[i] = -1f;
            rootAlpha = 0f;
            rootGroup.alpha = 0f;
            ringAlpha = 0f;
            crownAlpha = 0f;
            crownLit = 0f;
            emblemAlpha = 0f;
            eidolonAlpha = 0f;
            diamondsShown = -1;
            labelKind = LabelKind.None;
            labelValue = int.MinValue;
            labelText = "";
            snap = true;
        }

        private void BuildLabel() {
            // The overflow, infinity or hint label; null when the icon has no stock text.
            label = CopyStockText("Label", "no overflow/infinity label");
            // Detected, not font-name-matched: if the font lacks the glyph,
            // eternal hides the label rather than rendering a fallback ∞.
            infinitySupported = label && label.font && label.font.HasCharacter(InfinityChar, true, true);
        }

        private void BuildChargeLabel() {
            chargeLabel = CopyStockText("Charge", "no Charge number");
            chargeShown = int.MinValue;
        }

        /// <summary>
        /// A copy of the special's stock text under Content, so the labels use the
        /// stock font and look; starts empty and disabled.
        /// </summary>
        private TextMeshProUGUI CopyStockText(string name, string without) {
            TextMeshProUGUI source = icon ? icon.stockText : null;
            if (!source) { if (!labelSourceWarned) { labelSourceWarned = true;
                Log.Warning($"HUD gauge: the special icon has no stock text to copy; {without}."); }
                return null; }
            // The copy is parented under content, so Rebuild and Unmount destroy it along with
            // everything else.
            GameObject clone = Instantiate(source.gameObject, content, false);
            clone.name = name;
            // Drop the copied CanvasGroups so the stock text's hiding vote doesn't apply here.
            foreach (CanvasGroup group in clone.GetComponents<CanvasGroup>()) { group.alpha = 1f; Destroy(group); }
            clone.SetActive(true); // the source may have been inactive
            // The copy's children are destroyed back to front, leaving only the text object
            // itself.
            for (int i = clone.transform.childCount - 1; i >= 0; i--)
                Destroy(clone.transform.GetChild(i).gameObject);
            TextMeshProUGUI tmp = clone.GetComponent<TextMeshProUGUI>();
            // Without a TextMeshProUGUI the copy is discarded and the label stays null, which
            // makes its update methods return early.
            if (!tmp) { Destroy(clone); return null; }
            tmp.raycastTarget = false;
            tmp.enableAutoSizing = false;
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.text = "";
            // Starts disabled; UpdateLabel and UpdateChargeLabel enable it when there is something
            // to show.
            tmp.enabled = false;
            RectTransform rect = tmp.rectTransform;
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.localRotation = Quaternion.identity;
            rect.localScale = Vector3.one;
            rect.sizeDelta = Layout.LabelRect;
            parts.Add(tmp);
            return tmp;
        }

        /// <summary>
        /// The scepter's charge number: shown only while the scepter is held and the
        /// Khaslana look is on, stacked above the label when that shows.
        /// </summary>
        private void UpdateChargeLabel() {
            if (!chargeLabel) return;
            // The number shows only while the scepter flag and the Khaslana look are both on;
            // otherwise the label is disabled and nothing else changes.
            bool show = state.scepter && state.KhaslanaLook;
            if (chargeLabel.enabled != show) chargeLabel.enabled = show;
            if (!show) return;
            // Stacked above the label's node while it shows (the two never share it).
            Vector2 position = Layout.ChargePosition + (labelKind != LabelKind.None
                ? new Vector2(0f, Layout.LabelSize) : Vector2.zero);
            if (chargeLabel.rectTransform.anchoredPosition != position)
                chargeLabel.rectTransform.anchoredPosition = position;
            // Clamped to 0..MaxScepterCharge, so out-of-range state values never reach the text;
            // the text and colour are rewritten only when the value changes.
            int shown = Mathf.Clamp(state.scepterCharge, 0, PhainonMod.Core.PhainonMasterState.MaxScepterCharge);
            if (shown != chargeShown) {
                chargeShown = shown;
                chargeLabel.text = shown.ToString();
                // Gold from six.
                chargeLabel.color = shown >= 6 ? PhainonEffects.PhainonGold : Color.white;
            }
            // Held fully opaque each shown frame; SetAlpha skips the write when the alpha is
            // already 1.
            SetAlpha(chargeLabel, 1f);
        }

        /// <summary>
        /// Zero-size, centred rect on the gauge's layer; the children's sizes come from Place in
        /// ApplyLayout.
        /// </summary>
        private RectTransform NewRect(string name, Transform parent) {
            var rect = new GameObject(name, typeof(RectTransform)) { layer = gameObject.layer }.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        /// <summary>
        /// Starts at alpha 0, so each group fades or snaps in through Animate, and never blocks
        /// input.
        /// </summary>
        private static CanvasGroup NewGroup(RectTransform rect) {
            CanvasGroup group = rect.gameObject.AddComponent<CanvasGroup>();
            group.blocksRaycasts = false;
            group.interactable = false;
            group.alpha = 0f;
            return group;
        }

        /// <summary>
        /// Starts at canvas alpha 0 and disabled when GaugeArt.Get gives no sprite, so parts
        /// without art stay invisible while all later code still handles them.
        /// </summary>
        private Image NewImage(string name, Transform parent, string spriteName) {
            var image = NewRect(name, parent).gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            image.sprite = GaugeArt.Get(spriteName);
            image.type = Image.Type.Simple;
            image.preserveAspect = false; // sizes are explicit
            // Unity's bool conversion of the sprite: a missing sprite disables the image.
            image.enabled = image.sprite; // hidden when the sprite is missing
            image.canvasRenderer.SetAlpha(0f);
            parts.Add(image);
            return image;
        }

        /// <summary>
        /// Only positions, sizes and scale change here, nothing is recreated; it returns early
        /// before Build has made content.
        /// </summary>
        private void ApplyLayout() {
            if (!content) return;
            // The icon's own rect drives the scale; LateUpdate re-applies when it changes.
            iconSize = iconRect ? iconRect.rect.size : Vector2.zero;
            float half = iconRect ? iconRect.rect.width * 0.5f : Layout.FallbackIconHalfWidth;
            // Example: a 48-wide icon gives half = 24, and 24 × 1.65 / 30 × 1 = 1.32, so the
            // 30-unit ring radius becomes 39.6 icon units, 1.65 half-widths.
            scale = half * Layout.RingRadiusFactor / Layout.HsrRingRadius * Layout.ScaleMultiplier;
            rootRect.localScale = new Vector3(scale, scale, 1f);
            // Offset is in gauge units, so it is multiplied by scale to land in icon units.
            rootRect.anchoredPosition = Layout.Offset * scale;
            // First sibling draws behind the icon's other children; last sibling draws over them.
            if (Layout.FirstSibling) transform.SetAsFirstSibling(); else transform.SetAsLastSibling();

            for (int i = 0; i < Nodes; i++) {
                Vector2 p = Layout.NodePositions[i];
                // GaugeArt.Size is given each sprite and a default size (44 for glows, 27 for
                // stars). Glows sit at the node position in the Glows layer, while the stars sit
                // at the origin of their node rect.
                Place(glowImages[i], p, GaugeArt.Size(glowImages[i].sprite, new Vector2(44f, 44f)));
                nodeRects[i].anchoredPosition = p;
                Place(emptyImages[i], Vector2.zero, GaugeArt.Size(emptyImages[i].sprite, new Vector2(27f, 27f)));
                Place(activeImages[i], Vector2.zero, GaugeArt.Size(activeImages[i].sprite, new Vector2(27f, 27f)));
            }
            crownRect.anchoredPosition = Layout.CrownOffset;
            crownRect.localScale = new Vector3(Layout.CrownScale, Layout.CrownScale, 1f);
            Place(crownNormal, Layout.CrownNormalHoleOffset, GaugeArt.Size(crownNormal.sprite, new Vector2(172f, 159.3f)));
            Place(crownActive, Layout.CrownActiveHoleOffset, GaugeArt.Size(crownActive.sprite, new Vector2(186.7f, 177.3f)));

            emblemRect.anchoredPosition = Layout.EmblemPosition;
            emblemRect.localScale = new Vector3(Layout.EmblemScale, Layout.EmblemScale, 1f);
            for (int i = 0; i < EmblemPieces + ExtraDots; i++) {
                bool dot = i >= EmblemPieces;
                Vector2 position = dot ? Layout.ExtraDotPositions[i - EmblemPieces] : Layout.PiecePositions[i];
                Vector2 size = dot ? new Vector2(Layout.ExtraDotSize, Layout.ExtraDotSize) : Layout.PieceSizes[i];
                Place(pieceEmptyImages[i], position, size);
                Place(pieceLitImages[i], position, size);
            }

            // Each diamond is re-placed here, and again in Animate when its sprite changes.
            eidolonRect.anchoredPosition = Layout.EidolonPosition;
            for (int i = 0; i < Diamonds; i++) PlaceDiamond(i);

            if (label) {
                label.rectTransform.anchoredPosition = Layout.LabelPosition;
                label.fontSize = Layout.LabelSize;
            }
            if (chargeLabel) {
                chargeLabel.fontSize = Layout.ChargeSize;
                // The anchoredPosition is set in UpdateChargeLabel (it stacks above the label).
            }
            // Row spacing follows the layout, since the ring's reach depends on the scale just
            // computed.
            if (Layout.SpaceRow) UpdateRowSpacing(); else ReleaseRowSpacing("spacing off");
        }

        /// <summary>
        /// Spaces the icon's neighbours in the skill row so the ring fits, using the
        /// ring's reach to the left and right of the icon centre.
        /// </summary>
        private void UpdateRowSpacing() {
            // The row is the icon's parent rect; spacing is withdrawn when it is turned off or no
            // such parent exists.
            RectTransform row = iconRect ? iconRect.parent as RectTransform : null;
            if (!Layout.SpaceRow || !row) { ReleaseRowSpacing(Layout.SpaceRow ? "no skill row" : "spacing off"); return; }
            if (row.GetComponent<LayoutGroup>()) {
                // A layout group re-packs its children, so shifting them would not stick.
                if (!rowLayoutGroupWarned) {
                    rowLayoutGroupWarned = true;
                    Log.Warning($"HUD gauge: the skill row ({row.name}) has a layout group; not spacing it.");
                }
                ReleaseRowSpacing("row has a layout group");
                return;
            }
            // Spacing bound to a different row is released first, so this gauge holds spacing on
            // at most one row.
            if (rowSpacing && rowSpacing.transform != row) ReleaseRowSpacing("row changed");
            if (!rowSpacing) rowSpacing = PhainonSkillRowSpacing.For(row);
            RingReach(out float left, out float right);
            // This gauge is passed as owner, matching the Release(this, …) call that later undoes
            // its share.
            rowSpacing.Apply(this, iconRect, left, right, Layout.SpacingMargin);
        }

        private void ReleaseRowSpacing(string why) {
            // The reason string is handed on to Release.
            if (rowSpacing) rowSpacing.Release(this, why);
            rowSpacing = null;
        }

        /// <summary>
        /// How far the ring's stars and the crown reach left and right of the icon
        /// centre, in icon units.
        /// </summary>
        private void RingReach(out float left, out float right) {
            // Both reaches start at 0 and only grow: maxX collects how far right the parts extend
            // and minX how far left, as a positive number.
            float minX = 0f, maxX = 0f;
            for (int i = 0; i < Nodes; i++) {
                var node = Layout.NodePositions[i];
                // Each node adds half its widest star. Node 3 at x = 30 with a 27-wide star gives
                // a right reach of 43.5, and node 9 at x = −30 gives a left reach of 43.5.
                float radius = 0.5f * Mathf.Max(
                    emptyImages[i] ? emptyImages[i].rectTransform.sizeDelta.x : 0f,
                    activeImages[i] ? activeImages[i].rectTransform.sizeDelta.x : 0f);
                maxX = Mathf.Max(maxX, node.x + radius);
                minX = Mathf.Max(minX, radius - node.x);
            }
            foreach (Image crown in new[] { crownNormal, crownActive }) {
                if (!crown) continue;
                RectTransform rect = crown.rectTransform;
                float radius = 0.5f * rect.sizeDelta.x;
                // The crown sprites live in the crown rect, so their edges are scaled by
                // CrownScale and then shifted by CrownOffset.
                maxX = Mathf.Max(maxX, Layout.CrownOffset.x + Layout.CrownScale * (rect.anchoredPosition.x + radius));
                minX = Mathf.Max(minX, Layout.CrownScale * (radius - rect.anchoredPosition.x) - Layout.CrownOffset.x);
            }
            // Gauge units become icon units through scale; a positive Offset.x adds to the right
            // reach and takes from the left.
            right = (maxX + Layout.Offset.x) * scale;
            left = (minX - Layout.Offset.x) * scale;
        }

        private static void Place(Graphic graphic, Vector2 position, Vector2 size) {
            RectTransform rect = graphic.rectTransform;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
        }

        private void PlaceDiamond(int d) {
            Image image = diamondImages[d];
            // The six diamonds are centred on the row: d = 0 sits at −2.5 × 13 = −32.5 and d = 5
            // at +32.5.
            float x = (d - 2.5f) * Layout.EidolonSpacing;
            Place(image, new Vector2(x, 0f), GaugeArt.Size(image.sprite, new Vector2(43f, 48f)) * Layout.EidolonScale);
        }

        #endregion
        #region Animate

        /// <summary>
        /// Eases every part toward the targets the state gives, or jumps there when snap is set.
        /// Hidden returns right after the root fade, freezing the parts. The snap set there makes
        /// them land at their targets when the gauge shows again.
        /// </summary>
        private void Animate(float dt) {
            PhainonHudState.Mode mode = state.mode;
            // Visibility first: Hidden fades out over 0.17 s, Exiting over 0.3 s.
            bool hidden = mode == PhainonHudState.Mode.Hidden;
            float rootTarget = hidden || mode == PhainonHudState.Mode.Exiting ? 0f : 1f;
            float window = mode == PhainonHudState.Mode.Exiting ? ExitFade : hidden ? HideFade : ShowFade;
            if (rootAlpha <= 0f && rootTarget > 0f) snap = true; // shown again: land in place
            // Example: from full alpha, Hidden moves dt / 0.17 per frame and reaches 0 after 0.17
            // s; shown again, it takes 0.3 s back to 1.
            rootAlpha = Mathf.MoveTowards(rootAlpha, rootTarget, dt / window);
            rootGroup.alpha = rootAlpha;
            if (hidden) { snap = true; crownShown = false; return; }

            float now = Time.unscaledTime;
            // The sine of unscaled time keeps the breathing running at time scale zero.
            float breathe = Mathf.Lerp(BreatheMin, BreatheMax, 0.5f + 0.5f * Mathf.Sin(now * (Mathf.PI * 2f / BreathePeriod)));
            float inner = 0f, innerMul = 1f;
            // The inner glow breathes while ready or Eternal. In Khaslana with smoothTime under 5
            // it pulses instead and dims lit stars through innerMul, down to 0.45 at the trough.
            // In other modes there is no inner glow.
            if (mode == PhainonHudState.Mode.PhainonReady || mode == PhainonHudState.Mode.Eternal) inner = breathe;
            else if (mode == PhainonHudState.Mode.Khaslana && state.smoothTime < PulseBelowSeconds) {
                float pulse = 0.5f + 0.5f * Mathf.Cos(now * (Mathf.PI * 2f / PulsePeriod));
                innerMul = Mathf.Lerp(PulseActiveMin, 1f, pulse);
                inner = PulseGlowMax * pulse;
            }
            // Must run before the cap below and the star loop, which read holdDim and holdFill.
            UpdateHoldFill(mode, dt);
            // While the hold cue shows, the inner glow is capped at 0.25.
            inner = Mathf.Lerp(inner, Mathf.Min(inner, 0.25f), holdDim);

            // The crown replaces the ring while the Khaslana timer shows.
            bool khaslana = state.KhaslanaLook;
            // The crown look needs both the Khaslana look and KhaslanaHealthCard reporting that
            // this HUD shows the timer.
            bool crownLook = khaslana && KhaslanaHealthCard.ShowsTimer(hud);
            crownShown = crownLook;
            // The ring and crown crossfade over GroupFade, or jump when snapping, so exactly one
            // of them ends up visible.
            ringAlpha = snap ? (crownLook ? 0f : 1f) : Mathf.MoveTowards(ringAlpha, crownLook ? 0f : 1f, dt / GroupFade);
            ringGroup.alpha = ringAlpha;
            crownAlpha = snap ? (crownLook ? 1f : 0f) : Mathf.MoveTowards(crownAlpha, crownLook ? 1f : 0f, dt / GroupFade);
            crownGroup.alpha = crownAlpha;
            // Gold at 4 Scourge: the active crown fades in and breathes.
            bool gold = state.scourge >= 4;
            // From 4 Scourge the normal crown crossfades to the active one over 0.25 s.
            crownLit = snap ? (gold ? 1f : 0f) : Mathf.MoveTowards(crownLit, gold ? 1f : 0f, dt / 0.25f);
            // Breathing maps from 0.25..0.6 to an active-crown alpha factor of 0.8..1.
            SetAlpha(crownActive, crownLit * Mathf.Lerp(0.8f, 1f, (breathe - 0.25f) / 0.35f));
            SetAlpha(crownNormal, 1f - crownLit);

            for (int i = 0; i < Nodes; i++) {
                // Lit stars are the first litCount nodes in index order.
                bool lit = i < state.litCount;
                if (snap) { nodeActive[i] = lit ? 1f : 0f; nodeFlash[i] = -1f; }
                else {
                    // A flash starts only when a node goes from unlit to lit between two non-snap
                    // frames, so a snap never flashes.
                    if (lit && !nodeLit[i]) nodeFlash[i] = 0f;
                    nodeActive[i] = Mathf.MoveTowards(nodeActive[i], lit ? 1f : 0f, dt / (lit ? StarFadeIn : StarFadeOut));
                }
                nodeLit[i] = lit;
                float glow = 0f;
                if (nodeFlash[i] >= 0f) {
                    float t = nodeFlash[i];
                    // Example: t = 0.06 gives 0.85 × 0.5 = 0.425; t = 0.12 gives the 0.85 peak; t
                    // = 0.235 gives 0.85 × 0.5 again; at 0.35 the flash ends.
                    glow = t < FlashRise ? FlashPeak * t / FlashRise : FlashPeak * Mathf.Clamp01((FlashDuration - t) / 0.23f);
                    nodeFlash[i] = t + dt;
                    if (nodeFlash[i] >= FlashDuration) nodeFlash[i] = -1f;
                }
                if (lit) {
                    glow = Mathf.Max(glow, inner);
                    // The hold glow fills lit stars in index order, each ramping over 1/12 of the
                    // fill; unlit stars get neither the inner nor the hold glow.
                    if (holdFill > 0f) glow = Mathf.Max(glow, HoldFillGlow *
                        Mathf.Clamp01(holdFill * Nodes - i));
                }
                // Only lit stars take innerMul, so a star fading out is not pulsed; the empty star
                // is the complement, so the two alphas always sum to one.
                SetAlpha(activeImages[i], nodeActive[i] * (lit ? innerMul : 1f));
                SetAlpha(emptyImages[i], 1f - nodeActive[i]);
                SetAlpha(glowImages[i], glow);
            }

            // The emblem follows the Khaslana look alone, whether or not the crown shows.
            emblemAlpha = snap ? (khaslana ? 1f : 0f) : Mathf.MoveTowards(emblemAlpha, khaslana ? 1f : 0f, dt / GroupFade);
            emblemGroup.alpha = emblemAlpha;
            int lit7 = Mathf.Max(0, state.scourge);
            // The first four pieces light one per Scourge; the extra dots light past four.
            for (int i = 0; i < EmblemPieces + ExtraDots; i++) {
                // Example: Scourge 6 lights all four pieces and dots 0 and 1 (0 < 2, 1 < 2) but
                // not dot 2; Scourge 7 or more lights all seven.
                bool on = i < EmblemPieces ? i < lit7 : i - EmblemPieces < lit7 - EmblemPieces;
                pieceAlpha[i] = snap ? (on ? 1f : 0f)
                    : Mathf.MoveTowards(pieceAlpha[i], on ? 1f : 0f, dt / (on ? PieceFadeIn : PieceFadeOut));
                // Empty pieces stay fully opaque underneath, and the emblem group's alpha handles
                // the overall fade.
                SetAlpha(pieceEmptyImages[i], 1f);
                SetAlpha(pieceLitImages[i], pieceAlpha[i]);
            }
            // From four Scourge the emblem pulses in size with the breathing.
            float emblemScale = Layout.EmblemScale;
            // Example: at the breathing peak (0.6) the factor is 1 + 0.06 × 1 = 1.06; at the
            // trough it is 1.
            if (khaslana && lit7 >= 4) emblemScale *= 1f + EmblemPulseAmplitude * (breathe - 0.25f) / 0.35f;
            // The scale is written only on a real change, so a steady emblem causes no layout
            // work.
            if (!Mathf.Approximately(emblemRect.localScale.x, emblemScale))
                emblemRect.localScale = new Vector3(emblemScale, emblemScale, 1f);

            // Clamped to 0..6, so the diamond loop never reads past the array; the group shows
            // only from 1.
            int eidolon = Mathf.Clamp(state.eidolon, 0, 6);
            eidolonAlpha = snap ? (eidolon > 0 ? 1f : 0f) : Mathf.MoveTowards(eidolonAlpha, eidolon > 0 ? 1f : 0f, dt / GroupFade);
            eidolonGroup.alpha = eidolonAlpha;
            // Sprites are swapped only when the count changes; each diamond is re-placed because
            // its size comes from its sprite.
            if (eidolon != diamondsShown) {
                diamondsShown = eidolon;
                for (int i = 0; i < Diamonds; i++) {
                    Image image = diamondImages[i];
                    image.sprite = GaugeArt.Get(i < eidolon ? DiamondOwned : DiamondNotYet);
                    image.enabled = image.sprite; // hidden when the sprite is missing
                    SetAlpha(image, 1f);
                    PlaceDiamond(i);
                }
            }
            // The labels update after the crown decision they depend on; snap is then cleared, so
            // only this one frame jumped.
            UpdateLabel(crownLook);
            UpdateChargeLabel();
            snap = false;
        }

        /// <summary>
        /// Skips null graphics and writes the canvas alpha only when it changes.
        /// </summary>
        private static void SetAlpha(Graphic graphic, float alpha) {
            if (graphic && graphic.canvasRenderer.GetAlpha() != alpha) graphic.canvasRenderer.SetAlpha(alpha);
        }

        /// <summary>
        /// While Phainon is ready, the ring fills with the special's hold
        /// (<see cref="SpecialHoldCheck.HeldSeconds"/>, or the body's OverriddenHoldSeconds);
        /// after release the fill drains after <see cref="HoldDrainDelay"/> over
        /// <see cref="HoldDrainTime"/>.
        /// </summary>
        private void UpdateHoldFill(PhainonHudState.Mode mode, float dt) {
            // Only PhainonReady can show the cue: a hold is either a SpecialHoldCheck state on the
            // Weapon machine or a positive OverriddenHoldSeconds on the body behaviour.
            bool ready = mode == PhainonHudState.Mode.PhainonReady;
            SpecialHoldCheck held = ready && weaponMachine
                ? weaponMachine.state as SpecialHoldCheck : null;
            // Outside PhainonReady, or on a snap, the cue resets at once without draining.
            if (snap || !ready) { holdFill = 0f; holdHeld = false; }
            float seconds = held != null ? held.HeldSeconds
                : ready && bodyBehaviour ? bodyBehaviour.OverriddenHoldSeconds : 0f;
            // A SpecialHoldCheck state counts as held even at 0 seconds. The fill never drops
            // during a hold and is full at 0.3 s; holding 0.15 s gives 0.5.
            if (held != null || seconds > 0f) {
                if (!holdHeld) { holdHeld = true; holdReleasedFor = 0f; }
                holdFill = Mathf.Max(holdFill, Mathf.Clamp01(seconds / 0.3f));
            } else {
                // Release example: from a fill of 1 it stays full for 0.12 s, then drops linearly
                // to 0 at 0.57 s, passing 0.5 at 0.345 s.
                if (holdHeld) { holdHeld = false; holdDrainFrom = holdFill; holdReleasedFor = 0f; }
                if (holdFill > 0f) {
                    holdReleasedFor += dt;
                    holdFill = holdDrainFrom * (1f - Mathf.Clamp01((holdReleasedFor - HoldDrainDelay) / HoldDrainTime));
                }
            }
            float dimTarget = holdFill > 0f ? 1f : 0f;
            // holdDim eases toward 1 while any fill remains and back to 0 after it, over
            // HoldDimFade.
            holdDim = snap ? dimTarget : Mathf.MoveTowards(holdDim, dimTarget, dt / HoldDimFade);
        }

        /// <summary>
        /// The hint's alpha, or <c>-1</c> while it should not show: Phainon ready
        /// only, the hint enabled, a body with authority, and a fresh empty tap.
        /// </summary>
        private float HintAlpha() {
            // Shown only when the mode is PhainonReady, the holdHint config is on, and a body and
            // behaviour exist whose body has effective authority.
            if (state.mode != PhainonHudState.Mode.PhainonReady || !Config.holdHint.Value
                || !bodyBehaviour || !targetBody || !targetBody.hasEffectiveAuthority) return -1f;
            // EmptyTapTime is read against unscaled time; a negative age, as from a tap time ahead
            // of now, shows nothing.
            float age = Time.unscaledTime - bodyBehaviour.EmptyTapTime;
            if (age < 0f || age >= HintSeconds) return -1f;
            // Example: age 0.06 gives 0.5 × 1 = 0.5; age 1.8 gives 1 × (0.2 / 0.4) = 0.5; from age
            // 2 the hint is gone.
            return Mathf.Clamp01(age / HintFadeIn) * Mathf.Clamp01((HintSeconds - age) / HintFadeOut);
        }

        private void UpdateLabel(bool crownLook) {
            if (!label) return;
            LabelKind kind; int value = 0;
            float hintAlpha = HintAlpha();
            // Label alpha follows the hint fade while a hint is due and is 1 otherwise, set every
            // call, even on frames where nothing else changes.
            SetAlpha(label, hintAlpha >= 0f ? hintAlpha : 1f);
            switch (state.mode) {
                // This guarded case must come before the plain PhainonReady case, or the hint
                // would never be chosen.
                case PhainonHudState.Mode.PhainonReady when hintAlpha >= 0f:
                    kind = LabelKind.Hint;
                    break;
                case PhainonHudState.Mode.PhainonReady:
                case PhainonHudState.Mode.Phainon:
                    // Example: 15 Coreflame gives Overflow with value 3, shown as "+3"; 12 or
                    // fewer show nothing.
                    kind = state.coreflame > Nodes ? LabelKind.Overflow : LabelKind.None;
                    value = state.coreflame - Nodes;
                    break;
                case PhainonHudState.Mode.Eternal:
                    // Eternal shows the infinity sign only when the font has it and the crown is
                    // not showing.
                    kind = !infinitySupported || crownLook ? LabelKind.None : LabelKind.Infinity;
                    break;
                case PhainonHudState.Mode.Exiting: return; // hold the label through the fade
                default: kind = LabelKind.None; break;
            }
            // None always carries value 0, so returning to None after any value is a single
            // change.
            if (kind == LabelKind.None) value = 0;
            // Unchanged kind and value leave the text alone, so the hint below is logged once each
            // time it appears, not once per frame.
            if (kind == labelKind && value == labelValue) return;
            labelKind = kind; labelValue = value;
            switch (kind) {
                case LabelKind.Overflow: labelText = "+" + value; break;
                case LabelKind.Infinity: labelText = InfinityChar.ToString(); break;
                case LabelKind.Hint:
                    // The hint text comes from the PHAINON_HUD_HOLD language token.
                    labelText = Language.GetString("PHAINON_HUD_HOLD");
                    Log.Info($"HUD gauge: hold hint shown for {(targetBody ? targetBody.name : "?")}" +
                             " (a special tap at 12+ Coreflame did nothing)");
                    break;
                default: labelText = ""; break;
            }
            label.text = labelText;
            // The label is enabled only for a non-None kind, so an empty text never draws.
            label.enabled = kind != LabelKind.None;
        }

        #endregion
        #region Preview / layout / rebuild

        /// <summary>
        /// Replaces the shared preview and increments previewVersion on every call, whether or not
        /// the value changed.
        /// </summary>
        internal static void SetPreview(Preview value) { preview = value; previewVersion++; }

        /// <summary>For a config reload: positions and sizes only, nothing rebuilds.</summary>
        internal static void ApplyLayoutAll() {
            // Unmounted gauges are skipped; they get a fresh layout when they mount.
            foreach (PhainonHudGauge gauge in Instances) if (gauge.mounted) gauge.ApplyLayout();
        }

        /// <summary>For config values that change the look: rebuilt in place.</summary>
        internal static void RebuildAll() {
            foreach (PhainonHudGauge gauge in Instances) if (gauge.mounted) gauge.Rebuild();
        }

        /// <summary>
        /// Content is deactivated before Destroy because destruction waits until the frame ends;
        /// Build and ApplyLayout then recreate and place everything.
        /// </summary>
        private void Rebuild() {
            if (content) { content.gameObject.SetActive(false); Destroy(content.gameObject); }
            Build();
            ApplyLayout();
        }

        /// <summary>Releases the row spacing and stock text and unmounts, so the next LateUpdate mounts afresh.</summary>
        internal static void RemountAll() {
            // Each mounted gauge drops its spacing, votes and parts; its next LateUpdate runs
            // TryMount again.
            foreach (PhainonHudGauge gauge in Instances) if (gauge.mounted) gauge.Unmount("remount");
        }

        /// <summary>
        /// Spacing and votes are released before content is destroyed. Clearing content and mounted
        /// makes ApplyLayout return early until the next mount.
        /// </summary>
        private void Unmount(string why) {
            ReleaseRowSpacing(why);
            ReleaseStockText();
            if (content) { content.gameObject.SetActive(false); Destroy(content.gameObject); }
            content = null;
            mounted = false;
        }

        /// <summary>
        /// Summarises the row spacing: off with its margin, on but not applied when no row is held,
        /// or the spacing component's own description.
        /// </summary>
        private string RowSpacingText() {
            if (!Layout.SpaceRow) return $"off (margin {Layout.SpacingMargin:0.##})";
            if (!rowSpacing) return $"on, not applied (no row; margin {Layout.SpacingMargin:0.##})";
            return "on: " + rowSpacing.Describe();
        }

        #endregion
        #region Diagnostics

        /// <summary>
        /// One line with mount place, scale, mode, body data, group alphas, label, hold cue, stock
        /// text, row spacing and any preview.
        /// </summary>
        internal string Describe() =>
            $"mounted {mounted} under {ParentPath()} (sibling {transform.GetSiblingIndex()}/" +
            $"{(transform.parent ? transform.parent.childCount : 0)}), " +
            $"icon {iconSize.x:0.##}x{iconSize.y:0.##}, " +
            $"scale {scale:0.###} (radius x{Layout.RingRadiusFactor:0.###}, mult {Layout.ScaleMultiplier:0.###}), mode {state.ModeText()}, " +
            $"body {(targetBody ? targetBody.name : "none")}: {state.DataText()}, " +
            $"ring {ringAlpha:0.##} crown {crownAlpha:0.##} (gold {crownLit:0.##}), R frame {(iconFrame ? iconFrame.Describe() : "none")}, " +
            $"label '{labelText}', hold fill {holdFill:0.##} (dim {holdDim:0.##}), " +
            $"alpha {rootAlpha:0.##}, R stock text {StockTextState()}, row spacing {RowSpacingText()}" +
            (preview != null ? $", PREVIEW {preview}" : "");

        /// <summary>
        /// Detail lines: the layout values, the ring reach, each part's geometry
        /// in gauge units, and the skill row's children around the icon.
        /// </summary>
        internal void Dump(List<string> lines) {
            // Adds the summary, the layout values, the ring reach, then one line per part and one
            // per row child around the icon.
            lines.Add(Describe());
            lines.Add($"layout: radius x{Layout.RingRadiusFactor:0.###}, scale x{Layout.ScaleMultiplier:0.###}, offset {Layout.Offset}, " +
                      $"emblem {Layout.EmblemPosition} x{Layout.EmblemScale:0.##}, eidolon {Layout.EidolonPosition} spacing " +
                      $"{Layout.EidolonSpacing:0.#} x{Layout.EidolonScale:0.###}, label {Layout.LabelPosition} size {Layout.LabelSize:0.#}, " +
                      $"charge {Layout.ChargePosition} size {Layout.ChargeSize:0.#}, " +
                      $"crown {Layout.CrownOffset} x{Layout.CrownScale:0.###}, sibling {(Layout.FirstSibling ? "first" : "last")}");
            if (content) {
                RingReach(out float left, out float right);
                lines.Add($"row spacing {RowSpacingText()}; ring reach from the icon centre " +
                          $"{left:0.#} / {right:0.#} icon units");
            } else lines.Add("row spacing " + RowSpacingText());
            if (rowSpacing) rowSpacing.Dump(lines);
            foreach (Graphic graphic in parts) {
                if (!graphic) continue;
                RectTransform rect = graphic.rectTransform;
                // Each part's rect centre is expressed in the root's local space, in gauge units
                // regardless of its nested scales.
                Vector3 position = rootRect.InverseTransformPoint(rect.TransformPoint(rect.rect.center));
                Vector3 ownScale = rect.lossyScale, rootScale = rootRect.lossyScale;
                // The size is turned into gauge units by dividing world scales; the 1e-6 floor
                // avoids dividing by a zero root scale.
                Vector2 ringSize = new Vector2(rect.rect.width * ownScale.x / Mathf.Max(1e-6f, rootScale.x),
                                               rect.rect.height * ownScale.y / Mathf.Max(1e-6f, rootScale.y));
                string what = graphic is Image img
                    ? (img.sprite ? img.sprite.name : "<no sprite>")
                    : "text '" + labelText + "'";
                lines.Add($"| {RelativePath(graphic.transform)} at ({position.x:0.#}, {position.y:0.#}) " +
                          $"size {ringSize.x:0.#}x{ringSize.y:0.#} " +
                          $"alpha {graphic.canvasRenderer.GetAlpha():0.##} enabled {graphic.enabled} {what}");
            }
            Vector3[] corners = new Vector3[4];
            // Each active child of the icon's parent, the icon included, is listed with its
            // lower-left and upper-right corners in icon-local and gauge coordinates, plus any
            // shift the spacing applied.
            if (iconRect && iconRect.parent) foreach (Transform child in iconRect.parent) {
                if (!(child is RectTransform rect) || !child.gameObject.activeInHierarchy) continue;
                rect.GetWorldCorners(corners);
                Vector3 local = iconRect.InverseTransformPoint(corners[0]);
                Vector3 localTopRight = iconRect.InverseTransformPoint(corners[2]);
                Vector3 ring = rootRect.InverseTransformPoint(corners[0]);
                Vector3 ringTopRight = rootRect.InverseTransformPoint(corners[2]);
                float shift = rowSpacing ? rowSpacing.ShiftOf(child) : 0f;
                lines.Add($"neighbour {child.name}{(child == iconRect ? " (the icon)" : "")}: icon-local " +
                          $"({local.x:0.#}, {local.y:0.#})..({localTopRight.x:0.#}, {localTopRight.y:0.#}), " +
                          $"gauge units ({ring.x:0.#}, {ring.y:0.#})..({ringTopRight.x:0.#}, {ringTopRight.y:0.#})" +
                          $"{(shift != 0f ? $", shifted {shift:+0.#;-0.#} (row units)" : "")}");
            }
        }

        /// <summary>
        /// Lists up to four ancestors, nearest last; a chain A/B/C/D/E above the gauge prints
        /// ".../B/C/D/E".
        /// </summary>
        private string ParentPath() {
            var path = new StringBuilder();
            Transform ancestor = transform.parent;
            for (int i = 0; ancestor && i < 4; ancestor = ancestor.parent, i++) path.Insert(0, "/" + ancestor.name);
            return (ancestor ? "..." : "") + path;
        }

        /// <summary>
        /// The path stops below the gauge root or Content, giving names such as
        /// Ring/Stars/Node03/Active.
        /// </summary>
        private string RelativePath(Transform t) {
            var path = new StringBuilder(t.name);
            for (Transform ancestor = t.parent; ancestor && ancestor != transform && ancestor != content; ancestor = ancestor.parent)
                path.Insert(0, ancestor.name + "/");
            return path.ToString();
        }

        #endregion
    }
}
