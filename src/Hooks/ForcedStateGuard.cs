/*
 * Hooks both SetNextState and SetState and drops a requested state whenever Refuse says so.
 * Refusal applies only to living Phainon bodies that have a shield reason: Khaslana form, a
 * transform cinematic, or whatever DeathBackstop.FinalHitChain reports. It also needs a state that
 * Kind classifies, meaning any other mod's state or a vanilla crowd-control state. Config selects
 * Block, Log or Off and supplies a comma-separated allow list, which is re-parsed whenever its
 * string changes. Each distinct refusal is logged once, together with the config line that would
 * let it through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using EntityStates;
using PhainonMod.Content;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using RoR2;

namespace PhainonMod.Hooks
{
    // Khaslana and the transform cinematics refuse forced crowd control and
    // other mods' states. SetNextState and SetState are the two funnels every
    // state change on a machine passes through, so both are hooked.
    internal static class ForcedStateGuard
    {
        /// <summary>
        /// The config string last parsed into allowed; a value difference triggers a re-parse.
        /// </summary>
        private static string allowedRaw;
        /// <summary>
        /// Compared by reference in Refuse; a new Exempt call replaces the previous instance.
        /// </summary>
        private static EntityState exempt;
        /// <summary>
        /// Filled on the first Kind call that reaches the hurt-state check, from that body's
        /// SetStateOnHurt, and reused for every later body.
        /// </summary>
        private static Type hurtStateType;
        private static bool hurtStateResolved;

        /// <summary>
        /// Matched with IsAssignableFrom, so subclasses of these types count as crowd control too.
        /// </summary>
        private static readonly Type[] VanillaCrowdControl =
        {
            typeof(StunState),
            typeof(FrozenState),
            typeof(ShockState),
            typeof(ImmobilizeState),
            typeof(HurtState),
            typeof(HurtStateFlyer),
            typeof(TauntState),
        };

        /// <summary>
        /// Assemblies are compared by reference to sort a state into vanilla, this mod, or another
        /// mod.
        /// </summary>
        private static readonly Assembly vanilla = typeof(EntityState).Assembly;
        private static readonly Assembly ours = typeof(ForcedStateGuard).Assembly;

        /// <summary>
        /// Keys take the form "fullname|source|mode", so each combination warns once while the
        /// process runs.
        /// </summary>
        private static readonly HashSet<string> logged = new HashSet<string>();

        // State names, full names or assembly names let through by config.
        private static readonly HashSet<string> allowed =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Block (default): forced states into a shielded Phainon are refused.
        // Log: logged and let through. Off: feature off.
        internal enum Mode { Block, Log, Off, }

        /// <summary>
        /// A config entry that is still null falls back to Block.
        /// </summary>
        internal static ForcedStateGuard.Mode CurrentMode =>
            Config.khaslanaForcedStateGuard == null ? Mode.Block : Config.khaslanaForcedStateGuard.Value;

        internal static void Init()
        {
            On.RoR2.EntityStateMachine.SetNextState += OnSetNextState;
            On.RoR2.EntityStateMachine.SetState += OnSetState;
            Log.Info("ForcedStateGuard: SetNextState and SetState registered (Khaslana and the "
                     + "transform cinematics refuse forced crowd control and other mods' states).");
        }

        // A single state instance that is always let through.
        internal static void Exempt(EntityState state)
        {
            exempt = state;
        }

        /// <summary>
        /// A body without a healthComponent counts as alive.
        /// </summary>
        private static bool Alive(CharacterBody body)
        {
            return !body.healthComponent || body.healthComponent.alive;
        }

        /// <summary>
        /// Reasons are checked in order, and the first that applies wins. The final branch passes
        /// through FinalHitChain's result, which may be null, meaning no shield.
        /// </summary>
        internal static string ShieldReason(CharacterBody body)
        {
            if (!PhainonContent.IsPhainonBody(body))
            {
                return null;
            }

            if (PhainonContent.IsKhaslana(body))
            {
                return "Khaslana";
            }

            if (CinematicHold.AnyCinematic(body.GetComponents<EntityStateMachine>()))
            {
                return "transform cinematic";
            }

            return DeathBackstop.FinalHitChain(body);
        }

        /// <summary>
        /// Ahead-of-time check without a machine, in Block mode only. It skips the
        /// main/initial-state exception, and for vanilla types it matches the allow list by name
        /// only, since no caller is looked up.
        /// </summary>
        internal static bool WouldRefuse(CharacterBody body, Type stateType)
        {
            return CurrentMode == Mode.Block && stateType is not null && PhainonContent.IsPhainonBody(body)
                   && Kind(stateType, body) is not null && Alive(body) && ShieldReason(body) is not null
                   && !Allowed(stateType,
                               stateType.Assembly == vanilla ? null : stateType.Assembly.GetName().Name);
        }

        // Our own states are never refused; any other mod's state is a
        // "modded state"; vanilla states count only as crowd control.
        private static string Kind(Type type, CharacterBody body)
        {
            // Own assembly is checked first, so this mod's states are never refused, even those
            // derived from vanilla crowd-control types.
            if (type.Assembly == ours)
            {
                return null;
            }

            if (type.Assembly != vanilla)
            {
                return "modded state";
            }

            foreach (Type candidate in VanillaCrowdControl)
            {
                if (candidate.IsAssignableFrom(type))
                {
                    return "crowd control";
                }
            }

            // The machine's configured hurt state, resolved once.
            if (!hurtStateResolved)
            {
                hurtStateResolved = true;
                SetStateOnHurt setStateOnHurt = body.GetComponent<SetStateOnHurt>();
                hurtStateType = setStateOnHurt ? setStateOnHurt.hurtState.stateType : null;
            }

            // Vanilla states that are neither listed nor the hurt state return null and are never
            // refused.
            return type == hurtStateType ? "crowd control" : null;
        }

        /// <summary>
        /// Example: raw " StunState , MyMod,," gives the entries StunState and MyMod, compared
        /// case-insensitively. A StunState passes from any source, and so does any state whose
        /// source is MyMod. An empty or blank string yields an empty set, so nothing is allowed.
        /// </summary>
        private static bool Allowed(Type type, string source)
        {
            string raw = Config.khaslanaAllowedForcedStates == null
                             ? ""
                             : Config.khaslanaAllowedForcedStates.Value;
            if (raw != allowedRaw)
            {
                allowedRaw = raw;
                allowed.Clear();
                foreach (string piece in (raw ?? "").Split(','))
                {
                    if (piece.Trim().Length > 0)
                    {
                        allowed.Add(piece.Trim());
                    }
                }
            }

            return allowed.Count > 0
                && (allowed.Contains(type.Name) || allowed.Contains(type.FullName)
                                                || (source is not null && allowed.Contains(source)));
        }

        // The first assembly on the stack outside vanilla, this mod, and the
        // engine/hooking framework; "vanilla" when there is none.
        private static string Caller()
        {
            // Starts two frames above this one and collects no file information.
            StackTrace stackTrace = new StackTrace(2, false);
            for (int frame = 0; frame < stackTrace.FrameCount; frame++)
            {
                Assembly locus = stackTrace.GetFrame(frame)?.GetMethod()?.DeclaringType?.Assembly;
                // Frames with no resolvable assembly are skipped, as are vanilla frames, this
                // mod's frames and dynamic assemblies.
                if (locus is null || locus == vanilla || locus == ours || locus.IsDynamic)
                {
                    continue;
                }

                string name = locus.GetName().Name;
                // Engine, runtime and hooking-framework assemblies are skipped by name prefix or
                // exact name.
                if (name.StartsWith("UnityEngine") || name.StartsWith("MonoMod")
                    || name.StartsWith("MMHOOK") || name.StartsWith("System") || name == "mscorlib"
                    || name == "netstandard" || name == "0Harmony")
                {
                    continue;
                }

                return name;
            }

            return "vanilla";
        }

        // Reason attribution (what, from whom, and the switch that clears it).
        private static bool Refuse(EntityStateMachine machine, EntityState newState)
        {
            // Null states and the exempt instance pass before any other check.
            if (newState is null || newState == exempt)
            {
                return false;
            }

            ForcedStateGuard.Mode mode = CurrentMode;
            CharacterBody body = machine ? machine.commonComponents.characterBody : null;
            if (mode == Mode.Off || !PhainonContent.IsPhainonBody(body))
            {
                return false;
            }

            Type stateType = newState.GetType();
            string kind = Kind(stateType, body);
            // The machine's own main and initial state types always pass, even when they come from
            // another mod.
            if (kind is null || !Alive(body) || stateType == machine.mainStateType.stateType
                || stateType == machine.initialStateType.stateType)
            {
                return false;
            }

            string shield = ShieldReason(body);
            if (shield is null)
            {
                return false;
            }

            // Vanilla states are attributed to the calling mod found by the stack walk; modded
            // states are attributed to their own assembly.
            string source = stateType.Assembly == vanilla ? Caller() : stateType.Assembly.GetName().Name;
            if (Allowed(stateType, source))
            {
                return false;
            }

            // Log mode runs every check and logs, but returns false so the state proceeds.
            bool refusing = mode == Mode.Block;
            if (logged.Add($"{stateType.FullName}|{source}|{mode}"))
            {
                Log.Warning(
                    $"ForcedStateGuard: {(refusing ? "refused" : "would refuse (Log mode, let through)")} {kind} "
                    + $"{stateType.FullName} from {source} on {body.name} ({machine.customName} machine, {shield}). "
                    + $"To allow it: [Khaslana] Allowed Forced States = {stateType.Name}"
                    + $"{(source == "vanilla" ? "" : $" (or {source} for everything from it)")}.");
            }

            return refusing;
        }

        private static void OnSetNextState(On.RoR2.EntityStateMachine.orig_SetNextState orig, EntityStateMachine self,
                                           EntityState newNextState)
        {
            // A refused state never reaches orig, so the machine keeps its current state.
            if (Refuse(self, newNextState))
            {
                return;
            }

            orig(self, newNextState);
        }

        private static void OnSetState(On.RoR2.EntityStateMachine.orig_SetState orig, EntityStateMachine self,
                                       EntityState newState)
        {
            if (Refuse(self, newState))
            {
                // The matching queued nextState is cleared so the refused instance does not stay
                // pending on the machine.
                if (self.nextState == newState)
                {
                    self.nextState = null;
                }

                return;
            }

            orig(self, newState);
        }
    }
}
