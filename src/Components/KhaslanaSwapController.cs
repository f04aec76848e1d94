/*
 * Switches a player body between its Phainon and Khaslana forms whenever its inventory changes,
 * keyed on whether the KhaslanaActive item is held permanently. Swap saves the body's flags, hurt
 * reactions, name tokens and portrait, then applies the form's versions; Unswap writes the saved
 * values back. The visible rig is tracked apart from the form. Owners can hold a rig through
 * HoldRig, and the newest hold wins until it is released; only then does SyncRigToForm make the
 * rig follow the form again. On an established body, Swap delays the rig switch by SwapRigGrace,
 * and Update applies it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Skills;

namespace PhainonMod.Components
{
    /// <summary>
    /// Switches the attached character body between its Phainon and Khaslana forms, driven by
    /// the KhaslanaActive item in the body's inventory. The swap applies body flags, status
    /// immunities, name and portrait, skill overrides and the visible rig; Unswap restores
    /// what the swap changed.
    /// </summary>
    public class KhaslanaSwapController : MonoBehaviour
    {
        /// <summary>
        /// Flags the form grants. Swap records in addedFlags only the bits the body lacked, so a
        /// flag the body already had before the swap survives Unswap.
        /// </summary>
        internal const CharacterBody.BodyFlags KhaslanaFlags =
            CharacterBody.BodyFlags.IgnoreFallDamage
            | CharacterBody.BodyFlags.ImmuneToExecutes
            | CharacterBody.BodyFlags.SprintAnyDirection
            | CharacterBody.BodyFlags.ImmuneToVoidDeath
            | (CharacterBody.BodyFlags)(1u << 23);

        /// <summary>
        /// The form's skill overrides use this priority, while the scepter upgrade uses the Upgrade
        /// priority. The two layers are therefore set and unset independently of each other.
        /// </summary>
        private const GenericSkill.SkillOverridePriority OverridePriority = GenericSkill.SkillOverridePriority.Contextual;

        /// <summary>
        /// Delay in seconds before an established body's rig follows a Swap. For example, a Swap at
        /// Time.time 10 sets resyncAt to 10.5, and Update then calls SyncRigToForm.
        /// </summary>
        internal const float SwapRigGrace = 0.5f;
        /// <summary>
        /// Seconds after Awake during which a Swap shows the Khaslana rig at once. A Swap 0.1 s
        /// after Awake switches immediately, while one 3 s after Awake waits SwapRigGrace.
        /// </summary>
        internal const float FreshBodyWindow = 0.2f;

        public enum Rig
        {
            Phainon,
            Khaslana,
        }

        /// <summary>
        /// Swap enables these components and Unswap disables them; null entries are skipped. The
        /// empty default keeps the foreach loops valid when nothing is assigned.
        /// </summary>
        public MonoBehaviour[] componentsToEnable = new MonoBehaviour[0];

        /// <summary>
        /// A weak table, so an entry does not keep a destroyed body alive. Awake removes any
        /// earlier entry before adding, because Add throws when the key is already present.
        /// </summary>
        private static readonly ConditionalWeakTable<CharacterBody, KhaslanaSwapController> byBody = new ConditionalWeakTable<CharacterBody, KhaslanaSwapController>();

        private CharacterBody body;
        private SkillLocator skillLocator;
        private SetStateOnHurt setStateOnHurt;
        private Transform modelTransform;
        private CharacterModel characterModel;
        private ModelLocator modelLocator;
        private CharacterDirection direction;
        private CameraTargetParams cameraTargetParams;
        private string baseNameToken;
        private string subtitleNameToken;
        private Texture portraitIcon;
        /// <summary>
        /// Exactly the flag bits this controller owns on the body; Unswap clears these and nothing
        /// else.
        /// </summary>
        private CharacterBody.BodyFlags addedFlags;
        /// <summary>
        /// Hurt-reaction settings captured by Swap before it clears them, and written back by
        /// Unswap.
        /// </summary>
        private bool savedCanBeStunned, savedCanBeFrozen, savedCanBeHitStunned, savedCanBeTaunted;
        private EntityStateMachine savedTargetStateMachine;
        private TemporaryOverlayInstance overlay;
        private SkillDef appliedSpecial; // only what this controller applied - other overrides stay untouched
        private bool scepterBotE;        // whether the scepter upgrade of the special is applied
        /// <summary>
        /// The model's scale in Awake, used as the rest scale that ApplyVisuals multiplies or
        /// restores.
        /// </summary>
        private Vector3 modelScale = Vector3.one;

        /// <summary>
        /// True only when both rig children were found and each has an Animator; otherwise
        /// ApplyVisuals uses scale and an overlay instead.
        /// </summary>
        private bool hasRig;
        private GameObject phainonRig;
        private GameObject khaslanaRig;
        private Animator phainonAnimator;
        private Animator khaslanaAnimator;
        /// <summary>
        /// Per-rig aim states that SetRig applies to the model's single AimAnimator when it
        /// switches rigs.
        /// </summary>
        private AimAnimator.AimAnimatorState phainonAimState;
        private AimAnimator.AimAnimatorState khaslanaAimState;
        private Transform phainonAimOrigin;
        private Transform khaslanaAimOrigin;
        /// <summary>
        /// The camera pivot from before the first rig switch, cached by SetRig and restored when
        /// Phainon is shown again.
        /// </summary>
        private Transform phainonCameraPivot;
        private bool cameraPivotCached;
        private AimAnimator aimAnimator;
        private ParentConstraintSwitcher constraintSwitcher;
        private bool modelComponentsResolved;
        private EntityStateMachine bodyMachine;
        private bool bodyMachineResolved;
        private bool started;
        private float awakeTime;
        /// <summary>
        /// Set in OnDestroy so that SetRig and ReleaseRig do nothing during teardown.
        /// </summary>
        private bool destroyed;
        /// <summary>
        /// A pending delayed rig sync and its due time. Only Swap sets it; HoldRig and Unswap
        /// cancel it.
        /// </summary>
        private bool resyncPending;
        private float resyncAt;
        /// <summary>
        /// Rig holds in the order they were taken, with the last entry deciding the rig. HoldRig
        /// removes an owner's earlier entry first, so each owner appears at most once.
        /// </summary>
        private readonly List<(object owner, bool khaslana)> holds = new List<(object owner, bool khaslana)>();

        public bool isKhaslana { get; private set; }
        /// <summary>
        /// Defaults to Phainon, the enum's first value, which is why Start treats an unswitched rig
        /// as Phainon.
        /// </summary>
        public Rig RigShown { get; private set; }

        /// <summary>The swap controller registered for a body (null if there is none).</summary>
        internal static KhaslanaSwapController Find(CharacterBody body)
            => (object)body != null && byBody.TryGetValue(body, out KhaslanaSwapController controller) ? controller : null;

        public bool HasRig => hasRig;

        /// <summary>
        /// The most recent rig holder, or null while no holder owns the rig.
        /// </summary>
        public object RigHolder => holds.Count > 0 ? holds[holds.Count - 1].owner : null;
        /// <summary>
        /// False while no holder owns the rig.
        /// </summary>
        public bool RigHeldKhaslana => holds.Count > 0 && holds[holds.Count - 1].khaslana;
        internal Transform CameraPivot => cameraTargetParams ? cameraTargetParams.cameraPivotTransform : null;

        /// <summary>
        /// Captures the body's original name tokens, portrait and aim origin before any swap, so
        /// that Unswap and SetRig can restore them.
        /// </summary>
        private void Awake()
        {
            awakeTime = Time.time;
            body = GetComponent<CharacterBody>();
            // Replaces any controller previously registered for this body.
            if (body) { byBody.Remove(body); byBody.Add(body, this); }
            skillLocator = GetComponent<SkillLocator>();
            setStateOnHurt = GetComponent<SetStateOnHurt>();
            direction = GetComponent<CharacterDirection>();
            cameraTargetParams = GetComponent<CameraTargetParams>();
            modelLocator = GetComponent<ModelLocator>();
            modelTransform = modelLocator ? modelLocator.modelTransform : null;
            if (modelTransform)
            {
                modelScale = modelTransform.localScale;
                characterModel = modelTransform.GetComponent<CharacterModel>();
            }
            if (body)
            {
                baseNameToken = body.baseNameToken;
                subtitleNameToken = body.subtitleNameToken;
                portraitIcon = body.portraitIcon;
                phainonAimOrigin = body.aimOriginTransform;
                // Unsubscribed in OnDestroy.
                body.onInventoryChanged += OnInventoryChanged;
            }
            ResolveRigs();
        }

        /// <summary>
        /// Rigs are looked up only when the model has a Khaslana rig. The Khaslana aim origin is
        /// searched under the body's own transform, not the model; when it is missing, SetRig keeps
        /// the Phainon aim origin and camera pivot.
        /// </summary>
        private void ResolveRigs()
        {
            Transform phainonTransform = modelTransform && PhainonMod.Survivors.PhainonModel.HasKhaslanaRig ? modelTransform.Find("PhainonRig") : null;
            Transform khaslanaTransform = modelTransform && PhainonMod.Survivors.PhainonModel.HasKhaslanaRig ? modelTransform.Find("KhaslanaRig") : null;
            phainonAnimator = phainonTransform ? phainonTransform.GetComponent<Animator>() : null;
            khaslanaAnimator = khaslanaTransform ? khaslanaTransform.GetComponent<Animator>() : null;
            hasRig = phainonAnimator && khaslanaAnimator;
            if (!hasRig) return;
            phainonRig = phainonTransform.gameObject;
            khaslanaRig = khaslanaTransform.gameObject;
            phainonAimState = new AimAnimator.AimAnimatorState(phainonAnimator);
            khaslanaAimState = new AimAnimator.AimAnimatorState(khaslanaAnimator);
            khaslanaAimOrigin = base.transform.Find("KhaslanaAimOrigin");
        }

        /// <summary>
        /// SetRig returns early when the target rig is already shown. For a body still on Phainon,
        /// this is therefore where the constraints are pointed at source 0 at spawn.
        /// </summary>
        private void Start()
        {
            started = true;
            if (hasRig && RigShown == Rig.Phainon)
            {
                ResolveModelComponents();
                if (constraintSwitcher) constraintSwitcher.SwitchSourceConstraint(0);
            }
        }

        /// <summary>
        /// Runs the delayed rig sync once its time arrives. It clears the flag first so that
        /// SyncRigToForm does not treat the sync as still pending.
        /// </summary>
        private void Update()
        {
            if (resyncPending && Time.time >= resyncAt)
            {
                resyncPending = false;
                SyncRigToForm();
            }
        }

        private void OnDestroy()
        {
            destroyed = true;
            if (body) body.onInventoryChanged -= OnInventoryChanged;
            DestroyOverlay();
        }

        /// <summary>
        /// Only player-controlled bodies with an inventory react. The last branch covers a scepter
        /// gained or lost while already in form. RefreshScepterBotE runs after every branch.
        /// </summary>
        private void OnInventoryChanged()
        {
            Inventory inventory = body ? body.inventory : null;
            if (!inventory || !body.isPlayerControlled) return;
            bool shouldBeKhaslana = inventory.GetItemCountPermanent(PhainonMod.Content.PhainonItems.KhaslanaActive) > 0;
            if (shouldBeKhaslana && !isKhaslana) Swap();
            else if (!shouldBeKhaslana && isKhaslana) Unswap();
            else if (isKhaslana) RefreshSpecialOverride(); // a scepter gained while in form still updates the special
            RefreshScepterBotE();
        }

        /// <summary>
        /// Applies or removes the scepter upgrade of the special slot, keeping the slot's stock
        /// and recharge when the visible skill def does not change.
        /// </summary>
        private void RefreshScepterBotE()
        {
            // scepterBotE records what is applied, so a call whose wanted state already matches
            // returns without touching the slot.
            GenericSkill special = skillLocator ? skillLocator.special : null;
            SkillDef scepterDef = PhainonMod.Survivors.PhainonSurvivor.beginningOfTheEndScepterDef;
            bool want = WantsScepterStardeath;
            if (!special || !scepterDef || want == scepterBotE) return;
            scepterBotE = want;
            SkillDef slotDef = special.skillDef;
            // Stock and recharge are read before the override changes. They are restored only if
            // the slot's visible def stays the same, so a change hidden behind another override
            // does not alter them.
            int stock = special.stock;
            float rechargeStopwatch = special.rechargeStopwatch;
            if (want) special.SetSkillOverride(this, scepterDef, GenericSkill.SkillOverridePriority.Upgrade);
            else special.UnsetSkillOverride(this, scepterDef, GenericSkill.SkillOverridePriority.Upgrade);
            if (special.skillDef == slotDef) { special.stock = stock; special.rechargeStopwatch = rechargeStopwatch; }
        }

        /// <summary>
        /// Setting isKhaslana first makes a repeated call return early.
        /// </summary>
        public void Swap()
        {
            if (isKhaslana || !body) return;
            isKhaslana = true;
            // Only flags the body did not already have are recorded, so Unswap clears just those.
            addedFlags = (CharacterBody.BodyFlags)((int)KhaslanaFlags & ~(int)body.bodyFlags);
            // Example: if the body already has IgnoreFallDamage, addedFlags holds every other form
            // flag, and Unswap leaves IgnoreFallDamage set.
            body.bodyFlags |= addedFlags;
            if (setStateOnHurt)
            {
                savedCanBeStunned = setStateOnHurt.canBeStunned;
                savedCanBeFrozen = setStateOnHurt.canBeFrozen;
                savedCanBeHitStunned = setStateOnHurt.canBeHitStunned;
                savedCanBeTaunted = setStateOnHurt.canBeTaunted;
                savedTargetStateMachine = setStateOnHurt.targetStateMachine;
                setStateOnHurt.canBeStunned = false;
                setStateOnHurt.canBeFrozen = false;
                setStateOnHurt.canBeHitStunned = false;
                setStateOnHurt.canBeTaunted = false;
                // Clearing the target state machine, along with the four flags, keeps hurt
                // reactions from forcing states while in form.
                setStateOnHurt.targetStateMachine = null;
            }
            body.baseNameToken = "PHAINON_KHASLANA_BODY_NAME";
            body.subtitleNameToken = "PHAINON_KHASLANA_BODY_SUBTITLE";
            // Falls back to the saved portrait when the form has none.
            body.portraitIcon = PhainonMod.Survivors.KhaslanaForm.portraitIcon ? PhainonMod.Survivors.KhaslanaForm.portraitIcon : portraitIcon;
            ApplySkillOverrides(set: true);
            foreach (MonoBehaviour component in componentsToEnable)
            {
                if (component) component.enabled = true;
            }
            ApplyVisuals(true);
            // While a hold exists the rig stays as held; ReleaseRig later brings it in line with
            // the form.
            if (hasRig && holds.Count == 0)
            {
                // A freshly spawned body shows the rig at once; an established body switches
                // after a short grace period.
                if (started && Time.time - awakeTime > FreshBodyWindow)
                {
                    resyncPending = true;
                    resyncAt = Time.time + SwapRigGrace;
                }
                else SetRig(true);
            }
            // Recalculated after the flags and skill overrides change, so stats reflect the new
            // form.
            body.RecalculateStats();

            PhainonGlowOutline.RefreshFormColour(gameObject);

            Log.Info($"{body.name}: swapped to Khaslana ({PeerName()}){RigNote()}.");
        }

        /// <summary>
        /// Lets the controller take ownership of form flags the body has while in form, so Unswap
        /// clears them too. Only bits in both KhaslanaFlags and the body's current flags are
        /// adopted; outside the form it returns false.
        /// </summary>
        internal bool AdoptFlags(CharacterBody.BodyFlags flags)
        {
            if (!isKhaslana || !body) return false;
            // Only form flags the body currently has can be taken over for removal on Unswap.
            addedFlags |= flags & KhaslanaFlags & body.bodyFlags;
            return true;
        }

        public void Unswap()
        {
            if (!isKhaslana || !body) return;
            isKhaslana = false;
            // Removes only the recorded bits; other flags, including form flags the body had
            // before Swap, stay.
            body.bodyFlags = (CharacterBody.BodyFlags)((int)body.bodyFlags & ~(int)addedFlags);
            addedFlags = 0;
            if (setStateOnHurt)
            {
                setStateOnHurt.canBeStunned = savedCanBeStunned;
                setStateOnHurt.canBeFrozen = savedCanBeFrozen;
                setStateOnHurt.canBeHitStunned = savedCanBeHitStunned;
                setStateOnHurt.canBeTaunted = savedCanBeTaunted;
                setStateOnHurt.targetStateMachine = savedTargetStateMachine;
            }
            body.baseNameToken = baseNameToken;
            body.subtitleNameToken = subtitleNameToken;
            body.portraitIcon = portraitIcon;
            ApplySkillOverrides(set: false);
            foreach (MonoBehaviour component in componentsToEnable)
            {
                if (component) component.enabled = false;
            }
            ApplyVisuals(false);
            // Cancels a delayed switch to Khaslana that has not yet run.
            resyncPending = false;
            if (holds.Count == 0) SetRig(false);
            body.RecalculateStats();

            PhainonGlowOutline.RefreshFormColour(gameObject);

            Log.Info($"{body.name}: back to Phainon ({PeerName()}){RigNote()}.");
        }

        /// <summary>Shows the chosen rig and points animator, aim origin, camera pivot and constraints at it.</summary>
        public void SetRig(bool khaslana)
        {
            // Skipped without both rigs or after destruction. The same-rig check makes repeated
            // calls free and keeps the body state from restarting.
            if (!hasRig || destroyed) return;
            Rig target = khaslana ? Rig.Khaslana : Rig.Phainon;
            if (RigShown == target || !phainonRig || !khaslanaRig) return;
            ResolveModelComponents();
            // The original camera pivot is cached once so it can be restored later.
            if (!cameraPivotCached && cameraTargetParams)
            {
                phainonCameraPivot = cameraTargetParams.cameraPivotTransform;
                cameraPivotCached = true;
            }
            RigShown = target;
            Animator animator = khaslana ? khaslanaAnimator : phainonAnimator;
            if (direction) direction.modelAnimator = animator;
            if (modelLocator) modelLocator.SetAnimator(animator);
            (khaslana ? phainonRig : khaslanaRig).SetActive(false);
            (khaslana ? khaslanaRig : phainonRig).SetActive(true);
            // Khaslana uses its own aim origin only if one was found; otherwise both forms use the
            // Phainon aim origin.
            Transform toggledAimOrigin = khaslana && khaslanaAimOrigin ? khaslanaAimOrigin : phainonAimOrigin;
            if (body && toggledAimOrigin) body.aimOriginTransform = toggledAimOrigin;
            if (cameraTargetParams && cameraPivotCached) cameraTargetParams.cameraPivotTransform = khaslana && khaslanaAimOrigin ? khaslanaAimOrigin : phainonCameraPivot;
            if (aimAnimator)
            {
                if (khaslana) khaslanaAimState.ApplyStateTo(aimAnimator);
                else phainonAimState.ApplyStateTo(aimAnimator);
            }
            if (constraintSwitcher) constraintSwitcher.SwitchSourceConstraint(khaslana ? 1 : 0);
            PhainonGlowOutline.RefreshFormColour(gameObject);
            // Only the authoritative side restarts the body's main state, so that state enters
            // again with the newly active animator.
            if (body && body.hasEffectiveAuthority) RestartBodyMain();
        }

        // --- rig-hold layer: owners hold the rig; the form behind the hold follows
        // Swap/Unswap as usual. ---

        public void HoldRig(object owner, bool khaslana)
        {
            // A null owner is ignored. Holding again moves an existing owner to the top with its
            // new choice. Any pending delayed sync is dropped so it cannot override the hold.
            if (owner == null) return;
            holds.RemoveAll(h => h.owner == owner);
            holds.Add((owner, khaslana));
            resyncPending = false;
            SetRig(khaslana);
            KhaslanaHoverVisual hover = GetComponent<KhaslanaHoverVisual>();
            if (hover) hover.SettleTilt(); // lean gone on the hold's own frame
        }

        public void ReleaseRig(object owner)
        {
            // An unknown owner changes nothing. After a release, the next newest hold decides the
            // rig, or the form does if no holds remain.
            if (holds.RemoveAll(h => h.owner == owner) == 0 || destroyed) return;
            SyncRigToForm();
        }

        /// <summary>
        /// With no holds and a delayed sync pending, the rig is left for Update to switch when the
        /// grace period ends.
        /// </summary>
        private void SyncRigToForm()
        {
            if (holds.Count > 0) SetRig(holds[holds.Count - 1].khaslana);
            else if (!resyncPending) SetRig(isKhaslana);
        }

        /// <summary>Resolves the model's aim animator and constraint switcher once.</summary>
        private void ResolveModelComponents()
        {
            // The flag is set only once a model exists, so a call without a model is retried
            // later.
            if (modelComponentsResolved || !modelTransform) return;
            modelComponentsResolved = true;
            aimAnimator = modelTransform.GetComponent<AimAnimator>();
            constraintSwitcher = modelTransform.GetComponent<ParentConstraintSwitcher>();
            if (!constraintSwitcher) Log.Warning($"{name}: no ParentConstraintSwitcher on the model; the union points (hurtbox, hands, sword) stay on the Phainon rig");
        }

        private void RestartBodyMain()
        {
            // The lookup runs once, and a missing machine is remembered as null.
            if (!bodyMachineResolved)
            {
                bodyMachineResolved = true;
                bodyMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
            }
            // Only a body idling in its main state with nothing queued is restarted, so a queued
            // or skill state is never replaced.
            if (bodyMachine && !bodyMachine.destroying && bodyMachine.state is EntityStates.BaseCharacterMain && bodyMachine.nextState == null)
                bodyMachine.SetNextStateToMain();
        }

        /// <summary>
        /// A log suffix naming the shown rig, together with its holder or a pending delayed switch.
        /// </summary>
        private string RigNote() => hasRig
            ? $", rig {RigShown}" + (RigHolder is object holder ? $" (held by {holder.GetType().Name})" : resyncPending ? $" (Khaslana rig in <= {SwapRigGrace} s)" : "")
            : "";

        private void ApplySkillOverrides(bool set)
        {
            if (!skillLocator) return;
            GenericSkill[] slots = { skillLocator.primary, skillLocator.secondary, skillLocator.utility, skillLocator.special };
            // Slots are indexed 0 to 3 for ForSlot, and the special is the last one.
            for (int slot = 0; slot < slots.Length; slot++)
            {
                bool special = slot == slots.Length - 1;
                // Restore must name the def that was applied, not whatever the scepter check
                // would resolve to now.
                SkillDef skillDef = special && !set ? appliedSpecial : PhainonMod.Survivors.KhaslanaForm.ForSlot(slot, WantsScepterStardeath);
                // A missing slot or def is skipped; in that case appliedSpecial is left unchanged.
                if (!slots[slot] || !skillDef) continue;
                if (set) slots[slot].SetSkillOverride(this, skillDef, OverridePriority);
                else slots[slot].UnsetSkillOverride(this, skillDef, OverridePriority);
                if (special) appliedSpecial = set ? skillDef : null;
            }
        }

        // Whether the body's inventory holds a scepter.
        private bool WantsScepterStardeath => body && PhainonMod.Modules.AncientScepterCompat.HasScepter(body.inventory);

        // Re-evaluates the form's special while Khaslana, e.g. after a scepter is gained or lost.
        private void RefreshSpecialOverride()
        {
            GenericSkill special = skillLocator ? skillLocator.special : null;
            SkillDef want = PhainonMod.Survivors.KhaslanaForm.ForSlot(3, WantsScepterStardeath);
            // Returns when the wanted def is already applied.
            if (!special || !want || want == appliedSpecial) return;
            // The new override is set before the old one is unset, so a form override stays on the
            // slot throughout.
            special.SetSkillOverride(this, want, OverridePriority);
            if (appliedSpecial) special.UnsetSkillOverride(this, appliedSpecial, OverridePriority);
            Log.Info($"{body.name}: Stardeath Verdict is now {want.skillName} ({PeerName()}).");
            appliedSpecial = want;
        }

        private void ApplyVisuals(bool swapped)
        {
            // A body with a rig returns before any scale or overlay change.
            if (!modelTransform || hasRig) return; // With a separate Khaslana rig, scale and overlay are not used.
            modelTransform.localScale = swapped ? modelScale * PhainonMod.Survivors.KhaslanaForm.ModelScale : modelScale;
            // Any existing overlay is removed first, so repeated calls never stack overlays, and
            // unswapping leaves none.
            DestroyOverlay();
            if (swapped && characterModel && PhainonMod.Survivors.KhaslanaForm.overlayMaterial)
            {
                overlay = TemporaryOverlayManager.AddOverlay(modelTransform.gameObject);
                overlay.animateShaderAlpha = false;
                // An endless overlay that does not destroy itself; only DestroyOverlay removes it.
                overlay.duration = float.PositiveInfinity;
                overlay.destroyComponentOnEnd = false;
                overlay.destroyObjectOnEnd = false;
                overlay.originalMaterial = PhainonMod.Survivors.KhaslanaForm.overlayMaterial;
                overlay.AddToCharacterModel(characterModel);
            }
        }

        /// <summary>
        /// Does nothing when no overlay exists. Called from ApplyVisuals and OnDestroy.
        /// </summary>
        private void DestroyOverlay()
        {
            if (overlay == null) return;
            overlay.Destroy();
            overlay.gameObject = null;
            overlay = null;
        }

        /// <summary>
        /// Reports "host" when both server and client are active, "server" when only the server is,
        /// and "client" otherwise.
        /// </summary>
        private static string PeerName() => NetworkServer.active ? (NetworkClient.active ? "host" : "server") : "client";
    }
}
