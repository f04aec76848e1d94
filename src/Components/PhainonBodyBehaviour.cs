using EntityStates;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillDefs;
using PhainonMod.SkillStates.Phainon;
using PhainonMod.Visuals;
using RoR2;
using RoR2.HudOverlay;
using UnityEngine;

namespace PhainonMod.Components
{
    public class PhainonBodyBehaviour : MonoBehaviour
    {
        // Seconds after a slash ends during which the next slash still continues the combo.
        public const float SlashComboGrace = 0.35f;

        /// <summary>
        /// Seconds of fixed time the special must be held before it transforms.
        /// </summary>
        const float OverriddenHoldTime = 0.3f;

        private int nextSlashStep;

        CharacterBody body;
        SkillLocator skillLocator;
        OverlayController gaugeOverlay;
        OverlayController cardOverlay;
        OverlayController tableOverlay;
        EntityStateMachine weaponMachine;
        EntityStateMachine formMachine;
        EntityStateMachine bodyMachine;
        bool machinesFound;
        bool specialWasDown;
        bool transformShown;
        bool readyKnown;

        /// <summary>
        /// Unscaled time, so a pause or time-scale change does not shift the recorded tap.
        /// </summary>
        internal void MarkEmptyTap() => EmptyTapTime = Time.unscaledTime;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            skillLocator = GetComponent<SkillLocator>();
            if (body) body.onInventoryChanged += OnInventoryChanged;
        }

        /// <summary>
        /// Runs once at start so the ready state is known before the first item change.
        /// </summary>
        void Start() => OnInventoryChanged();

        void OnDestroy()
        {
            if (body) body.onInventoryChanged -= OnInventoryChanged;
        }

        // The HUD overlays: the Coreflame gauge in the skill display, plus the Khaslana
        // health card and the conversion table.
        void OnEnable()
        {
            // Each overlay is added only if it is absent and its template exists; OnDisable clears
            // them, so re-enabling adds them again.
            if (gaugeOverlay == null && PhainonHudGauge.Template)
                gaugeOverlay = HudOverlayManager.AddOverlay(gameObject, new OverlayCreationParams
                {
                    prefab = PhainonHudGauge.Template,
                    childLocatorEntry = "SkillDisplayRoot",
                });

            if (cardOverlay == null && KhaslanaHealthCard.Template)
                cardOverlay = HudOverlayManager.AddOverlay(gameObject, new OverlayCreationParams
                {
                    prefab = KhaslanaHealthCard.Template,
                    childLocatorEntry = "BottomLeftCluster",
                });

            if (tableOverlay == null && ConversionTable.Template)
                tableOverlay = HudOverlayManager.AddOverlay(gameObject, new OverlayCreationParams
                {
                    prefab = ConversionTable.Template,
                    childLocatorEntry = "BottomLeftCluster",
                });
        }

        // Never leave overlays behind.
        void OnDisable()
        {
            if (gaugeOverlay != null)
            {
                HudOverlayManager.RemoveOverlay(gaugeOverlay);
                gaugeOverlay = null;
            }
            if (cardOverlay != null)
            {
                HudOverlayManager.RemoveOverlay(cardOverlay);
                cardOverlay = null;
            }
            if (tableOverlay != null)
            {
                HudOverlayManager.RemoveOverlay(tableOverlay);
                tableOverlay = null;
            }
        }

        // True while the body has an attached HUD overlay.
        internal bool HasGaugeOverlay => gaugeOverlay != null;
        internal bool HasCardOverlay => cardOverlay != null;

        // True while either of this body's two transforms plays its cinematic.
        internal bool InTransformCinematic
        {
            get
            {
                FindMachines();
                var weapon = weaponMachine;
                var form = formMachine;
                // The queued nextState counts too, so the cinematic is reported from the moment it
                // is set, before it runs.
                return (weapon && (weapon.state is TransformIntoKhaslana || weapon.nextState is TransformIntoKhaslana)) ||
                       (form && (form.state is SkillStates.Khaslana.KhaslanaSpawn || form.nextState is SkillStates.Khaslana.KhaslanaSpawn));
            }
        }

        private void FindMachines()
        {
            if (machinesFound) return;
            // Set before the lookup, so a missing machine stays null and is never searched for
            // again.
            machinesFound = true;
            weaponMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            formMachine = EntityStateMachine.FindByCustomName(gameObject, "Form");
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
        }

        // The hold time of the override below while it is running, else 0.
        internal float OverriddenHoldSeconds => overriddenHold > 0f ? overriddenHold : 0f;

        void FixedUpdate() => TickOverriddenSpecial();

        // Held long enough while Transformation is attainable, the special transforms
        // instead of firing; a short press keeps the skill's behaviour unchanged.
        private void TickOverriddenSpecial()
        {
            var special = skillLocator ? skillLocator.special : null;
            var inputBank = body ? body.inputBank : null;
            // Only the player-controlled body with authority reads input; anything else drops the
            // hold, so the next press starts fresh.
            if (!special || !inputBank || !body.hasEffectiveAuthority || !body.isPlayerControlled)
            {
                overriddenHold = -1f;
                specialWasDown = false;
                return;
            }
            bool down = inputBank.skill4.down;
            // True only on the fixed step where the button goes down.
            bool pressed = down && !specialWasDown;
            specialWasDown = down;
            // The replacement skill is the transformation itself, so the override leaves it alone.
            bool old = !(special.skillDef is BeginningOfTheEndSkillDef);
            if (pressed)
                overriddenHold = old && BeginningOfTheEndSkillDef.CanTransform(special) ? 0f : -1f;
            if (!down || !old || overriddenHold < 0f)
            {
                overriddenHold = -1f;
                return;
            }
            // With a fixed step of 0.02 s, about 15 steps of holding reach the 0.3 s threshold.
            overriddenHold += Time.fixedDeltaTime;
            if (overriddenHold < OverriddenHoldTime) return;
            // Reset before acting, so one hold transforms at most once; the button must be
            // released and pressed again.
            overriddenHold = -1f;
            string name = special.skillDef ? special.skillDef.skillName : "no skill";
            // Attainability can change mid-hold, so the hold only transforms while
            // Transformation is still possible when the threshold is reached.
            if (!BeginningOfTheEndSkillDef.CanTransform(special))
            {
                Log.Info($"Special: hold with {name} in the slot, but Transformation is no longer possible -> nothing");
                return;
            }
            FindMachines();
            // Skills run on the Body machine, so it must be in its main state for the
            // skill to fire at all.
            if (!bodyMachine || !weaponMachine || !bodyMachine.IsInMainState())
            {
                Log.Info($"Special: hold with {name} in the slot -> nothing (Body machine {(bodyMachine ? bodyMachine.state?.GetType().Name : "missing")}: skills cannot fire)");
                return;
            }
            // Through the special's own slot, as pressing the skill would.
            bool took = weaponMachine.SetInterruptState(new TransformIntoKhaslana { activatorSkillSlot = special }, InterruptPriority.Death);
            Log.Info($"Special: hold {OverriddenHoldTime:0.##} s with {name} in the slot -> Transformation" + (took ? "" : $" refused (Weapon machine {weaponMachine.state?.GetType().Name})"));
        }

        // Fires on every item change on this body; announces when Transformation becomes
        // ready or stops being ready, and plays the ready cue.
        private void OnInventoryChanged()
        {
            var special = skillLocator ? skillLocator.special : null;
            if (!special || !body) return;
            var master = body.master;
            int coreflame = PhainonMasterState.GetCoreflame(master);
            bool show = master && body.isPlayerControlled && coreflame >= PhainonMasterState.TransformCost &&
                        !PhainonContent.IsKhaslanaActive(master);
            if (show != transformShown)
            {
                transformShown = show;
                Log.Info(show
                    ? $"{body.name}: Transformation ready, hold the special (Coreflame {coreflame})"
                    : $"{body.name}: Transformation not ready (Coreflame {coreflame}, Khaslana {PhainonContent.IsKhaslanaActive(master)})");
                // The first pass that finds a master establishes the state silently, so a
                // state that is already ready is not announced
                if (show && readyKnown && body.hasEffectiveAuthority && body.isPlayerControlled)
                {
                    PhainonSounds.Play("Play_Phainon_TransformReady", gameObject);
                }
            }
            // Set after the check, so the first pass that finds a master never plays the cue.
            if (master) readyKnown = true;
        }

        // The first slash of a combo plays step 0; slashes within SlashComboGrace of the
        // last one's end alternate between steps 1 and 2.
        public int TakeSlashStep()
        {
            // Consecutive slashes give 0, 1, 2, 1, 2…; a gap longer than SlashComboGrace starts
            // again at 0.
            int step = Time.fixedTime - lastSlashEndTime > SlashComboGrace ? 0 : nextSlashStep;
            nextSlashStep = step == 1 ? 2 : 1;
            // Infinity until MarkSlashEnded, so a slash that starts before the previous one ends
            // still continues the combo.
            lastSlashEndTime = float.PositiveInfinity;
            return step;
        }

        public void MarkSlashEnded() => lastSlashEndTime = Time.fixedTime;

        /// <summary>
        /// Negative infinity, so the very first slash always plays step 0.
        /// </summary>
        float lastSlashEndTime = float.NegativeInfinity;

        float overriddenHold = -1f;

        // Time.unscaledTime of the last empty tap; -infinity until one happens
        internal float EmptyTapTime { get; private set; } = float.NegativeInfinity;

        internal struct ConversionSnapshot
        {
            internal bool valid;

            internal float itemMultiplier;

            internal float attackSpeedBonus;

            internal float attackSpeedRate;

            internal float attackSpeedMultiplier;

            internal float attackSpeedPenalty;

            internal bool attackSpeedSlowIgnored;
        }

        internal ConversionSnapshot conversion;
    }
}
