/*
 * Shows a replacement health card for the HUD's target body while its HUD state reports the
 * Khaslana look: a portrait with animated light, a cloned and restyled health bar and buff row, a
 * ring of twelve star nodes with a lock and countdown, and the HP number. Init hooks HUD display
 * and the bar colours and builds an inactive template; each clone adds itself to Instances on
 * enable and, on its first LateUpdate, mounts into the cluster holding the vanilla health bar
 * panel, builds its parts and lays them out from the measured vanilla bar. Every later LateUpdate
 * lays out again when that rect changes, advances the per-card PhainonHudState, animates on
 * unscaled time, then fades the vanilla panel and lifts the chat box. Cards share Instances and
 * ChatApplied, so the panel's alpha and the chat lift are combined across every card pointing at
 * the same objects.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonMod.Components
{
    /// <summary>
    /// The Khaslana HP card: a portrait beside a restyled clone of the HUD's health bar and buff
    /// row, with the EXC star ring and the countdown to its right. The card mounts into the
    /// health bar's HUD cluster; while it is shown the vanilla bar panel fades out and the chat
    /// box is lifted clear of it.
    /// Config: on = <c>PhainonMod.Modules.Config.khaslanaHealthCard</c>, HUD hidden during the
    /// transformation = <c>PhainonMod.Modules.Config.hideHudDuringTransform</c>.
    /// </summary>
    [RequireComponent(typeof(HudElement))]
    public class KhaslanaHealthCard : MonoBehaviour
    {
        /// <summary>Card layout values in HUD pixels.</summary>
        internal static class Layout
        {
            /// <summary>The halo is drawn a bit smaller than its art.</summary>
            internal const float HaloScale = 0.8f;
            /// <summary>Countdowns of three or more digits are drawn this much smaller.</summary>
            internal const float LongNumberFactor = 0.72f;
            /// <summary>
            /// Size of the ring's glow and of the rotating arc, in ring-root units before
            /// RingScale.
            /// </summary>
            internal const float RingGlowSize = 100f;
            internal const float ArcSize = 112f;
            /// <summary>Radius of the orbiting sparks.</summary>
            internal const float SparkRadius = 47f;
            /// <summary>
            /// Multiplier on the measured vanilla bar width, so 300 units of vanilla bar give a
            /// 330-unit card bar; BarHeight is absolute, not a multiplier.
            /// </summary>
            internal static float BarLength = 1.1f;
            internal static float BarHeight = 14f;
            /// <summary>
            /// Scale of the cloned buff row; the row's reserved height is also the vanilla row
            /// height times this, which sets how far up the bar sits.
            /// </summary>
            internal static float BuffScale = 0.75f;
            /// <summary>
            /// Vertical space between the top of the scaled buff row and the bottom of the card
            /// bar.
            /// </summary>
            internal static float Gap = 6f;
            /// <summary>
            /// Uniform scale for both the portrait side and the ring side; the ring's horizontal
            /// offset is divided by it so the ring still lines up with the bar.
            /// </summary>
            internal static float ArtScale = 1f;
            /// <summary>
            /// How close the card may come to the HUD's bottom-left corner when MoveToCorner is
            /// set; the card only ever moves left or down.
            /// </summary>
            internal static Vector2 CornerMargin = new Vector2(100f, 20f);
            internal static bool MoveToCorner = false;
            /// <summary>
            /// x places the portrait root right of the bar's left edge; y is the portrait's centre
            /// height above the bar's top edge, also used for the halo and the streak origin.
            /// </summary>
            internal static Vector2 PortraitCenter = new Vector2(73f, 76f);
            /// <summary>
            /// Portrait art is resized so its height is this, keeping its aspect, before
            /// PortraitScale applies.
            /// </summary>
            internal static float PortraitHeight = 152f;
            internal static float PortraitScale = 1.3f;
            /// <summary>
            /// Halo and rays centre, relative to the portrait centre; streaks are launched from
            /// this point too.
            /// </summary>
            internal static Vector2 HaloOffset = new Vector2(-4.2f, 14.4f);
            internal static Vector2 ShineNearOffset = new Vector2(26f, 5.6f);
            internal static Vector2 ShineNearSize = new Vector2(292f, 284f);
            internal static Vector2 ShineFarOffset = new Vector2(-6.1f, 19.6f);
            internal static Vector2 ShineFarSize = new Vector2(231f, 211f);
            /// <summary>
            /// Peak alphas; the animation multiplies these by breathing factors, so they are upper
            /// bounds rather than fixed values.
            /// </summary>
            internal static float ShineAlpha = 0.18f;
            internal static float RaysAlpha = 0.22f;
            internal static float StreaksAlpha = 0.75f;
            /// <summary>
            /// Random range, in portrait-root units, for how far from the halo centre a streak's
            /// tail starts (x to y).
            /// </summary>
            internal static Vector2 StreakStart = new Vector2(72f, 98f);
            /// <summary>
            /// Random range for how much further a streak travels over its life.
            /// </summary>
            internal static Vector2 StreakTravel = new Vector2(50f, 95f);
            internal static Vector2 TwinkleOffset = new Vector2(-62f, -30f);
            internal static float RingScale = 1.5f;
            /// <summary>
            /// Ring position when RingAnchor is 0, measured from the bar's left edge in the ring
            /// side's unscaled units.
            /// </summary>
            internal static Vector2 RingNearPortrait = new Vector2(271f, 76.5f);
            /// <summary>
            /// Ring position when RingAnchor is 1, measured from the bar's right end; values in
            /// between blend the two.
            /// </summary>
            internal static Vector2 RingFromBarEnd = new Vector2(-70f, 76.5f);
            internal static float RingAnchor = 0f;
            /// <summary>
            /// Rest offsets of the lock halves; the breathing spread is added on top each frame, so
            /// these stay the base positions.
            /// </summary>
            internal static readonly Vector2 LockLeftOffset = new Vector2(-19.8f, 0f);
            internal static readonly Vector2 LockRightOffset = new Vector2(20f, 0f);
            internal static float NumberSize = 30f;
            /// <summary>
            /// Space kept between the card's top and the chat box; a negative value turns the chat
            /// lift off.
            /// </summary>
            internal static float ChatMargin = 8f;
            internal static float HpTextSize = 24f;
            /// <summary>
            /// Offset of the HP text's bottom-right corner from the bar's right end at the bar's
            /// top edge.
            /// </summary>
            internal static Vector2 HpTextOffset = new Vector2(-2f, 0f);
        }

        internal const string ChildLocatorEntry = "BottomLeftCluster";
        /// <summary>
        /// Number of star nodes; it sizes every per-node array and indexes
        /// PhainonHudGauge.Layout.NodePositions from 0 to 11.
        /// </summary>
        private const int Nodes = 12;
        /// <summary>
        /// Drawn for eternal mode only when the countdown font can render it; otherwise the
        /// countdown is left blank.
        /// </summary>
        private const char InfinityChar = '∞';
        /// <summary>
        /// Art names looked up through GaugeArt.Get; an image whose art is missing stays disabled
        /// rather than drawing a blank quad.
        /// </summary>
        private const string PortraitArt = "AvatarIconTeam_1408B_02";
        private const string HaloArt = "DecoHeadHalo";
        private const string RaysArt = "DecoHeadHalo_2_Alpha";
        private const string GlowArt = "LightGlow";
        private const string LockStarArt = "SpecialSpLock_1408_01";
        private const string LockLeftArt = "SpecialSpLock_1408_02";
        private const string LockRightArt = "SpecialSpLock_1408_03";
        /// <summary>
        /// Appended to each lock art name to get its variant shown while exiting; both variants are
        /// stacked and cross-faded.
        /// </summary>
        private const string ZeroSuffix = "_zero";
        private const string SparkArt = "SpecialSpCenter1408_Active";
        /// <summary>
        /// Seconds for cardAlpha to go from 0 to 1 when shown, and from 1 to 0 when hidden.
        /// </summary>
        private const float IntroDuration = 0.3f;
        private const float OutroDuration = 0.25f;
        /// <summary>
        /// Seconds for a star node to cross-fade from empty to active, and back.
        /// </summary>
        private const float StarFadeIn = 0.25f;
        private const float StarFadeOut = 0.17f;
        /// <summary>
        /// A newly lit node's glow rises to FlashPeak over FlashRise seconds, then falls back to
        /// zero by FlashDuration.
        /// </summary>
        private const float FlashRise = 0.12f;
        private const float FlashDuration = 0.35f;
        private const float FlashPeak = 0.85f;
        /// <summary>
        /// Period of the shared breathing sine that drives shines, halo, ring glow and lock spread.
        /// </summary>
        private const float BreathePeriod = 1.6f;
        /// <summary>
        /// In Khaslana mode, once the smoothed remaining time drops under this many seconds the
        /// ring pulses every PulsePeriod seconds.
        /// </summary>
        private const float PulseBelowSeconds = 5f;
        private const float PulsePeriod = 0.5f;
        /// <summary>
        /// The countdown scales from 1.3 back to 1 over this many seconds after its text changes.
        /// </summary>
        private const float NumberPop = 0.25f;
        /// <summary>
        /// Length of the sideways shake after a hit, and of the red or green HP tint.
        /// </summary>
        private const float HurtDuration = 0.3f;
        private const float TintDuration = 0.45f;
        /// <summary>
        /// Fraction of full combined health a single hit or a rise in health must reach to trigger
        /// the shake or a tint; at 500 full health that is 10.
        /// </summary>
        private const float ReactThreshold = 0.02f;
        private const float ZeroFade = 0.2f;
        /// <summary>
        /// Seconds per full turn of the arc around the ring.
        /// </summary>
        private const float ArcPeriod = 2.4f;
        /// <summary>
        /// A twinkle plays during the first TwinkleLife seconds of every TwinklePeriod seconds.
        /// </summary>
        private const float TwinklePeriod = 3.4f;
        private const float TwinkleLife = 0.7f;
        /// <summary>
        /// Number of sparks orbiting the lock and of light streak slots around the halo.
        /// </summary>
        private const int Sparks = 4;
        private const int Streaks = 16;
        /// <summary>
        /// Each streak lives a random time in this range and waits up to StreakDelayMax before its
        /// slot respawns.
        /// </summary>
        private const float StreakLifeMin = 0.5f;
        private const float StreakLifeMax = 0.8f;
        private const float StreakDelayMax = 0.5f;

        /// <summary>
        /// Used both as the trailing fill colour and as a tint multiplied into the regainable
        /// segment's colour.
        /// </summary>
        private static readonly Color Teal = new Color(0.33f, 0.93f, 0.88f);
        private static readonly Color HealTint = new Color(0.95f, 1.0f, 0.62f);
        /// <summary>The track behind the bar's segments, partially transparent.</summary>
        private static readonly Color TrackColor = new Color(0.06f, 0.02f, 0.03f, 0.72f);
        private static readonly Color HpTextColor = new Color(0.93f, 0.93f, 0.9f);
        private static readonly Color HurtTextColor = new Color(1.0f, 0.42f, 0.36f);
        private static readonly Color HealTextColor = new Color(0.62f, 1.0f, 0.6f);
        /// <summary>
        /// The countdown colour blends from this to ZeroNumberColor as the lock switches to its
        /// zero art.
        /// </summary>
        private static readonly Color NumberColor = new Color(0.33f, 0.14f, 0.04f);
        private static readonly Color ZeroNumberColor = new Color(1.0f, 0.86f, 0.8f);
        /// <summary>
        /// The ring glow blends between these two with the same zero-art fade.
        /// </summary>
        private static readonly Color RingGlowColor = new Color(0.89f, 0.51f, 0.16f);
        private static readonly Color ZeroGlowColor = new Color(0.5f, 0.07f, 0.035f);
        private static readonly Color ShineNear = new Color(0.82f, 0.41f, 0.14f);
        private static readonly Color ShineFar = new Color(0.63f, 0.44f, 0.21f);
        private static readonly Color RaysColor = new Color(1.0f, 0.85f, 0.5f);
        private static readonly Color TwinkleColor = new Color(0.55f, 0.95f, 1.0f);
        private static readonly Color ArcColor = new Color(1.0f, 0.82f, 0.42f);
        private static readonly Color StreakGold = new Color(1.0f, 0.86f, 0.52f);
        private static readonly Color StreakOrange = new Color(1.0f, 0.66f, 0.3f);

        /// <summary>
        /// Scratch buffer for GetWorldCorners shared by every card's measuring methods; each
        /// measure overwrites it, so results must be read before the next call.
        /// </summary>
        private static readonly Vector3[] MeasureCorners = new Vector3[4];
        /// <summary>
        /// Per chat box, the upward shift currently added to its anchoredPosition;
        /// MeasureChatBottom subtracts it and ApplyChat moves only by the difference, and an entry
        /// is removed once the shift is back to zero.
        /// </summary>
        private static readonly Dictionary<RectTransform, float> ChatApplied = new Dictionary<RectTransform, float>();

        /// <summary>
        /// The inactive card object built by Init; it stays null when the card is off in the config
        /// or its art is missing.
        /// </summary>
        internal static GameObject Template { get; private set; }
        internal static bool HideDuringTransform;
        /// <summary>
        /// Static so the mount failure warning is logged once for the session, however many cards
        /// fail.
        /// </summary>
        private static bool mountWarned;

        /// <summary>
        /// Per-card HUD state advanced each LateUpdate; its mode, lit count, timers and
        /// KhaslanaLook drive everything the card shows.
        /// </summary>
        private readonly PhainonHudState state = new PhainonHudState();
        /// <summary>
        /// Procedural sprites built on first use and shared by every card.
        /// </summary>
        private static Sprite arcSprite;
        private static Sprite streakSprite;
        private static Sprite dashedStreakSprite;
        /// <summary>
        /// HUD bottom-left corner in cluster space; NaN until measured, and corner moves are
        /// skipped while it is NaN.
        /// </summary>
        private Vector2 screenCorner = new Vector2(float.NaN, float.NaN);
        /// <summary>
        /// Unlifted chat box bottom in cluster space, NaN while unmeasurable; kept for the lift and
        /// the log.
        /// </summary>
        private float chatBottom = float.NaN;

        private HudElement hudElement;
        private CanvasGroup rootGroup;
        private RectTransform rootRect;
        private CharacterBody targetBody;
        private PhainonBodyBehaviour targetBehaviour;
        private EntityStateMachine formMachine;
        private HUD hud;
        private bool mounted;
        /// <summary>
        /// Set when the HUD has no bar cluster; LateUpdate then does nothing until Unmount clears
        /// it.
        /// </summary>
        private bool mountFailed;
        private RectTransform cluster;
        private HealthBar vanillaBar;
        private BuffDisplay vanillaBuffs;
        /// <summary>
        /// Last measured vanilla bar rect; LateUpdate compares each new measure against these to
        /// decide on a relayout.
        /// </summary>
        private Vector2 vanillaBarMin;
        private Vector2 vanillaBarSize;
        /// <summary>
        /// Left and down offset applied to the whole card when moved towards the screen corner;
        /// zero otherwise.
        /// </summary>
        private Vector2 cornerShift;
        private CanvasGroup vanillaGroup;
        /// <summary>
        /// True while this card wants the vanilla panel hidden; ApplyVanilla ORs this over every
        /// card sharing the panel.
        /// </summary>
        private bool vanillaHideWanted;
        private RectTransform chatRoot;
        /// <summary>
        /// Full chat lift this card needs at cardAlpha 1; ApplyChat scales it by the card's current
        /// alpha.
        /// </summary>
        private float chatShift;
        /// <summary>
        /// Built hierarchy: content holds BackFade (portrait side), the bar clone, then FrontFade
        /// (buff row, ring side, HP text); sibling order sets drawing order.
        /// </summary>
        private RectTransform content;
        private RectTransform back;
        private RectTransform portraitRoot;
        private RectTransform front;
        private CanvasGroup backGroup;
        private CanvasGroup frontGroup;
        private CanvasGroup barGroup;
        private RectTransform ringRoot;
        private HealthBar bar;
        private RectTransform barRect;
        /// <summary>
        /// This card's own copy of the bar style, destroyed with the card or on unmount.
        /// </summary>
        private HealthBarStyle barStyle;
        private BuffDisplay buffs;
        private RectTransform buffRect;
        private TextMeshProUGUI hpText;
        private TextMeshProUGUI number;
        private bool infinitySupported;
        private Image shineNear;
        private Image shineFar;
        private Image rays;
        private Image halo;
        private Image portrait;
        private Image twinkle;
        private Image ringGlow;
        private Image arc;
        private RectTransform lockRect;
        private Image lockStar;
        private Image lockLeft;
        private Image lockRight;
        private Image zeroStar;
        private Image zeroLeft;
        private Image zeroRight;
        /// <summary>
        /// Card fade from 0 to 1; it also scales the chat lift and sets how far the vanilla panel
        /// fades.
        /// </summary>
        private float cardAlpha;
        private bool shown;
        /// <summary>
        /// Cross-fade from the normal lock art (0) to the zero art (1), which follows exiting mode.
        /// </summary>
        private float zeroAlpha;
        /// <summary>
        /// Bodies last handed to the bar and the buff row, so sources are only reassigned when the
        /// body changes.
        /// </summary>
        private CharacterBody barSourceBody;
        private CharacterBody buffSourceBody;

        private readonly RectTransform[] nodeRects = new RectTransform[Nodes];
        private readonly Image[] glowImages = new Image[Nodes];
        private readonly Image[] emptyImages = new Image[Nodes];
        private readonly Image[] activeImages = new Image[Nodes];
        private readonly Image[] sparkImages = new Image[Sparks];
        private readonly Image[] streakImages = new Image[Streaks];
        /// <summary>
        /// Per-slot streak state: birth time, lifetime (0 means idle), earliest respawn time,
        /// direction, start distance, travel and peak alpha.
        /// </summary>
        private readonly float[] streakBorn = new float[Streaks];
        private readonly float[] streakLife = new float[Streaks];
        private readonly float[] streakNext = new float[Streaks];
        private readonly Vector2[] streakDir = new Vector2[Streaks];
        private readonly float[] streakStart = new float[Streaks];
        private readonly float[] streakTravel = new float[Streaks];
        private readonly float[] streakPeak = new float[Streaks];
        /// <summary>
        /// Graphics listed for Dump; the streak images are left out.
        /// </summary>
        private readonly List<Graphic> parts = new List<Graphic>();
        /// <summary>
        /// Lit state from the previous frame, used to start a flash when a node turns on.
        /// </summary>
        private readonly bool[] nodeLit = new bool[Nodes];
        /// <summary>
        /// Per-node cross-fade from empty (0) to active (1).
        /// </summary>
        private readonly float[] nodeActive = new float[Nodes];
        /// <summary>
        /// Seconds since a node's flash started, or -1 when it is not flashing.
        /// </summary>
        private readonly float[] nodeFlash = new float[Nodes];
        /// <summary>
        /// Last countdown text; an empty value means nothing was shown yet, so the first real text
        /// doesn't pop.
        /// </summary>
        private string numberText = "";
        /// <summary>
        /// Set well in the past so no pop, shake or tint plays before the first real event.
        /// </summary>
        private float numberChangedAt = -10f;
        /// <summary>
        /// Baseline health fraction for heal detection; -1 means none yet.
        /// </summary>
        private float lastHealthFraction = -1f;
        private float hurtAt = -10f;
        private float healAt = -10f;
        /// <summary>
        /// Start value that never matches a real HP, so the first frame always writes the text.
        /// </summary>
        private int lastHp = int.MinValue;
        /// <summary>
        /// Matches content being active when Build makes it, so the first hide really deactivates
        /// it.
        /// </summary>
        private bool partsActive = true;

        #region Template

        /// <summary>
        /// Reads the config, hooks HUD visibility and, when the card is on and its art is
        /// available, builds the template and hooks the bar colours.
        /// </summary>
        internal static void Init()
        {
            // The HUD hiding is hooked even when the card is off, so it follows its own option.
            HideDuringTransform = PhainonMod.Modules.Config.hideHudDuringTransform.Value;
            HUD.shouldHudDisplay += OnShouldHudDisplay;
            bool requested = PhainonMod.Modules.Config.khaslanaHealthCard.Value;
            // The template, and with it the bar colour hook, exist only when the card is requested
            // and GaugeArt reports its core art available.
            if (requested && PhainonMod.Modules.GaugeArt.CoreAvailable)
            {
                Template = CreateTemplate();
                // This hook runs for every HealthBar in the game; UpdateBarInfos filters it to the
                // card clones.
                On.RoR2.UI.HealthBar.UpdateBarInfos += UpdateBarInfos;
            }
            // The log line reports the card state and the transformation hiding together.
            string hud = HideDuringTransform ? "HUD hidden during the transformation" : "HUD kept during the transformation";
            if (!requested)
                Log.Info("Khaslana card: off (config HUD / Khaslana Health Card); " + hud + ".");
            else if (!Template)
                Log.Warning("Khaslana card: off, the HUD art is missing (" + PhainonMod.Modules.GaugeArt.Summary + "); " + hud + ".");
            else
                Log.Info("Khaslana card: on; " + hud + ".");
        }

        /// <summary>An inactive card under an inactive holder kept across scenes, cloned per HUD.</summary>
        private static GameObject CreateTemplate()
        {
            var holder = new GameObject("PhainonCardTemplates");
            // The holder is inactive, so the card below it never wakes as a template; only its
            // clones under an active HUD run Awake and OnEnable.
            holder.SetActive(false);
            // Keeps the template across scene loads, so Init needs to run only once.
            DontDestroyOnLoad(holder);
            int ui = LayerMask.NameToLayer("UI");
            // Falls back to layer 5 when no layer is named UI.
            var root = new GameObject("KhaslanaHealthCard", typeof(RectTransform)) { layer = ui >= 0 ? ui : 5 };
            root.transform.SetParent(holder.transform, false);
            // Awake reads this group as rootGroup; Animate uses it to hide the whole card.
            var group = root.AddComponent<CanvasGroup>();
            group.interactable = false;
            // The HudElement supplies the HUD and the target body events the card listens to.
            root.AddComponent<HudElement>();
            root.AddComponent<KhaslanaHealthCard>();
            return root;
        }
        #endregion

        #region Health bar colours

        /// <summary>
        /// Recolours the trailing fill and the regainable segment of the cards' bars to teal,
        /// except while they flash on critical health.
        /// </summary>
        private static void UpdateBarInfos(On.RoR2.UI.HealthBar.orig_UpdateBarInfos orig, HealthBar self)
        {
            // The original runs first so the teal overrides the colours it has just computed.
            orig(self);
            // Non-card bars are left alone, as are card bars flashing for critical health, so that
            // flash still shows.
            if (!IsCardBar(self) || (self.healthCritical && self.style.flashOnHealthCritical))
                return;
            // Taken by reference so the colour writes land in the bar's own collection.
            ref var infos = ref self.barInfoCollection;
            infos.trailingOverHealthbarInfo.color = Teal;
            // Multiplies the regainable style's base colour by teal channel by channel rather than
            // replacing it.
            infos.regainableHealthBarInfo.color = self.style.regainableHealthStyle.baseColor * Teal;
        }

        /// <summary>Whether the bar is one of the cards' clones.</summary>
        private static bool IsCardBar(HealthBar bar)
        {
            // Linear scan over the live cards; their count is expected to stay small.
            foreach (var card in Instances)
            {
                if (card.bar == bar)
                    return true;
            }
            return false;
        }

        /// <summary>True while a card is mounted on this HUD.</summary>
        internal static bool ShowsTimer(HUD hud)
        {
            // A missing HUD never counts as showing the timer.
            if (!hud)
                return false;
            foreach (var card in Instances)
            {
                // Only a card that mounted and did not fail on this very HUD counts.
                if (card.mounted && !card.mountFailed && card.hud == hud)
                    return true;
            }
            return false;
        }
        #endregion

        #region Mounting

        /// <summary>
        /// Hides the whole HUD while the target body plays its transformation cinematic, when
        /// <see cref="HideDuringTransform"/> is set.
        /// </summary>
        private static void OnShouldHudDisplay(HUD hud, ref bool shouldDisplay)
        {
            // Nothing to do when the HUD is already hidden, the option is off or there is no HUD.
            if (!shouldDisplay || !HideDuringTransform || !hud)
                return;
            GameObject body = hud.targetBodyObject;
            if (!body)
                return;
            PhainonBodyBehaviour behaviour = body.GetComponent<PhainonBodyBehaviour>();
            // Only a body with PhainonBodyBehaviour that reports being in its transformation
            // cinematic hides the HUD.
            if (behaviour && behaviour.InTransformCinematic)
                shouldDisplay = false;
        }
        #endregion

        #region Lifecycle

        /// <summary>
        /// Every enabled card, kept in sync by OnEnable and OnDisable; the static helpers iterate
        /// this list.
        /// </summary>
        internal static readonly List<KhaslanaHealthCard> Instances = new List<KhaslanaHealthCard>();
        /// <summary>
        /// Set whenever the display must jump straight to the current state without easing; cleared
        /// at the end of each Animate.
        /// </summary>
        private bool snap = true;

        private void Awake()
        {
            hudElement = GetComponent<HudElement>();
            // Added by CreateTemplate, so every clone has it.
            rootGroup = GetComponent<CanvasGroup>();
            rootRect = (RectTransform)transform;
        }

        private void OnEnable()
        {
            // Registered first so this card counts in the shared panel and chat calculations from
            // its first frame.
            Instances.Add(this);
            hudElement.onTargetBodyDiscovered += OnTargetBodyDiscovered;
            hudElement.onTargetBodyLost += OnTargetBodyLost;
            GlobalEventManager.onClientDamageNotified += OnClientDamageNotified;
            // The HUD element may already have a target, so discovery runs at once instead of
            // waiting for the event.
            OnTargetBodyDiscovered(hudElement.targetCharacterBody);
            cardAlpha = 0f;
        }

        private void OnDisable()
        {
            Instances.Remove(this);
            hudElement.onTargetBodyDiscovered -= OnTargetBodyDiscovered;
            hudElement.onTargetBodyLost -= OnTargetBodyLost;
            GlobalEventManager.onClientDamageNotified -= OnClientDamageNotified;
            // Clears the target only if it is still the current one.
            OnTargetBodyLost(targetBody);
        }

        /// <summary>Marks a hit on the target body for the shake and the hurt tint; hits under 2% of full health are ignored.</summary>
        private void OnClientDamageNotified(DamageDealtMessage message)
        {
            // Needs a target body with a health component to compare against.
            HealthComponent health = targetBody ? targetBody.healthComponent : null;
            // Hits during a snap frame are ignored, so the first frame after a body change or a
            // reappearance doesn't shake.
            if (message == null || !health || message.victim != targetBody.gameObject || snap)
                return;
            // Full health is floored at 1 so zero health cannot make every hit count; at 1000 full
            // health a hit of 20 or more shakes.
            if (message.damage >= ReactThreshold * Mathf.Max(1f, health.fullCombinedHealth))
                hurtAt = Time.unscaledTime;
        }

        private void OnDestroy()
        {
            // OnDisable has already removed this card from Instances, so the panel and chat are
            // recomputed from the remaining cards only.
            ReleaseVanilla();
            if (buffs)
            {
                // Detaches the buff row clone from its body before the card goes.
                buffs.SetSource(null);
                buffs.SetViewer(null);
            }
            // Destroys the style copy this card owns; the vanilla bar keeps its own style.
            if (barStyle)
                Destroy(barStyle);
        }

        private void OnTargetBodyDiscovered(CharacterBody body)
        {
            targetBody = body;
            targetBehaviour = body ? body.GetComponent<PhainonBodyBehaviour>() : null;
            // The Form state machine is passed to the state update each frame; it is null without
            // a body or when the body has none by that name.
            formMachine = body ? EntityStateMachine.FindByCustomName(body.gameObject, "Form") : null;
            // A new body starts from a fresh form state, snaps the display and drops the heal
            // baseline.
            state.ResetForm();
            snap = true;
            lastHealthFraction = -1f;
        }

        private void OnTargetBodyLost(CharacterBody body)
        {
            // A lost body only clears the target when it is the one being tracked.
            if (body == targetBody)
            {
                targetBody = null;
                targetBehaviour = null;
                formMachine = null;
            }
        }
        #endregion

        #region Update

        private void LateUpdate()
        {
            // Mounting is retried every frame until it succeeds; after a failure nothing runs
            // until Unmount clears the flag.
            if (mountFailed || (!mounted && !TryMount()))
                return;
            // Relays out only when the vanilla rect could be measured and moved or resized.
            if (MeasureVanilla(out Vector2 barMin, out Vector2 barSize) && (barMin != vanillaBarMin || barSize != vanillaBarSize))
                ApplyLayout();
            // The state advances on scaled time; a true result marks a jump, so the next Animate
            // snaps instead of easing.
            if (state.Update(targetBody, formMachine, Time.deltaTime))
                snap = true;
            // Animation uses unscaled time so it keeps running while the game's time scale is
            // changed.
            Animate(Time.unscaledDeltaTime);
            // Runs after Animate so the vanilla fade and chat lift use this frame's cardAlpha and
            // shown.
            UpdateVanilla();
        }
        #endregion

        #region Mounting

        /// <summary>
        /// The HUD's bottom-left corner in the cluster's local coordinates, or NaN while it can't
        /// be measured.
        /// </summary>
        private Vector2 ScreenCornerInCluster()
        {
            RectTransform hudRect = hud ? hud.transform as RectTransform : null;
            if (!hudRect || !cluster)
                return new Vector2(float.NaN, float.NaN);
            Vector3[] corners = MeasureCorners;
            // Index 0 of GetWorldCorners is the bottom-left corner.
            hudRect.GetWorldCorners(corners);
            Vector3 local = cluster.InverseTransformPoint(corners[0]);
            // Made relative to the cluster rect's bottom-left, the card root's origin, and rounded
            // to whole units.
            return new Vector2(Mathf.Round(local.x - cluster.rect.xMin), Mathf.Round(local.y - cluster.rect.yMin));
        }

        /// <summary>
        /// Vanilla bar rect in the cluster's local coordinates: position plus world-corner size,
        /// so a bar scale or an anchor change shows up. False while the rect can't be measured.
        /// </summary>
        private bool MeasureVanilla(out Vector2 min, out Vector2 size)
        {
            min = size = Vector2.zero;
            if (!vanillaBar || !cluster)
                return false;
            Vector3[] corners = MeasureCorners;
            ((RectTransform)vanillaBar.transform).GetWorldCorners(corners);
            Vector3 bl = cluster.InverseTransformPoint(corners[0]);
            Vector3 tr = cluster.InverseTransformPoint(corners[2]);
            var origin = new Vector2(cluster.rect.xMin, cluster.rect.yMin);
            // Rounding keeps tiny float drift from counting as a change every frame.
            min = new Vector2(Mathf.Round(bl.x - origin.x), Mathf.Round(bl.y - origin.y));
            size = new Vector2(Mathf.Round(tr.x - bl.x), Mathf.Round(tr.y - bl.y));
            // A width of 1 or less counts as unmeasurable, which skips the relayout.
            return size.x > 1f;
        }

        /// <summary>
        /// Moves the card into the cluster holding the HUD's health bar panel, builds its parts
        /// and lays them out. Fails for good when the HUD has no such cluster.
        /// </summary>
        private bool TryMount()
        {
            // Uses the HUD element's HUD when set, otherwise the nearest HUD above the card.
            hud = hudElement.hud ? hudElement.hud : GetComponentInParent<HUD>();
            // No HUD yet is not a failure; mounting is tried again next frame.
            if (!hud)
                return false;
            vanillaBar = hud.healthBar;
            vanillaBuffs = hud.buffDisplay;
            // The bar's parent is the panel that gets faded; that panel's parent is the cluster
            // the card joins.
            RectTransform barPanel = vanillaBar ? vanillaBar.transform.parent as RectTransform : null;
            cluster = barPanel ? barPanel.parent as RectTransform : null;
            if (!vanillaBar || !cluster)
            {
                // A HUD without this shape fails for good, and the warning is logged once per
                // session.
                mountFailed = true;
                if (!mountWarned)
                {
                    mountWarned = true;
                    Log.Warning("Khaslana card: the HUD has no health bar under a cluster (another HUD mod?); no card, the timer stays on the ring around R.");
                }
                return false;
            }
            // First sibling, so the card draws behind the cluster's other children.
            transform.SetParent(cluster, false);
            transform.SetAsFirstSibling();
            // The root sits at the cluster's bottom-left with zero size, so every layout position
            // is an offset from that corner.
            rootRect.anchorMin = rootRect.anchorMax = Vector2.zero;
            rootRect.pivot = Vector2.zero;
            rootRect.sizeDelta = Vector2.zero;
            rootRect.anchoredPosition = Vector2.zero;
            rootRect.localScale = Vector3.one;
            rootRect.localRotation = Quaternion.identity;
            // The panel gets a CanvasGroup for fading if it has none.
            vanillaGroup = barPanel.GetComponent<CanvasGroup>();
            if (!vanillaGroup)
                vanillaGroup = barPanel.gameObject.AddComponent<CanvasGroup>();
            // Found by name; without it the chat lift is simply skipped.
            chatRoot = cluster.Find("ChatBoxRoot") as RectTransform;
            mounted = true;
            // Build must come before ApplyLayout, which positions the parts Build creates.
            Build();
            ApplyLayout();
            // One log line with the measured rect, the derived bar size, corner move, chat lift
            // and which optional parts exist.
            Log.Info("Khaslana card: mounted for " + (targetBody ? targetBody.name : "<no body yet>")
                + " under " + Path(transform.parent) + " (sibling " + transform.GetSiblingIndex()
                + "), vanilla bar " + vanillaBarSize.x.ToString("0.#") + "x" + vanillaBarSize.y.ToString("0.#")
                + " at (" + vanillaBarMin.x.ToString("0.#") + ", " + vanillaBarMin.y.ToString("0.#")
                + ") -> card bar " + (Layout.BarLength * vanillaBarSize.x).ToString("0.#") + "x" + Layout.BarHeight.ToString("0.#") + ", "
                + "moved (" + cornerShift.x.ToString("0.#") + ", " + cornerShift.y.ToString("0.#")
                + ") towards the screen corner at (" + screenCorner.x.ToString("0.#") + ", " + screenCorner.y.ToString("0.#") + "), "
                + "buff row " + (buffs ? "cloned" : "none") + ", HP text " + (hpText ? "ok" : "none") + ", "
                + (chatRoot ? "chat bottom " + chatBottom.ToString("0.#") + " -> up " + chatShift.ToString("0.#") : "no chat root") + ", "
                + "countdown " + (number ? (infinitySupported ? "ok (infinity sign)" : "ok (no infinity glyph)") : "none") + ".");
            return true;
        }

        /// <summary>
        /// Builds the card's parts: the portrait with its shines, rays, streaks, halo and
        /// twinkle behind, the bar clone, then the buff row, the star ring with its lock, sparks
        /// and countdown, and the HP text in front.
        /// </summary>
        private void Build()
        {
            // Cleared because Build runs again after every unmount.
            parts.Clear();
            content = NewRect("Content", transform, Vector2.zero);

            RectTransform backFade = NewRect("BackFade", content, Vector2.zero);
            // Everything on the portrait side fades together through this group.
            backGroup = NewFadeGroup(backFade);
            back = NewRect("Back", backFade, Vector2.zero);
            portraitRoot = NewRect("PortraitRoot", back, Vector2.zero);
            shineFar = NewImage("ShineFar", portraitRoot, GlowArt);
            shineNear = NewImage("ShineNear", portraitRoot, GlowArt);
            rays = NewImage("Rays", portraitRoot, RaysArt);
            RectTransform streakRoot = NewRect("Streaks", portraitRoot, Vector2.zero);
            for (int i = 0; i < Streaks; i++)
            {
                // Streak images are kept out of parts and get their sprites below.
                streakImages[i] = NewImage("Streak" + (i + 1).ToString("00"), streakRoot, null, false);
                // Every third slot, six of the sixteen, gets the dashed streak shape.
                streakImages[i].sprite = StreakSprite(i % 3 == 0);
                streakImages[i].enabled = streakImages[i].sprite;
            }
            // Added after the streaks, so the halo and portrait draw on top of them.
            halo = NewImage("Halo", portraitRoot, HaloArt);
            portrait = NewImage("Portrait", portraitRoot, PortraitArt);
            twinkle = NewImage("Twinkle", portraitRoot, SparkArt);
            shineNear.color = ShineNear;
            shineFar.color = ShineFar;
            rays.color = RaysColor;
            twinkle.color = TwinkleColor;

            // The bar clone is created between the two fade groups, so it draws above the portrait
            // side and below the ring and HP text.
            BuildBar();

            RectTransform frontFade = NewRect("FrontFade", content, Vector2.zero);
            frontGroup = NewFadeGroup(frontFade);
            // The buff row comes first in FrontFade so the ring and HP text draw over it.
            BuildBuffs(frontFade);
            front = NewRect("Front", frontFade, Vector2.zero);
            ringRoot = NewRect("RingRoot", front, Vector2.zero);
            ringGlow = NewImage("RingGlow", ringRoot, GlowArt);
            arc = NewImage("Arc", ringRoot, null);
            // The arc is drawn procedurally rather than loaded as art.
            arc.sprite = ArcSprite();
            arc.enabled = arc.sprite;
            RectTransform ring = NewRect("Ring", ringRoot, Vector2.zero);
            RectTransform glows = NewRect("Glows", ring, Vector2.zero);
            RectTransform stars = NewRect("Stars", ring, Vector2.zero);
            for (int i = 0; i < Nodes; i++)
            {
                int star = i + 1;
                // Star art is named per node index by GaugeArt, with Glow, Empty and Active
                // variants.
                glowImages[i] = NewImage("Glow" + star.ToString("00"), glows, PhainonMod.Modules.GaugeArt.StarName(star, "Glow"));
                nodeRects[i] = NewRect("Node" + star.ToString("00"), stars, Vector2.zero);
                // Empty and Active share one node rect so they cross-fade in place.
                emptyImages[i] = NewImage("Empty", nodeRects[i], PhainonMod.Modules.GaugeArt.StarName(star, "Empty"));
                activeImages[i] = NewImage("Active", nodeRects[i], PhainonMod.Modules.GaugeArt.StarName(star, "Active"));
            }
            lockRect = NewRect("Lock", ringRoot, Vector2.zero);
            lockLeft = NewImage("Left", lockRect, LockLeftArt);
            lockRight = NewImage("Right", lockRect, LockRightArt);
            lockStar = NewImage("Star", lockRect, LockStarArt);
            // The zero variants share the lock rect and sit on top of the normal lock halves and
            // star.
            zeroLeft = NewImage("ZeroLeft", lockRect, LockLeftArt + ZeroSuffix);
            zeroRight = NewImage("ZeroRight", lockRect, LockRightArt + ZeroSuffix);
            zeroStar = NewImage("ZeroStar", lockRect, LockStarArt + ZeroSuffix);
            for (int i = 0; i < Sparks; i++)
                sparkImages[i] = NewImage("Spark" + (i + 1), ringRoot, SparkArt);

            // Placed under the lock so it scales with the lock's pulse.
            number = CopyText("Countdown", lockRect);
            // The countdown can show the infinity sign only when its font, including fallbacks,
            // has the glyph.
            infinitySupported = number && number.font && number.font.HasCharacter(InfinityChar, true, true);
            // Placed under FrontFade so the HP text fades with the ring side.
            hpText = CopyText("HpText", frontFade);

            // Resets every animation value, so a fresh or rebuilt card starts hidden and snaps on
            // its first shown frame.
            System.Array.Clear(nodeLit, 0, Nodes);
            System.Array.Clear(nodeActive, 0, Nodes);
            for (int i = 0; i < Nodes; i++)
                nodeFlash[i] = -1f;
            cardAlpha = 0f;
            rootGroup.alpha = 0f;
            backGroup.alpha = frontGroup.alpha = 0f;
            if (barGroup)
                barGroup.alpha = 0f;
            zeroAlpha = 0f;
            numberText = "";
            lastHp = int.MinValue;
            lastHealthFraction = -1f;
            barSourceBody = null;
            buffSourceBody = null;
            partsActive = true;
            snap = true;
        }

        /// <summary>
        /// Clones the vanilla bar, emptied of its segments, number sprites and texts, with its
        /// own copy of the bar style, a translucent track and a dark outline.
        /// </summary>
        private void BuildBar()
        {
            bar = null;
            barRect = null;
            if (!vanillaBar)
                return;
            // The clone starts under content with the same components and children as the vanilla
            // bar.
            GameObject go = Instantiate(vanillaBar.gameObject, content, false);
            go.name = "KhaslanaHealthBar";
            // Runs before anything else reads the clone's components.
            DropStaleModCopies(vanillaBar.gameObject, go);
            bar = go.GetComponent<HealthBar>();
            barRect = (RectTransform)go.transform;
            if (bar.barContainer)
            {
                // Copied segment objects are destroyed at once so the container is empty straight
                // away.
                for (int i = bar.barContainer.childCount - 1; i >= 0; i--)
                    DestroyImmediate(bar.barContainer.GetChild(i).gameObject);
            }
            if (bar.spriteAsNumberManager)
            {
                // The copied number renderer is switched off and detached so the clone draws no
                // sprite digits.
                bar.spriteAsNumberManager.gameObject.SetActive(false);
                bar.spriteAsNumberManager = null;
            }
            // Without texts or a viewer the clone writes no numbers of its own; the card uses
            // hpText instead.
            bar.currentHealthText = null;
            bar.fullHealthText = null;
            bar.viewerBody = null;
            if (bar._style)
            {
                // The clone gets its own style asset, so RestyleBar never touches the one the
                // vanilla bar uses.
                barStyle = Instantiate(bar._style);
                barStyle.name = "KhaslanaHealthBarStyle";
                bar._style = barStyle;
            }
            // Without an ally style the clone always uses the copied style.
            bar._allyStyle = null;

            var image = go.GetComponent<Image>();
            if (image)
            {
                // The bar's background becomes a plain translucent track with a dark one-unit
                // outline down and right.
                image.sprite = null;
                image.color = TrackColor;
                image.raycastTarget = false;
                Outline shadow = go.GetComponent<Outline>();
                if (!shadow)
                    shadow = go.AddComponent<Outline>();
                shadow.effectColor = new Color(0f, 0f, 0f, 0.85f);
                shadow.effectDistance = new Vector2(1f, -1f);
            }
            // Anchored at content's bottom-left; position and size come from ApplyLayout.
            barRect.anchorMin = barRect.anchorMax = Vector2.zero;
            barRect.pivot = Vector2.zero;
            barRect.localScale = Vector3.one;
            barRect.localRotation = Quaternion.identity;
            // The bar's own group shows or hides it instantly while the fade groups handle the
            // rest of the card.
            barGroup = go.GetComponent<CanvasGroup>();
            if (!barGroup)
                barGroup = go.AddComponent<CanvasGroup>();
            barGroup.blocksRaycasts = false;
            barGroup.interactable = false;
            barGroup.alpha = 0f;
        }

        /// <summary>
        /// Components that other mods add in HealthBar.Awake come along with the clone and are
        /// added again when the clone wakes up. For each type the copy holds more of than the
        /// source bar, the first ones (as many as the source holds) are removed.
        /// </summary>
        private static void DropStaleModCopies(GameObject source, GameObject copy)
        {
            // An inactive clone has not run Awake, so it holds no extra copies yet.
            if (!copy.activeInHierarchy)
                return;
            // Counts how many of each component type the source bar holds.
            var declared = new Dictionary<System.Type, int>();
            foreach (Component component in source.GetComponents<Component>())
            {
                if (component)
                {
                    declared.TryGetValue(component.GetType(), out int count);
                    declared[component.GetType()] = count + 1;
                }
            }
            // Groups the clone's components by type in the order GetComponents returns them.
            var found = new Dictionary<System.Type, List<Component>>();
            foreach (Component component in copy.GetComponents<Component>())
            {
                if (!component)
                    continue;
                if (!found.TryGetValue(component.GetType(), out List<Component> list))
                    found[component.GetType()] = list = new List<Component>();
                list.Add(component);
            }
            List<string> removed = null;
            foreach (KeyValuePair<System.Type, List<Component>> pair in found)
            {
                declared.TryGetValue(pair.Key, out int allowed);
                // Types the source lacks, and types the clone holds no more of than the source,
                // are left untouched.
                if (allowed == 0 || pair.Value.Count <= allowed)
                    continue;
                // For a type the source holds once and the clone twice, only the first copy is
                // destroyed and the one added on wake stays.
                for (int i = 0; i < allowed; i++)
                    DestroyImmediate(pair.Value[i]);
                (removed ?? (removed = new List<string>())).Add(pair.Key.FullName + " x" + allowed);
            }
            if (removed != null)
                Log.Info("Khaslana card: the bar clone had stale copies of components another mod adds in HealthBar.Awake; removed " + string.Join(", ", removed) + " (its fresh ones kept).");
        }

        /// <summary>
        /// Latches the vanilla fractions (and zeroed smoothing velocities) into the bar's caches,
        /// so the first frame after appearing shows the real fill instead of animating up from
        /// empty.
        /// </summary>
        private void SnapBar()
        {
            // The clone's source is set in UpdateSources; without one there is nothing to latch.
            HealthComponent health = bar ? bar.source : null;
            if (!health)
                return;
            HealthComponent.HealthBarValues values = health.GetHealthBarValues();
            bar.cachedFractionalValue = values.healthFraction;
            bar.healthFractionVelocity = 0f;
            bar.cachedRegainableHealthFractionalValue = values.regainableHealthFraction;
            bar.regainableHealthFractionVelocity = 0f;
        }

        /// <summary>Fade groups start invisible and non-interactive.</summary>
        private static CanvasGroup NewFadeGroup(RectTransform rect)
        {
            var group = rect.gameObject.AddComponent<CanvasGroup>();
            group.interactable = false;
            group.alpha = 0f;
            return group;
        }

        /// <summary>
        /// Copies the vanilla bar styles into the card's style, with their heights scaled to the
        /// card bar; the trailing fill turns teal and the instant heal segment pale lemon.
        /// </summary>
        private void RestyleBar()
        {
            // Needs both this card's style copy and a vanilla style to read from.
            if (!barStyle || !vanillaBar || !vanillaBar._style)
                return;
            HealthBarStyle source = vanillaBar._style;
            // Segment heights shrink to the card bar's height: a 28-unit vanilla bar with
            // BarHeight 14 gives 0.5; an unmeasured height keeps 1.
            float scale = vanillaBarSize.y > 1f ? Layout.BarHeight / vanillaBarSize.y : 1f;
            // Every entry is read from the vanilla style and written into the card's copy, so a
            // relayout rescales from the vanilla sizes.
            barStyle.trailingOverHealthBarStyle = Scaled(source.trailingOverHealthBarStyle, scale, Teal);
            barStyle.instantHealthBarStyle = Scaled(source.instantHealthBarStyle, scale, HealTint);
            barStyle.trailingUnderHealthBarStyle = Scaled(source.trailingUnderHealthBarStyle, scale, null);
            barStyle.shieldBarStyle = Scaled(source.shieldBarStyle, scale, null);
            barStyle.curseBarStyle = Scaled(source.curseBarStyle, scale, null);
            barStyle.barrierBarStyle = Scaled(source.barrierBarStyle, scale, null);
            barStyle.hullBarStyle = Scaled(source.hullBarStyle, scale, null);
            barStyle.flashBarStyle = Scaled(source.flashBarStyle, scale, null);
            barStyle.cullBarStyle = Scaled(source.cullBarStyle, scale, null);
            barStyle.magneticStyle = Scaled(source.magneticStyle, scale, null);
            barStyle.ospStyle = Scaled(source.ospStyle, scale, null);
            barStyle.lowHealthOverStyle = Scaled(source.lowHealthOverStyle, scale, null);
            barStyle.lowHealthUnderStyle = Scaled(source.lowHealthUnderStyle, scale, null);
            barStyle.echoDamageStyle = Scaled(source.echoDamageStyle, scale, null);
            barStyle.lunarRuinStyle = Scaled(source.lunarRuinStyle, scale, null);
            barStyle.repairingDroneStyle = Scaled(source.repairingDroneStyle, scale, null);
            barStyle.collectiveEliteStyle = Scaled(source.collectiveEliteStyle, scale, null);
            barStyle.acolyteSacrificeStyle = Scaled(source.acolyteSacrificeStyle, scale, null);
            barStyle.disabledHealStyle = Scaled(source.disabledHealStyle, scale, null);
            barStyle.regainableHealthStyle = Scaled(source.regainableHealthStyle, scale, null);
        }

        private static HealthBarStyle.BarStyle Scaled(HealthBarStyle.BarStyle style, float scale, Color? color)
        {
            // Scales only the size; the base colour changes only when a colour is given.
            style.sizeDelta *= scale;
            if (color.HasValue)
                style.baseColor = color.Value;
            return style;
        }

        /// <summary>Clones the vanilla buff row, emptied of its icons.</summary>
        private void BuildBuffs(Transform parent)
        {
            buffs = null;
            buffRect = null;
            // Without a vanilla buff row the card has no buff row either.
            if (!vanillaBuffs)
                return;
            GameObject go = Instantiate(vanillaBuffs.gameObject, parent, false);
            go.name = "KhaslanaBuffRow";
            // Copied icons are destroyed at once; the clone fills the row again once it has a
            // source.
            for (int i = go.transform.childCount - 1; i >= 0; i--)
                DestroyImmediate(go.transform.GetChild(i).gameObject);
            buffs = go.GetComponent<BuffDisplay>();
            buffRect = (RectTransform)go.transform;
            // Anchored at the parent's bottom-left; scale, position and size come from
            // ApplyLayout.
            buffRect.anchorMin = buffRect.anchorMax = Vector2.zero;
            buffRect.pivot = Vector2.zero;
            buffRect.localRotation = Quaternion.identity;
        }

        /// <summary>A text copied off the HUD's level text, or null when there is none.</summary>
        private TextMeshProUGUI CopyText(string name, Transform parent)
        {
            // Both card texts copy the HUD's level text; without it the card has no countdown and
            // no HP number.
            TextMeshProUGUI source = hud && hud.levelText ? hud.levelText.targetText : null;
            if (!source)
                return null;
            GameObject go = Instantiate(source.gameObject, parent, false);
            go.name = name;
            go.SetActive(true);
            for (int i = go.transform.childCount - 1; i >= 0; i--)
                Destroy(go.transform.GetChild(i).gameObject);
            var text = go.GetComponent<TextMeshProUGUI>();
            // A copy without a TextMeshProUGUI is thrown away and reported as missing.
            if (!text)
            {
                Destroy(go);
                return null;
            }
            text.raycastTarget = false;
            // Fixed size, no wrapping and overflow, so fontSize holds and a long number draws past
            // its rect instead of shrinking.
            text.enableAutoSizing = false;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.text = "";
            RectTransform rect = text.rectTransform;
            rect.anchorMin = rect.anchorMax = Vector2.zero;
            rect.localRotation = Quaternion.identity;
            rect.localScale = Vector3.one;
            parts.Add(text);
            return text;
        }

        private RectTransform NewRect(string name, Transform parent, Vector2 anchor)
        {
            // New rects share the card's layer, take a centred pivot and start with zero size
            // until placed.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)) { layer = gameObject.layer }.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = anchor;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        /// <summary>A centred, invisible image with the named art (disabled when the art is missing).</summary>
        private Image NewImage(string name, Transform parent, string spriteName, bool listed = true)
        {
            var image = NewRect(name, parent, new Vector2(0.5f, 0.5f)).gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            // A null name leaves the sprite empty for procedural art assigned later.
            image.sprite = spriteName != null ? PhainonMod.Modules.GaugeArt.Get(spriteName) : null;
            image.type = Image.Type.Simple;
            image.preserveAspect = false;
            image.enabled = image.sprite;
            // Parts start fully transparent; Animate sets their alpha on the canvas renderer every
            // frame.
            image.canvasRenderer.SetAlpha(0f);
            if (listed)
                parts.Add(image);
            return image;
        }

        /// <summary>A thin ring segment of 110 degrees fading in towards its head, drawn once.</summary>
        private static Sprite ArcSprite()
        {
            if (arcSprite)
                return arcSprite;
            var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KhaslanaCardArc"
            };
            var pixels = new Color32[128 * 128];
            // The centre of the 128-pixel grid, halfway between pixels 63 and 64.
            float center = 63.5f;
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float dx = x - center;
                    float dy = y - center;
                    float radius = Mathf.Sqrt(dx * dx + dy * dy);
                    // Angle measured clockwise from straight up, wrapped into 0 to 360 degrees.
                    float angle = Mathf.Repeat(Mathf.Atan2(dx, dy) * Mathf.Rad2Deg, 360f);
                    // Pixels past 110 degrees are empty; within the segment alpha grows from the
                    // tail at 0 degrees to the head at 110.
                    float tail = angle <= 110f ? angle / 110f : 0f;
                    // A ring of radius 57 fading linearly to nothing 2.6 pixels to either side:
                    // radius 58.3 gives 0.5.
                    float band = Mathf.Clamp01(1f - Mathf.Abs(radius - 57f) / 2.6f);
                    // Tail squared times band, brightened towards the head: tail 0.5 on the band
                    // gives 0.25 × 0.8 = 0.2.
                    float alpha = tail * tail * band * (0.6f + 0.4f * tail);
                    pixels[y * 128 + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255f * Mathf.Clamp01(alpha)));
                }
            }
            texture.SetPixels32(pixels);
            // Built without mipmaps, and the CPU copy of the pixels is dropped after upload.
            texture.Apply(false, true);
            DontDestroyOnLoad(texture);
            // One pixel per unit; ApplyLayout sets the on-screen size anyway.
            arcSprite = Sprite.Create(texture, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 1f, 0u, SpriteMeshType.FullRect);
            arcSprite.name = "KhaslanaCardArc";
            DontDestroyOnLoad(arcSprite);
            return arcSprite;
        }

        /// <summary>A soft light streak brightening towards its head, optionally with a gap, drawn once per shape.</summary>
        private static Sprite StreakSprite(bool dashed)
        {
            // Each of the two shapes is drawn once and cached in its own static field.
            Sprite cached = dashed ? dashedStreakSprite : streakSprite;
            if (cached)
                return cached;
            string name = dashed ? "KhaslanaCardStreakDashed" : "KhaslanaCardStreak";
            var texture = new Texture2D(64, 8, TextureFormat.RGBA32, false, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = name
            };
            var pixels = new Color32[64 * 8];
            float middle = 3.5f;
            for (int x = 0; x < 64; x++)
            {
                // Position along the streak from 0 at the tail to 1 at the head, sampled at pixel
                // centres.
                float along = (x + 0.5f) / 64f;
                // Brightness rises from 0.25 to 1 towards the head, fades in over the first 12%
                // and out over the last 8%; at the midpoint it is 0.625.
                float strength = Mathf.Lerp(0.25f, 1f, along) * Mathf.Clamp01(along / 0.12f) * Mathf.Clamp01((1f - along) / 0.08f);
                if (dashed)
                    strength *= along < 0.45f ? Mathf.Clamp01((0.38f - along) / 0.04f) : Mathf.Clamp01((along - 0.52f) / 0.04f);
                for (int y = 0; y < 8; y++)
                {
                    // A tent across the 8 rows peaking at the middle and squared, so the streak
                    // has a soft centre line.
                    float across = Mathf.Clamp01(1f - Mathf.Abs(y - middle) / 3.5f);
                    float alpha = strength * across * across;
                    pixels[y * 64 + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255f * Mathf.Clamp01(alpha)));
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply(false, true);
            DontDestroyOnLoad(texture);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 64f, 8f), new Vector2(0.5f, 0.5f), 1f, 0u, SpriteMeshType.FullRect);
            sprite.name = name;
            DontDestroyOnLoad(sprite);
            if (dashed)
                dashedStreakSprite = sprite;
            else
                streakSprite = sprite;
            return sprite;
        }
        #endregion

        #region Layout

        /// <summary>
        /// Lays the card out from the measured vanilla bar rect, at mount and whenever that rect
        /// changes: buffs at the bar's spot, the bar above them, the portrait above the bar and
        /// the ring to the right of the bar's end; then works out how far the chat box must be
        /// lifted to clear the card's top.
        /// </summary>
        private void ApplyLayout()
        {
            // Does nothing before Build has made content.
            if (!content)
                return;
            // Stores the fresh measure so LateUpdate's comparison has a new baseline.
            MeasureVanilla(out vanillaBarMin, out vanillaBarSize);
            // The bar is at least 10 units wide and 2 high whatever the vanilla bar measures.
            float barWidth = Mathf.Max(10f, vanillaBarSize.x * Layout.BarLength);
            float barHeight = Mathf.Max(2f, Layout.BarHeight);
            // Uses the vanilla buff row's height, or 48 when there is no row.
            float buffsHeight = vanillaBuffs ? vanillaBuffs.GetComponent<RectTransform>().rect.height : 48f;
            float buffsScale = buffsHeight * Layout.BuffScale;
            float barLeft = vanillaBarMin.x;
            float buffsBottom = vanillaBarMin.y;
            // With the buff row at y 20, 48 high, scaled 0.75 and a 6 gap, the bar's bottom sits
            // at 62 and its top, the portrait base, at 76.
            float barBottom = buffsBottom + buffsScale + Layout.Gap;
            float portraitBottom = barBottom + barHeight;
            float artScale = Mathf.Max(0.05f, Layout.ArtScale);
            screenCorner = ScreenCornerInCluster();
            cornerShift = Vector2.zero;
            // Moves the card only left or down: a bar left at 250 with the corner at 0 and a 100
            // margin gives a shift of -150.
            if (Layout.MoveToCorner && !float.IsNaN(screenCorner.x))
            {
                cornerShift = new Vector2(
                    -Mathf.Max(0f, barLeft - screenCorner.x - Layout.CornerMargin.x),
                    -Mathf.Max(0f, buffsBottom - screenCorner.y - Layout.CornerMargin.y));
            }
            // Shifting the root moves every part of the card together.
            rootRect.anchoredPosition = cornerShift;

            if (buffRect)
            {
                buffRect.localScale = new Vector3(Layout.BuffScale, Layout.BuffScale, 1f);
                buffRect.anchoredPosition = new Vector2(barLeft, buffsBottom);
                // The row is scaled by BuffScale, so its size is divided by that scale to cover
                // the bar's width and the reserved height on screen.
                buffRect.sizeDelta = new Vector2(barWidth / Mathf.Max(0.05f, Layout.BuffScale), buffsScale / Mathf.Max(0.05f, Layout.BuffScale));
            }
            if (barRect)
            {
                barRect.anchoredPosition = new Vector2(barLeft, barBottom);
                barRect.sizeDelta = new Vector2(barWidth, barHeight);
                // The segment heights depend on the bar height, so the style is redone with each
                // layout.
                RestyleBar();
            }
            // The portrait side's origin is the bar's top-left corner.
            back.anchoredPosition = new Vector2(barLeft, portraitBottom);
            back.localScale = new Vector3(artScale, artScale, 1f);
            float portraitScale = Mathf.Max(0.05f, Layout.PortraitScale);
            portraitRoot.anchoredPosition = new Vector2(Layout.PortraitCenter.x, 0f);
            portraitRoot.localScale = new Vector3(portraitScale, portraitScale, 1f);
            var portraitAnchor = new Vector2(0f, Layout.PortraitCenter.y);
            // Falls back to a 174 by 152 size when the sprite size is not available.
            Vector2 portraitSize = PhainonMod.Modules.GaugeArt.Size(portrait.sprite, new Vector2(174f, 152f));
            // Keeps the portrait's aspect while fitting it to PortraitHeight.
            portraitSize *= Layout.PortraitHeight / Mathf.Max(1f, portraitSize.y);
            Place(portrait, portraitAnchor, portraitSize);
            Place(halo, portraitAnchor + Layout.HaloOffset, PhainonMod.Modules.GaugeArt.Size(halo.sprite, new Vector2(192.7f, 211.3f)) * Layout.HaloScale);
            Place(shineNear, portraitAnchor + Layout.ShineNearOffset, Layout.ShineNearSize);
            // The near shine is tilted a little clockwise.
            shineNear.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -14.1f);
            Place(shineFar, portraitAnchor + Layout.ShineFarOffset, Layout.ShineFarSize);
            Place(rays, portraitAnchor + Layout.HaloOffset, PhainonMod.Modules.GaugeArt.Size(rays.sprite, new Vector2(341f, 341f)) * 0.75f);
            Place(twinkle, portraitAnchor + Layout.TwinkleOffset, PhainonMod.Modules.GaugeArt.Size(twinkle.sprite, new Vector2(30f, 37f)) * 0.75f);

            // The ring sits beside the portrait, or at the bar's end, as RingAnchor slides it.
            front.anchoredPosition = new Vector2(barLeft + barWidth, portraitBottom);
            // The ring side gets the same art scale as the portrait side.
            front.localScale = new Vector3(artScale, artScale, 1f);
            // Converts the ring's offset from the bar's left edge into an offset from the bar end:
            // 271 minus a 330-unit bar at art scale 1 gives -59.
            Vector2 ringNear = Layout.RingNearPortrait - new Vector2(barWidth / artScale, 0f);
            // Blends between the spot near the portrait and the spot set from the bar end by
            // RingAnchor.
            ringRoot.anchoredPosition = Vector2.Lerp(ringNear, Layout.RingFromBarEnd, Layout.RingAnchor);
            float ringScale = Mathf.Max(0.05f, Layout.RingScale);
            ringRoot.localScale = new Vector3(ringScale, ringScale, 1f);

            Place(ringGlow, Vector2.zero, new Vector2(Layout.RingGlowSize, Layout.RingGlowSize));
            Place(arc, Vector2.zero, new Vector2(Layout.ArcSize, Layout.ArcSize));
            for (int i = 0; i < Nodes; i++)
            {
                // Node positions are shared with PhainonHudGauge's layout, so both gauges place
                // the stars alike.
                Vector2 pos = PhainonHudGauge.Layout.NodePositions[i];
                Place(glowImages[i], pos, PhainonMod.Modules.GaugeArt.Size(glowImages[i].sprite, new Vector2(44f, 44f)));
                // Empty and Active share the node's rect, so the cross-fade stays crisp.
                nodeRects[i].anchoredPosition = pos;
                Place(emptyImages[i], Vector2.zero, PhainonMod.Modules.GaugeArt.Size(emptyImages[i].sprite, new Vector2(27f, 27f)));
                Place(activeImages[i], Vector2.zero, PhainonMod.Modules.GaugeArt.Size(activeImages[i].sprite, new Vector2(27f, 27f)));
            }

            // The lock sits at the ring's centre.
            lockRect.anchoredPosition = Vector2.zero;
            Place(lockStar, Vector2.zero, PhainonMod.Modules.GaugeArt.Size(lockStar.sprite, new Vector2(48f, 57.3f)));
            Place(lockLeft, Layout.LockLeftOffset, PhainonMod.Modules.GaugeArt.Size(lockLeft.sprite, new Vector2(41.3f, 46f)));
            Place(lockRight, Layout.LockRightOffset, PhainonMod.Modules.GaugeArt.Size(lockRight.sprite, new Vector2(42f, 46f)));
            Place(zeroStar, Vector2.zero, PhainonMod.Modules.GaugeArt.Size(zeroStar.sprite, new Vector2(48f, 57.3f)));
            Place(zeroLeft, Layout.LockLeftOffset, PhainonMod.Modules.GaugeArt.Size(zeroLeft.sprite, new Vector2(41.3f, 46f)));
            Place(zeroRight, Layout.LockRightOffset, PhainonMod.Modules.GaugeArt.Size(zeroRight.sprite, new Vector2(42f, 46f)));
            for (int i = 0; i < Sparks; i++)
                Place(sparkImages[i], Vector2.zero, PhainonMod.Modules.GaugeArt.Size(sparkImages[i].sprite, new Vector2(30f, 37f)) * 0.3f);

            if (number)
            {
                RectTransform rect = number.rectTransform;
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                // The countdown is centred on the lock, one unit low.
                rect.anchoredPosition = new Vector2(0f, -1f);
                rect.sizeDelta = new Vector2(64f, 64f);
                number.alignment = TextAlignmentOptions.Center;
                // Re-applies the size rule for the current text, since layout resets the number's
                // size.
                number.fontSize = NumberFontSize(numberText);
            }
            if (hpText)
            {
                RectTransform rect = hpText.rectTransform;
                rect.anchorMin = rect.anchorMax = Vector2.zero;
                // Pivot at the bottom-right, so the HP text grows leftwards from the bar end and
                // sits on the bar's top edge.
                rect.pivot = new Vector2(1f, 0f);
                rect.anchoredPosition = new Vector2(barLeft + barWidth + Layout.HpTextOffset.x, portraitBottom + Layout.HpTextOffset.y);
                rect.sizeDelta = new Vector2(200f, Layout.HpTextSize + 6f);
                hpText.alignment = TextAlignmentOptions.BottomRight;
                hpText.fontSize = Layout.HpTextSize;
            }

            // The portrait side's top in portrait-root units is the higher of the portrait's top
            // and the halo's top.
            float portraitTop = Mathf.Max(Layout.PortraitCenter.y + portraitSize.y * 0.5f,
                Layout.PortraitCenter.y + Layout.HaloOffset.y + (halo ? halo.rectTransform.sizeDelta.y : 0f) * 0.5f);
            float ringExtent = 0f;
            // The ring's top is the highest node plus 22, half the default glow size.
            for (int i = 0; i < Nodes; i++)
                ringExtent = Mathf.Max(ringExtent, PhainonHudGauge.Layout.NodePositions[i].y + 22f);
            // Converts both tops into cluster space through their scales and keeps the higher as
            // the card's top.
            float top = portraitBottom + artScale * Mathf.Max(Layout.PortraitScale * portraitTop, ringRoot.anchoredPosition.y + ringScale * ringExtent);

            // The chat box is lifted by however far the card's top plus the margin reaches above its bottom edge.
            chatShift = 0f;
            chatBottom = MeasureChatBottom();
            if (!float.IsNaN(chatBottom) && Layout.ChatMargin >= 0f)
                chatShift = Mathf.Max(0f, top + cornerShift.y + Layout.ChatMargin - chatBottom);
        }

        /// <summary>
        /// The chat box's bottom edge in the cluster's local coordinates, without the lift already
        /// applied to it. NaN while it can't be measured.
        /// </summary>
        private float MeasureChatBottom()
        {
            if (!chatRoot || !cluster)
                return float.NaN;
            Vector3[] corners = MeasureCorners;
            chatRoot.GetWorldCorners(corners);
            // Bottom edge in cluster space, measured from the cluster rect's bottom.
            float bottom = cluster.InverseTransformPoint(corners[0]).y - cluster.rect.yMin;
            // The lift already applied is subtracted so the measure doesn't feed on itself: 308
            // with 58 applied gives 250.
            ChatApplied.TryGetValue(chatRoot, out float applied);
            return Mathf.Round(bottom - applied);
        }

        private static void Place(Graphic graphic, Vector2 position, Vector2 size)
        {
            // Missing parts are skipped, so optional art and texts need no checks at the call
            // sites.
            if (!graphic)
                return;
            RectTransform rect = graphic.rectTransform;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
        }
        #endregion

        #region Animation

        /// <summary>
        /// Per-frame fade in and out (hidden during the transformation cinematic), slide, hit
        /// shake and the animation of every part.
        /// </summary>
        private void Animate(float dt)
        {
            // The card shows with the Khaslana look, except while the body plays its
            // transformation cinematic.
            bool show = state.KhaslanaLook && !(targetBehaviour && targetBehaviour.InTransformCinematic);
            if (show != shown)
            {
                shown = show;
                if (shown)
                {
                    // Each appearance fades in from zero and snaps the display to the current
                    // state.
                    cardAlpha = 0f;
                    snap = true;
                }
            }
            // Worked out before the fade step, so it is true only on the first frame of an
            // appearance.
            bool appearing = shown && cardAlpha <= 0f;
            // Moves by dt over the fade duration: at 60 frames a second the 0.3-second intro takes
            // about 18 frames.
            cardAlpha = Mathf.MoveTowards(cardAlpha, shown ? 1f : 0f, dt / (shown ? IntroDuration : OutroDuration));
            bool visible = shown || cardAlpha > 0f;
            // The root stays fully visible while fading out so the fade groups can finish.
            rootGroup.alpha = visible ? 1f : 0f;
            backGroup.alpha = frontGroup.alpha = cardAlpha;
            if (barGroup)
                barGroup.alpha = shown ? 1f : 0f;
            // Deactivates content once fully hidden and reactivates it when shown again.
            SetPartsActive(visible);
            UpdateSources(visible);
            if (!visible)
                return;
            if (appearing)
                SnapBar();

            float time = Time.unscaledTime;
            // Breathing value between 0 and 1 over BreathePeriod.
            float breathe = 0.5f * (1f + Mathf.Sin(time * 2f * Mathf.PI / BreathePeriod));
            PhainonHudState.Mode mode = state.mode;
            bool exiting = mode == PhainonHudState.Mode.Exiting;
            bool eternal = mode == PhainonHudState.Mode.Eternal;
            // Low time applies only in Khaslana mode, not while pending, exiting or eternal.
            bool low = mode == PhainonHudState.Mode.Khaslana && state.smoothTime < PulseBelowSeconds;
            // Pulse is 1 at each period start and 0 halfway through; it stays 0 when time is not
            // low.
            float pulse = low ? 0.5f + 0.5f * Mathf.Cos(time * 2f * Mathf.PI / PulsePeriod) : 0f;
            float dim = 1f - cardAlpha;
            // The content slides in along a squared ease: at cardAlpha 0 it sits 28 right and 8
            // down, at 0.5 it sits 7 right and 2 down.
            float shift = dim * dim;
            var place = new Vector2(28f * shift, -8f * shift);
            float aside = time - hurtAt;
            // A hit adds a sideways shake of up to 4 units, fading out linearly over HurtDuration.
            if (aside < HurtDuration)
            {
                float kick = 1f - aside / HurtDuration;
                place.x += Mathf.Sin(aside * 70f) * 4f * kick;
            }
            content.anchoredPosition = place;

            AnimateBack(time, breathe, exiting);
            AnimateRing(dt, time, breathe, pulse, exiting, eternal, low);
            UpdateNumber(time, exiting, eternal);
            UpdateHp(time);
            // Snap is cleared only after every part has used it this frame.
            snap = false;
        }

        /// <summary>
        /// Portrait side: breathing shines and halo, turning rays, a periodic twinkle and the
        /// light streaks.
        /// </summary>
        private void AnimateBack(float time, float breathe, bool exiting)
        {
            // The two shines breathe in opposite phase.
            SetAlpha(shineNear, Layout.ShineAlpha * Mathf.Lerp(0.75f, 1f, breathe));
            SetAlpha(shineFar, Layout.ShineAlpha * 0.8f * Mathf.Lerp(1f, 0.75f, breathe));
            if (rays)
            {
                SetAlpha(rays, Layout.RaysAlpha * Mathf.Lerp(0.6f, 1f, 0.5f + 0.5f * Mathf.Sin(time * 1.3f)));
                // The rays turn clockwise at 6 degrees a second while their alpha swings on its
                // own slower sine.
                rays.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -time * 6f);
            }
            SetAlpha(halo, Mathf.Lerp(0.88f, 1f, breathe));
            // The halo sways by up to 2 degrees either way.
            halo.rectTransform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(time * 0.9f) * 2f);
            SetAlpha(portrait, 1f);

            // Position within the current twinkle cycle.
            float glitter = Mathf.Repeat(time, TwinklePeriod);
            if (glitter < TwinkleLife)
            {
                float pop = glitter / TwinkleLife;
                float bell = Mathf.Sin(pop * Mathf.PI);
                // The twinkle grows to 1.2 and back along a half sine while turning 45 degrees.
                twinkle.rectTransform.localScale = new Vector3(bell * 1.2f, bell * 1.2f, 1f);
                twinkle.rectTransform.localRotation = Quaternion.Euler(0f, 0f, pop * 45f);
                SetAlpha(twinkle, bell);
            }
            else
                SetAlpha(twinkle, 0f);
            AnimateStreaks(time, exiting);
        }

        /// <summary>
        /// Light streaks drifting outward from the halo: each lives 0.5 to 0.8 s, then respawns
        /// after up to half a second with a new angle, size and tint. Exiting stops new spawns
        /// but lets live streaks finish; a snap restarts every slot after a random wait.
        /// </summary>
        private void AnimateStreaks(float time, bool exiting)
        {
            // Streaks start from the halo centre in portrait-root space.
            Vector2 orb = new Vector2(0f, Layout.PortraitCenter.y) + Layout.HaloOffset;
            for (int i = 0; i < Streaks; i++)
            {
                Image image = streakImages[i];
                if (!image || !image.sprite)
                    continue;
                // A snap empties every slot and staggers them over 0.8 seconds.
                if (snap)
                {
                    streakLife[i] = 0f;
                    streakNext[i] = time + Random.Range(0f, 0.8f);
                }
                // Age runs from 0 to 1 over the lifetime; an idle slot counts as finished.
                float age = streakLife[i] > 0f ? (time - streakBorn[i]) / streakLife[i] : 1f;
                if (age >= 1f)
                {
                    SetAlpha(image, 0f);
                    // A streak that has just finished gets its next spawn time once; an idle slot
                    // keeps its time.
                    if (streakLife[i] > 0f)
                    {
                        streakLife[i] = 0f;
                        streakNext[i] = time + Random.Range(0f, StreakDelayMax);
                    }
                    // While exiting no new streak starts; one still alive plays out.
                    if (exiting || time < streakNext[i])
                        continue;
                    SpawnStreak(i, time);
                    age = 0f;
                }
                // Ease-out travel: at half its life a streak has covered three quarters of its
                // travel.
                float travel = streakStart[i] + streakTravel[i] * (1f - (1f - age) * (1f - age));
                float length = image.rectTransform.sizeDelta.x;
                // Moves the centre out by half the length, so the tail sits at the travelled
                // distance.
                Vector2 center = orb + streakDir[i] * (travel + length * 0.5f);
                image.rectTransform.anchoredPosition = center;
                // The streak's lowest point, which fades it as it nears the portrait root's base
                // line at the bar's top.
                float bottom = center.y - Mathf.Abs(streakDir[i].y) * length * 0.5f;
                // Fades in over the first 15% of life, out over the last 55%, and towards zero
                // within 14 units of that base line.
                SetAlpha(image, Layout.StreaksAlpha * streakPeak[i] * Mathf.Clamp01(age / 0.15f)
                    * Mathf.Clamp01((1f - age) / 0.55f) * Mathf.Clamp01(bottom / 14f));
            }
        }

        /// <summary>New life for streak slot i: fresh angle, lifetime, start, travel, peak alpha, size and tint.</summary>
        private void SpawnStreak(int i, float time)
        {
            Image image = streakImages[i];
            float angle = Random.Range(0f, 360f);
            // Unit vector for the random angle, measured anticlockwise from the right.
            streakDir[i] = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
            streakBorn[i] = time;
            streakLife[i] = Random.Range(StreakLifeMin, StreakLifeMax);
            streakStart[i] = Random.Range(Layout.StreakStart.x, Layout.StreakStart.y);
            streakTravel[i] = Random.Range(Layout.StreakTravel.x, Layout.StreakTravel.y);
            streakPeak[i] = Random.Range(0.55f, 1f);
            // Rotated to match the direction, so the brighter head of the sprite leads outward.
            image.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
            // Random length 14 to 34 and thickness 3 to 4.5, tinted between gold and orange.
            image.rectTransform.sizeDelta = new Vector2(Random.Range(14f, 34f), Random.Range(3f, 4.5f));
            image.color = Color.Lerp(StreakGold, StreakOrange, Random.value);
        }

        /// <summary>
        /// Star nodes cross-fade with the lit count and flash when they light; they glow in
        /// eternal mode and pulse when time runs low. The lock swaps to its zero art while
        /// exiting, the arc sweeps around the ring and the sparks orbit the lock.
        /// </summary>
        private void AnimateRing(float dt, float time, float breathe, float pulse, bool exiting, bool eternal, bool low)
        {
            // While exiting every node shows as empty.
            int lit = exiting ? 0 : state.litCount;
            // When time is low, lit nodes pulse between 45% and full alpha.
            float pulseLift = low ? Mathf.Lerp(0.45f, 1f, pulse) : 1f;
            // Lit nodes glow between 0.25 and 0.6 with the breath in eternal mode, with the pulse
            // when time is low, and not otherwise.
            float eternalGlow = eternal ? Mathf.Lerp(0.25f, 0.6f, breathe) : (low ? 0.6f * pulse : 0f);
            for (int i = 0; i < Nodes; i++)
            {
                bool on = i < lit;
                // A snap jumps each node to its final state and cancels flashes.
                if (snap)
                {
                    nodeActive[i] = on ? 1f : 0f;
                    nodeFlash[i] = -1f;
                }
                else
                {
                    // A node that turns on this frame starts its flash.
                    if (on && !nodeLit[i])
                        nodeFlash[i] = 0f;
                    nodeActive[i] = Mathf.MoveTowards(nodeActive[i], on ? 1f : 0f, dt / (on ? StarFadeIn : StarFadeOut));
                }
                nodeLit[i] = on;
                float flash = 0f;
                if (nodeFlash[i] >= 0f)
                {
                    float flashTime = nodeFlash[i];
                    // The flash rises linearly then falls: 0.06 s in it is 0.425, at 0.2 s about
                    // 0.55, and it ends at 0.35 s.
                    flash = flashTime < FlashRise
                        ? FlashPeak * flashTime / FlashRise
                        : FlashPeak * Mathf.Clamp01((FlashDuration - flashTime) / (FlashDuration - FlashRise));
                    nodeFlash[i] = flashTime + dt;
                    if (nodeFlash[i] >= FlashDuration)
                        nodeFlash[i] = -1f;
                }
                // A lit node's glow never drops below the eternal or low-time glow.
                if (on)
                    flash = Mathf.Max(flash, eternalGlow);
                SetAlpha(activeImages[i], nodeActive[i] * (on ? pulseLift : 1f));
                // Empty art shows the inverse of the cross-fade, so the two always sum to full.
                SetAlpha(emptyImages[i], 1f - nodeActive[i]);
                SetAlpha(glowImages[i], flash);
            }
            // Snaps or fades over ZeroFade to the zero art while exiting and back otherwise.
            zeroAlpha = snap ? (exiting ? 1f : 0f) : Mathf.MoveTowards(zeroAlpha, exiting ? 1f : 0f, dt / ZeroFade);
            float star = 1f - zeroAlpha;
            SetAlpha(lockStar, star);
            SetAlpha(lockLeft, star);
            SetAlpha(lockRight, star);
            SetAlpha(zeroStar, zeroAlpha);
            SetAlpha(zeroLeft, zeroAlpha);
            SetAlpha(zeroRight, zeroAlpha);
            // The lock halves part by up to 1.5 units each with the breath, and up to 2 more with
            // the pulse.
            float spread = 1.5f * breathe + (low ? 2f * pulse : 0f);
            lockLeft.rectTransform.anchoredPosition = Layout.LockLeftOffset + new Vector2(-spread, 0f);
            lockRight.rectTransform.anchoredPosition = Layout.LockRightOffset + new Vector2(spread, 0f);
            // The zero halves copy the normal halves' positions so the cross-fade lines up.
            zeroLeft.rectTransform.anchoredPosition = lockLeft.rectTransform.anchoredPosition;
            zeroRight.rectTransform.anchoredPosition = lockRight.rectTransform.anchoredPosition;
            // The lock swells up to 6% with the low-time pulse, or wobbles up to 4% while exiting.
            float lockScale = 1f + (low ? 0.06f * pulse : (exiting ? 0.04f * Mathf.Sin(time * 9f) : 0f));
            lockRect.localScale = new Vector3(lockScale, lockScale, 1f);
            ringGlow.color = Color.Lerp(RingGlowColor, ZeroGlowColor, zeroAlpha);
            // The ring glow follows the pulse when time is low, the breath otherwise.
            SetAlpha(ringGlow, Mathf.Lerp(0.45f, 0.75f, low ? pulse : breathe));
            // Fraction of the current arc revolution, turning clockwise.
            float sweep = Mathf.Repeat(time / ArcPeriod, 1f);
            arc.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -sweep * 360f);
            arc.color = ArcColor;
            // The arc fades in and out over each revolution and fades away with the zero art.
            SetAlpha(arc, star * 0.8f * Mathf.Sin(sweep * Mathf.PI));
            Vector2 lockSpot = lockRect.anchoredPosition;
            for (int i = 0; i < Sparks; i++)
            {
                // The four sparks are spaced a quarter turn apart.
                float offset = i / 4f;
                // Each spark orbits the lock at 0.35 turns a second.
                float angle = (time * 0.35f + offset) * 2f * Mathf.PI;
                // The orbit radius wobbles 4 units around SparkRadius.
                float radius = Layout.SparkRadius + 4f * Mathf.Sin(time * 1.7f + i);
                RectTransform rect = sparkImages[i].rectTransform;
                rect.anchoredPosition = lockSpot + new Vector2(Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius);
                // The clamped sine keeps each spark dark for half of each cycle and grows it up to
                // 1.2 while lit.
                float flashing = Mathf.Clamp01(Mathf.Sin((time * 1.1f + offset * 3.7f) * 2f * Mathf.PI));
                rect.localScale = new Vector3(0.6f + 0.6f * flashing, 0.6f + 0.6f * flashing, 1f);
                SetAlpha(sparkImages[i], star * flashing * 0.9f);
            }
        }

        /// <summary>
        /// Countdown inside the lock: 0 while exiting, the infinity sign in eternal mode (empty
        /// when the font lacks it), the rounded-up duration while pending, otherwise the
        /// remaining time. Pops briefly on change and shrinks from three digits up.
        /// </summary>
        private void UpdateNumber(float time, bool exiting, bool eternal)
        {
            if (!number)
                return;
            string text;
            // Exiting shows 0 before any other mode is checked.
            if (exiting)
                text = "0";
            else if (eternal)
                text = infinitySupported ? InfinityChar.ToString() : "";
            else if (state.mode == PhainonHudState.Mode.KhaslanaPending)
                text = Mathf.CeilToInt(state.duration).ToString();
            else
                text = Mathf.Max(0, state.timeBuff).ToString();
            if (text != numberText)
            {
                // No pop on a snap or on the first text shown.
                if (!snap && numberText.Length > 0)
                    numberChangedAt = time;
                numberText = text;
                number.text = text;
                // Font size is recomputed only when the text changes.
                number.fontSize = NumberFontSize(text);
            }
            number.color = Color.Lerp(NumberColor, ZeroNumberColor, zeroAlpha);
            // Pop scale from 1.3 back to 1: 0.1 seconds after a change it is 1.18.
            float popT = time - numberChangedAt < NumberPop ? 1f + 0.3f * (1f - (time - numberChangedAt) / NumberPop) : 1f;
            number.rectTransform.localScale = new Vector3(popT, popT, 1f);
        }

        /// <summary>
        /// Three or more characters are drawn at 0.72 of NumberSize: 30 becomes 21.6.
        /// </summary>
        private static float NumberFontSize(string text)
            => text != null && text.Length >= 3 ? Layout.NumberSize * Layout.LongNumberFactor : Layout.NumberSize;

        /// <summary>
        /// The HP number, rounded up from combined health: tinted red after a hit and green
        /// after a heal of at least 2%, easing back to white.
        /// </summary>
        private void UpdateHp(float time)
        {
            HealthComponent health = targetBody ? targetBody.healthComponent : null;
            if (!health)
                return;
            // Full health is floored at 1 so the fraction stays finite.
            float healthMax = Mathf.Max(1f, health.fullCombinedHealth);
            float fraction = health.combinedHealth / healthMax;
            // A heal is a rise of at least 2% over the baseline: at 1000 full health, 500 to 530
            // tints green, while slow regen never triggers it because the baseline follows every
            // frame.
            if (lastHealthFraction >= 0f && !snap)
            {
                if (fraction >= lastHealthFraction + ReactThreshold)
                {
                    healAt = time;
                    lastHealthFraction = fraction;
                }
                else if (fraction < lastHealthFraction || time - healAt > TintDuration)
                    lastHealthFraction = fraction;
            }
            else
                lastHealthFraction = fraction;
            if (!hpText)
                return;
            // Rounded up, so any health above zero shows at least 1.
            int value = Mathf.CeilToInt(health.combinedHealth);
            // The string is rebuilt only when the number changes.
            if (value != lastHp)
            {
                lastHp = value;
                hpText.text = value.ToString();
            }
            Color color = HpTextColor;
            float hurt = time - hurtAt;
            float heal = time - healAt;
            // The hurt tint wins when it is the more recent or ties with the heal; each eases back
            // to white over TintDuration.
            if (hurt < TintDuration && hurt <= heal)
                color = Color.Lerp(HurtTextColor, HpTextColor, hurt / TintDuration);
            else if (heal < TintDuration)
                color = Color.Lerp(HealTextColor, HpTextColor, heal / TintDuration);
            hpText.color = color;
        }

        private static void SetAlpha(Graphic graphic, float alpha)
        {
            // Writes only when the alpha changes.
            if (graphic && graphic.canvasRenderer.GetAlpha() != alpha)
                graphic.canvasRenderer.SetAlpha(alpha);
        }

        /// <summary>
        /// Deactivates the card's parts while it is fully hidden, releasing the bar and buff
        /// sources first.
        /// </summary>
        private void SetPartsActive(bool active)
        {
            // Does nothing when already in the wanted state or before Build.
            if (partsActive == active || !content)
                return;
            partsActive = active;
            // The bar and buff row drop their body before content is deactivated.
            if (!active)
                UpdateSources(false);
            content.gameObject.SetActive(active);
        }

        /// <summary>
        /// Points the cloned bar and buff row at the target body while visible, at nothing
        /// otherwise.
        /// </summary>
        private void UpdateSources(bool active)
        {
            CharacterBody body = active ? targetBody : null;
            // The bar gets a new source only when the body changes, and is reinitialised for a
            // real body.
            if (bar && body != barSourceBody)
            {
                barSourceBody = body;
                bar.source = body ? body.healthComponent : null;
                if (body)
                    bar.InitializeHealthBar();
            }
            if (buffs && body != buffSourceBody)
            {
                buffSourceBody = body;
                // The buff row uses the same body as both source and viewer.
                buffs.SetSource(body);
                buffs.SetViewer(body);
            }
        }
        #endregion

        #region Vanilla HUD

        /// <summary>Hides the vanilla bar panel while the card is shown and applies the chat lift.</summary>
        private void UpdateVanilla()
        {
            // The panel is hidden only while the card is shown; during the fade-out ApplyVanilla
            // blends it back in.
            vanillaHideWanted = mounted && shown;
            ApplyVanilla(vanillaGroup);
            ApplyChat(chatRoot);
        }

        /// <summary>Gives the vanilla bar panel and the chat box back when this card goes.</summary>
        private void ReleaseVanilla()
        {
            // The card's own references are cleared first, so the recalculation no longer counts
            // this card.
            CanvasGroup group = vanillaGroup;
            vanillaGroup = null;
            vanillaHideWanted = false;
            ApplyVanilla(group);
            RectTransform root = chatRoot;
            chatRoot = null;
            ApplyChat(root);
        }

        /// <summary>
        /// Lifts the chat box by the largest shift any mounted card on it wants, scaled by that
        /// card's alpha, moving it only by the difference to the lift already applied.
        /// </summary>
        private static void ApplyChat(RectTransform root)
        {
            // A destroyed chat box still passes this check, so its entry in ChatApplied can be
            // removed below.
            if (ReferenceEquals(root, null))
                return;
            float shift = 0f;
            foreach (var card in Instances)
            {
                if (card.chatRoot == root && card.mounted)
                    shift = Mathf.Max(shift, card.chatShift * card.cardAlpha);
            }
            // Rounded so the chat box stays on whole units and no fractional jitter builds up.
            shift = Mathf.Round(shift);
            ChatApplied.TryGetValue(root, out float applied);
            if (!root)
            {
                ChatApplied.Remove(root);
                return;
            }
            if (shift == applied)
                return;
            // Moves only by the difference from the applied lift, so repeated calls never stack.
            root.anchoredPosition += new Vector2(0f, shift - applied);
            // Stored only while positive, so MeasureChatBottom treats a missing entry as no lift.
            if (shift > 0f)
                ChatApplied[root] = shift;
            else
                ChatApplied.Remove(root);
        }

        /// <summary>
        /// Fades the vanilla bar panel: hidden while any card on it wants that, otherwise against
        /// the most visible card's alpha; it blocks raycasts only while mostly visible.
        /// </summary>
        private static void ApplyVanilla(CanvasGroup group)
        {
            if (!group)
                return;
            bool hide = false;
            float union = 0f;
            foreach (var card in Instances)
            {
                if (card.vanillaGroup != group)
                    continue;
                hide |= card.vanillaHideWanted;
                union = Mathf.Max(union, card.cardAlpha);
            }
            // Hidden while any card wants it hidden; otherwise the inverse of the most visible
            // card, so a card fading to 0.3 leaves the panel at 0.7.
            float alpha = hide ? 0f : 1f - union;
            if (group.alpha != alpha)
                group.alpha = alpha;
            // The panel catches clicks only while more than half visible.
            bool blocks = alpha > 0.5f;
            if (group.blocksRaycasts != blocks)
                group.blocksRaycasts = blocks;
        }

        /// <summary>Re-runs the layout on every mounted card.</summary>
        internal static void ApplyLayoutAll()
        {
            for (int i = 0; i < Instances.Count; i++)
            {
                KhaslanaHealthCard card = Instances[i];
                // Cards that have not mounted, or failed to, are skipped.
                if (card.mounted && !card.mountFailed)
                    card.ApplyLayout();
            }
        }

        /// <summary>Unmounts every card; each mounts again on its next frame.</summary>
        internal static void RemountAll()
        {
            // Cards stay in Instances, so each one mounts again in its next LateUpdate.
            for (int i = 0; i < Instances.Count; i++)
                Instances[i].Unmount();
        }

        /// <summary>
        /// Drops the built parts and the style copy and clears the mount flags, so the next
        /// LateUpdate mounts afresh.
        /// </summary>
        private void Unmount()
        {
            // Detaches the buff row from its body before it is destroyed.
            if (buffs)
            {
                buffs.SetSource(null);
                buffs.SetViewer(null);
            }
            if (content)
            {
                // Deactivated first because Destroy only takes effect at the end of the frame.
                content.gameObject.SetActive(false);
                Destroy(content.gameObject);
            }
            if (barStyle)
                Destroy(barStyle);
            // Clears the parts' references so LateUpdate's mount check and Build start from
            // nothing.
            content = null;
            bar = null;
            buffs = null;
            barStyle = null;
            barGroup = null;
            backGroup = frontGroup = null;
            ringRoot = null;
            mounted = false;
            // Clearing mountFailed also lets a card that failed to mount try again.
            mountFailed = false;
        }

        /// <summary>One-line state of this card for the log.</summary>
        internal string Describe()
        {
            // Reports mount, mode, fade, body, measured rects, corner move, chat lift, countdown,
            // HP and the sources of the bar and buff row.
            return "mounted " + mounted + (mountFailed ? " (FAILED)" : "") + " under " + Path(transform.parent) + " (sibling " + transform.GetSiblingIndex() + "), "
                + "mode " + state.ModeText() + ", shown " + shown + ", alpha " + cardAlpha.ToString("0.##") + ", body " + (targetBody ? targetBody.name : "none") + ": " + state.DataText() + "; "
                + "vanilla bar " + vanillaBarSize.x.ToString("0.#") + "x" + vanillaBarSize.y.ToString("0.#") + " at (" + vanillaBarMin.x.ToString("0.#") + ", " + vanillaBarMin.y.ToString("0.#") + "), "
                + "moved (" + cornerShift.x.ToString("0.#") + ", " + cornerShift.y.ToString("0.#") + ") (screen corner (" + screenCorner.x.ToString("0.#") + ", " + screenCorner.y.ToString("0.#") + ")), vanilla rows alpha " + (vanillaGroup ? vanillaGroup.alpha.ToString("0.##") : "-")
                + ", chat " + (chatRoot ? "bottom " + chatBottom.ToString("0.#") + " up " + (ChatApplied.TryGetValue(chatRoot, out float applied) ? applied : 0f).ToString("0.#") + "/" + chatShift.ToString("0.#") : "-")
                + ", countdown '" + numberText + "', HP '" + (hpText ? hpText.text : "-") + "', bar source " + (bar && bar.source ? bar.source.name : "none")
                + ", buffs source " + (buffSourceBody ? buffSourceBody.name : "none")
                + (PhainonHudGauge.CurrentPreview != null ? ", PREVIEW " + PhainonHudGauge.CurrentPreview : "");
        }

        /// <summary>Appends the card's state, layout values and the rects of its parts (in the card root's space) to the dump.</summary>
        internal void Dump(List<string> lines)
        {
            lines.Add(Describe());
            // Dumps the current Layout values so a dump shows what the layout was computed from.
            lines.Add("layout: bar x" + Layout.BarLength.ToString("0.##") + " height " + Layout.BarHeight.ToString("0.#")
                + ", buffs x" + Layout.BuffScale.ToString("0.##") + ", gap " + Layout.Gap.ToString("0.#") + ", art x" + Layout.ArtScale.ToString("0.##") + ", "
                + "portrait " + Layout.PortraitCenter + " h " + Layout.PortraitHeight.ToString("0.#") + " x" + Layout.PortraitScale.ToString("0.##")
                + ", ring x" + Layout.RingScale.ToString("0.##") + " near " + Layout.RingNearPortrait + " end " + Layout.RingFromBarEnd + " anchor " + Layout.RingAnchor.ToString("0.##") + ", "
                + "number " + Layout.NumberSize.ToString("0.#") + ", hp " + Layout.HpTextOffset + " size " + Layout.HpTextSize.ToString("0.#")
                + ", shine " + Layout.ShineAlpha.ToString("0.##") + ", rays " + Layout.RaysAlpha.ToString("0.##") + ", streaks " + Layout.StreaksAlpha.ToString("0.##"));
            if (!content)
                return;
            // A local corner buffer, so dumping doesn't overwrite the shared one.
            var corners = new Vector3[4];
            foreach (Graphic graphic in parts)
            {
                if (!graphic)
                    continue;
                graphic.rectTransform.GetWorldCorners(corners);
                // Rects are given in the card root's space, the cluster's bottom-left offset by
                // any corner move.
                Vector3 min = rootRect.InverseTransformPoint(corners[0]);
                Vector3 max = rootRect.InverseTransformPoint(corners[2]);
                // Images are labelled by sprite name, everything else in parts as text with its
                // contents.
                string label = graphic is Image image ? (image.sprite ? image.sprite.name : "<no sprite>")
                    : "text '" + ((TextMeshProUGUI)graphic).text + "'";
                lines.Add("| " + graphic.name + " cluster (" + min.x.ToString("0.#") + ", " + min.y.ToString("0.#") + ")..(" + max.x.ToString("0.#") + ", " + max.y.ToString("0.#") + ") alpha " + graphic.canvasRenderer.GetAlpha().ToString("0.##")
                    + " enabled " + graphic.enabled + " " + label);
            }
            if (barRect)
            {
                barRect.GetWorldCorners(corners);
                Vector3 min = rootRect.InverseTransformPoint(corners[0]);
                Vector3 max = rootRect.InverseTransformPoint(corners[2]);
                // The bar line adds its segment count, style name, group alpha and cached fill.
                lines.Add("| bar cluster (" + min.x.ToString("0.#") + ", " + min.y.ToString("0.#") + ")..(" + max.x.ToString("0.#") + ", " + max.y.ToString("0.#") + "), segments " + (bar && bar.barContainer ? bar.barContainer.childCount : 0)
                    + ", style " + (bar && bar._style ? bar._style.name : "none") + ", group alpha " + (barGroup ? barGroup.alpha.ToString("0.##") : "-1") + ", trailing "
                    + (bar ? bar.cachedFractionalValue.ToString("0.###") : "-1"));
                if (bar && bar.barContainer)
                {
                    // One line per segment with its horizontal anchors, colour, sprite, material,
                    // shader and active state.
                    foreach (Transform segment in bar.barContainer)
                    {
                        Image image = segment.GetComponent<Image>();
                        if (image)
                        {
                            RectTransform rect = image.rectTransform;
                            lines.Add("|   segment x " + rect.anchorMin.x.ToString("0.###") + ".." + rect.anchorMax.x.ToString("0.###") + " col " + image.color
                                + " sprite " + (image.sprite ? image.sprite.name : "none") + " " + image.type
                                + " mat " + (image.material ? image.material.name : "none")
                                + " shader " + (image.material && image.material.shader ? image.material.shader.name : "none")
                                + " active " + segment.gameObject.activeSelf);
                        }
                    }
                }
            }
            if (buffRect)
            {
                buffRect.GetWorldCorners(corners);
                Vector3 min = rootRect.InverseTransformPoint(corners[0]);
                Vector3 max = rootRect.InverseTransformPoint(corners[2]);
                // The buff row line adds its icon count.
                lines.Add("| buffs cluster (" + min.x.ToString("0.#") + ", " + min.y.ToString("0.#") + ")..(" + max.x.ToString("0.#") + ", " + max.y.ToString("0.#") + "), icons " + buffRect.childCount);
            }
        }

        private static string Path(Transform t)
        {
            var builder = new System.Text.StringBuilder();
            // Builds the path of at most four levels, nearest last.
            for (int i = 0; t && i < 4; t = t.parent, i++)
                builder.Insert(0, "/" + t.name);
            // Prefixes "..." when more ancestors remain: a/b/c/d/e gives .../b/c/d/e.
            return t ? "..." + builder : builder.ToString();
        }
        #endregion
    }
}
