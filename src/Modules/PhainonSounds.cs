/*
 * Names the mod's Wwise events and wraps posting, stopping and networking them, all gated on
 * whether PhainonBank.bnk was registered. Init reads the registration into BankLoaded and builds
 * five NetworkSoundEventDefs, which are also collected in networkSoundEventDefs; NoteBankAdded can
 * later turn BankLoaded on but never off. Play, NetworkCue and EmitServer do nothing, or return 0
 * or the invalid index, while BankLoaded is false, and EmitServer also needs an active server and
 * a def held by the NetworkSoundEventCatalog. ApplyDeathSound edits a body prefab's SfxLocator and
 * CharacterDeathBehavior according to BankLoaded at the time of the call, so calling it before
 * Init leaves the prefab unchanged; it then logs the before and after state.
 */
using EntityStates;
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Modules
{
    /// <summary>
    /// Phainon's Wwise cues from PhainonBank.bnk, which R2API.Sound registers. Local cues are
    /// posted and stopped by their playing IDs. Network cues are emitted from the server
    /// through the NetworkSoundEventCatalog. While the bank is loaded, the body's death sound
    /// becomes the mod's own cue.
    /// </summary>
    internal static class PhainonSounds
    {
        /// <summary>
        /// Looked up case-sensitively in Asset.RegisteredSoundbanks by Init, but compared
        /// case-insensitively by NoteBankAdded.
        /// </summary>
        internal const string BankFileName = "PhainonBank.bnk";

        /// <summary>
        /// Wwise event names, posted by name through Play or the network defs. Play_ names start a
        /// sound and Stop_ names end one.
        /// </summary>
        internal const string Slash1 = "Play_Phainon_Slash1";
        internal const string Slash2 = "Play_Phainon_Slash2";
        internal const string Slash1Hit = "Play_Phainon_Slash1Hit";
        internal const string Slash2Hit = "Play_Phainon_Slash2Hit";
        internal const string Light = "Play_Phainon_Light";
        internal const string LightHit = "Play_Phainon_LightHit";
        internal const string Stride = "Play_Phainon_Stride";
        internal const string Execute = "Play_Phainon_Execute";
        internal const string ExecuteKill = "Play_Phainon_ExecuteKill";

        internal const string TransformReady = "Play_Phainon_TransformReady";
        internal const string TransformStart = "Play_Phainon_TransformStart";
        internal const string TransformReveal = "Play_Phainon_TransformReveal";
        internal const string Ambience = "Play_Phainon_Ambience";
        internal const string StopAmbience = "Stop_Phainon_Ambience";

        internal const string Bloodthorn1 = "Play_Phainon_Bloodthorn1";
        internal const string Bloodthorn2 = "Play_Phainon_Bloodthorn2";
        internal const string BloodthornHit = "Play_Phainon_BloodthornHit";

        internal const string Soulscorch = "Play_Phainon_Soulscorch";
        internal const string SoulscorchImpact = "Play_Phainon_SoulscorchImpact";

        internal const string BraceStart = "Play_Phainon_BraceStart";
        internal const string BraceHit = "Play_Phainon_BraceHit";

        internal const string FlaresVanish = "Play_Phainon_FlaresVanish";
        internal const string FlaresArrive = "Play_Phainon_FlaresArrive";
        internal const string Stardeath = "Play_Phainon_Stardeath";
        internal const string StardeathGiant = "Play_Phainon_StardeathGiant";
        internal const string FinalHit = "Play_Phainon_FinalHit";
        internal const string FormEnd = "Play_Phainon_FormEnd";
        internal const string Death = "Play_Phainon_Death";

        internal const string Footstep = "Play_Phainon_Footstep";
        internal const string FootstepSprint = "Play_Phainon_FootstepSprint";

        /// <summary>Every cue the mod names.</summary>
        internal static readonly string[] AllCues =
        {
            Slash1, Slash2, Slash1Hit, Slash2Hit, Light, LightHit, Stride,
            Execute, ExecuteKill, TransformReady, TransformStart, TransformReveal,
            Ambience, StopAmbience, Bloodthorn1, Bloodthorn2, BloodthornHit,
            Soulscorch, SoulscorchImpact, FlaresVanish, FlaresArrive, Stardeath,
            StardeathGiant, FinalHit, FormEnd, Death, Footstep, FootstepSprint,
            BraceStart, BraceHit
        };

        /// <summary>
        /// Fade lengths in milliseconds, the unit Stop takes.
        /// </summary>
        internal const int LoopStopFadeMs = 1000;
        internal const int CutStopFadeMs = 200;

        /// <summary>
        /// Set by Init and possibly by NoteBankAdded; nothing shown here sets it back to false.
        /// </summary>
        internal static bool BankLoaded { get; private set; }

        /// <summary>The network cues created by CreateNetworkCue.</summary>
        internal static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        /// <summary>
        /// Holds each def already warned about, so IndexOf warns once per def.
        /// </summary>
        private static readonly HashSet<NetworkSoundEventDef> unindexedWarned = new HashSet<NetworkSoundEventDef>();

        /// <summary>
        /// Defs for the cues heard by every peer; each holds its event name and gets its catalog
        /// index through IndexOf.
        /// </summary>
        internal static NetworkSoundEventDef slash1HitDef;
        internal static NetworkSoundEventDef slash2HitDef;
        internal static NetworkSoundEventDef lightHitDef;
        internal static NetworkSoundEventDef bloodthornHitDef;
        internal static NetworkSoundEventDef executeKillDef;

        internal static void Init()
        {
            // The soundbank id is used only in the log line below.
            BankLoaded = Asset.RegisteredSoundbanks.TryGetValue(BankFileName, out var soundbankId);

            // The defs are built whether or not the bank is loaded. With the bank off, NetworkCue
            // still returns the invalid index for each of them.
            slash1HitDef = CreateNetworkCue(Slash1Hit);
            slash2HitDef = CreateNetworkCue(Slash2Hit);
            lightHitDef = CreateNetworkCue(LightHit);
            bloodthornHitDef = CreateNetworkCue(BloodthornHit);
            executeKillDef = CreateNetworkCue(ExecuteKill);

            Log.Info(BankLoaded
                ? $"Sounds: {BankFileName} registered (R2API.Sound id {soundbankId}): Phainon cues on, {networkSoundEventDefs.Count} " +
                  "network cues (if Wwise rejects the bank, R2API.Sound logs it and the cues stay silent)"
                : $"Sounds: {BankFileName} not registered (not next to the DLL, or R2API.Sound refused it): " +
                  "pre-M7 sounds (Merc swing/impact, vanilla footsteps, death and effect sounds)");
        }

        /// <summary>
        /// Each call creates a new ScriptableObject and appends it to networkSoundEventDefs. For
        /// example, Slash1Hit gives a def named "nsePlay_Phainon_Slash1Hit".
        /// </summary>
        internal static NetworkSoundEventDef CreateNetworkCue(string eventName)
        {
            var def = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            def.name = "nse" + eventName;
            def.eventName = eventName;
            networkSoundEventDefs.Add(def);
            return def;
        }

        /// <summary>
        /// Turns the cues on when the bank is registered after startup. Footsteps, death and
        /// effect mutes keep their startup choice.
        /// </summary>
        internal static void NoteBankAdded(string fileName)
        {
            // Only the mod's bank, matched without regard to case, turns the cues on, and only if
            // they are still off; repeat calls change nothing.
            if (!BankLoaded && string.Equals(fileName, BankFileName, StringComparison.OrdinalIgnoreCase))
            {
                BankLoaded = true;
                Log.Info($"Sounds: {BankFileName} added at runtime: cues on from now " +
                         "(footsteps, death and effect mutes keep their startup choice)");
            }
        }

        internal static uint Play(string cue, GameObject gameObject)
        {
            // Returns 0 when the bank is off, the cue is empty, or the object is null or
            // destroyed. Stop treats 0 as nothing to stop, so this result can be passed to Stop
            // directly.
            return BankLoaded && !string.IsNullOrEmpty(cue) && gameObject ? Util.PlaySound(cue, gameObject) : 0u;
        }

        internal static void Stop(uint playingId, int fadeMs)
        {
            // A zero ID or an uninitialized sound engine makes the stop a no-op.
            if (playingId == 0u || !AkSoundEngine.IsInitialized())
            {
                return;
            }
            // Negative fades are clamped to zero, so -50 becomes an immediate stop.
            AkSoundEngine.ExecuteActionOnPlayingID(AkActionOnEventType.AkActionOnEventType_Stop, playingId, Mathf.Max(0, fadeMs));
        }

        /// <summary>
        /// The catalog index for a mod network cue. Returns the invalid index when the catalog
        /// is not available or the entry is missing. A missing entry is logged once per cue.
        /// </summary>
        internal static NetworkSoundEventIndex IndexOf(NetworkSoundEventDef def)
        {
            // A null or destroyed def, or a catalog that is not ready yet, gives the invalid index
            // without a warning.
            if (!def || !NetworkSoundEventCatalog.availability.available)
            {
                return NetworkSoundEventIndex.Invalid;
            }
            var index = def.index;
            // The def's own index is trusted only if the catalog maps it back to this very def;
            // otherwise it is treated as unregistered.
            if (NetworkSoundEventCatalog.GetNetworkSoundEventDef(index) == def)
            {
                return index;
            }
            // HashSet.Add returns false for a def that was already warned about, which keeps the
            // warning to one per def.
            if (unindexedWarned.Add(def))
            {
                Log.Warning($"Sounds: {def.eventName} is not in the NetworkSoundEventCatalog; " +
                            "that cue falls back to a local post");
            }
            return NetworkSoundEventIndex.Invalid;
        }

        /// <summary>The catalog index for a mod network cue, or the invalid index when the bank is off.</summary>
        internal static NetworkSoundEventIndex NetworkCue(NetworkSoundEventDef def)
        {
            if (!BankLoaded)
            {
                return NetworkSoundEventIndex.Invalid;
            }
            return IndexOf(def);
        }

        internal static void EmitServer(NetworkSoundEventDef def, GameObject gameObject)
        {
            // Only the server emits; clients and a missing object return silently.
            if (!NetworkServer.active || !gameObject)
            {
                return;
            }
            var index = NetworkCue(def);
            // An invalid index, whether from the bank being off or the def missing from the
            // catalog, plays nothing here.
            if (index != NetworkSoundEventIndex.Invalid)
            {
                EntitySoundManager.EmitSoundServer(index, gameObject);
            }
        }

        /// <summary>
        /// While the bank is loaded, the body prefab's SfxLocator death sound is set to the mod's
        /// Play_Phainon_Death cue, and a valid CharacterDeathBehavior.deathAkEvent is cleared.
        /// In all cases the result is logged.
        /// </summary>
        internal static void ApplyDeathSound(GameObject bodyPrefab)
        {
            // Either component may be absent; the descriptions below stand in placeholders for
            // missing parts.
            var locator = bodyPrefab.GetComponent<SfxLocator>();
            var death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            var vanillaSound = locator ? "'" + locator.deathSound + "'" : "<no SfxLocator>";
            // Read by reflection and looked up on both public and non-public instance fields.
            var field = typeof(CharacterDeathBehavior).GetField(
                            "deathAkEvent", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // vanillaEventValid can be true only if both the component and the field exist, which
            // is what lets the SetValue below run without a null check.
            var vanillaEvent = DescribeWwiseEvent(
                death && field != null ? field.GetValue(death) : null, out var vanillaEventValid);

            if (BankLoaded)
            {
                if (!locator)
                {
                    // A body without an SfxLocator gets one, so the cue has somewhere to be set.
                    locator = bodyPrefab.AddComponent<SfxLocator>();
                }
                locator.deathSound = Death;
                if (vanillaEventValid)
                {
                    // a valid deathAkEvent is cleared so the cue is the death sound
                    field.SetValue(death, null);
                    vanillaEvent += " (cleared: the cue replaces it)";
                }
            }

            var machineName = death && death.deathStateMachine ? death.deathStateMachine.customName : "<none>";
            Log.Info($"Sounds: death state {DescribeDeathState(death)} on machine '{machineName}', " +
                     $"SfxLocator.deathSound {vanillaSound} -> '{(locator ? locator.deathSound : "")}', " +
                     $"CharacterDeathBehavior.deathAkEvent {vanillaEvent}");
        }

        /// <summary>
        /// Describes the death state's type in one line. It says whether the state is a
        /// GenericCharacterDeath, and which type declares the PlayDeathSound it uses.
        /// </summary>
        private static string DescribeDeathState(CharacterDeathBehavior death)
        {
            if (!death)
            {
                return "<no CharacterDeathBehavior>";
            }
            Type type;
            // stateType can throw while resolving the stored type name; the name is then shown
            // with the exception's type.
            try { type = death.deathState.stateType; }
            catch (Exception exception) { return $"'{death.deathState.typeName}' (unresolved: {exception.GetType().Name})"; }
            if (type == null)
            {
                return $"'{death.deathState.typeName}' (unresolved)";
            }
            // Only GenericCharacterDeath and its subclasses are examined further, since the
            // message about deathSound depends on that base class.
            if (!typeof(GenericCharacterDeath).IsAssignableFrom(type))
            {
                return $"{type.FullName} (not a GenericCharacterDeath: deathSound is not played by it)";
            }
            // Looks up a parameterless PlayDeathSound; its DeclaringType shows whether a subclass
            // overrides the base one. If no method is found, the result is "?".
            var declaring = type.GetMethod("PlayDeathSound", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null)?.DeclaringType;
            if (declaring == typeof(GenericCharacterDeath))
            {
                return $"{type.FullName} (GenericCharacterDeath.PlayDeathSound: deathSound at the model, every peer, unless void death)";
            }
            return $"{type.FullName} (PlayDeathSound overridden in {declaring?.FullName ?? "?"})";
        }

        /// <summary>
        /// Describes a Wwise event in one line: its name, and whether it is valid. An invalid
        /// event posts nothing. Failures are reported inline as "&lt;type: error&gt;".
        /// </summary>
        private static string DescribeWwiseEvent(object akEvent, out bool valid)
        {
            // Defaults to not valid, so a null event or any exception leaves valid false.
            valid = false;
            if (akEvent == null)
            {
                return "none";
            }
            var type = akEvent.GetType();
            try
            {
                // The event is inspected by reflection, so any object with parameterless IsValid
                // and ValidName methods works. A missing IsValid, or one not returning the bool
                // true, counts as not valid.
                var isValidMethod = type.GetMethod("IsValid", Type.EmptyTypes);
                valid = isValidMethod != null && isValidMethod.Invoke(akEvent, null) is bool candidate && candidate;
                var validNameMethod = type.GetMethod("ValidName", Type.EmptyTypes);
                // A missing ValidName, or one that returns something other than a string, gives an
                // empty name in the quotes.
                var name = validNameMethod?.Invoke(akEvent, null) as string;
                return $"'{name}' ({(valid ? "valid" : "not valid: posts nothing")})";
            }
            catch (Exception exception)
            {
                // Reports only the runtime type's short name and the exception's type; valid
                // remains false.
                return $"<{type.Name}: {exception.GetType().Name}>";
            }
        }
    }
}
