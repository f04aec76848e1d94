/*
 * Holds the voice event names and decides whether voice lines can play at all. Init records
 * whether the sound library and the bank file are loaded, creates the two networked chest cues and
 * subscribes three handlers: a load hook that captures the cues' catalog ids, a volume-setting
 * listener and a global interaction hook. The captured ids are the shared state.
 * RefreshNetworkCues writes them back into the cue defs while Enabled holds, and zeroes them
 * otherwise, so a chest cue sent over the network does nothing while voice is off. Skill and the
 * chest hook play no sound here; they pass the work to an IPhainonVoice component on the body.
 */
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using R2API.Networking;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Modules
{
    internal static class PhainonVoice
    {
        internal const string BankFileName = "PhainonVoice.bnk";

        internal const string Lobby = "Play_PhainonVO_Lobby";
        internal const string Spawn = "Play_PhainonVO_Spawn";
        internal const string LowHealth = "Play_PhainonVO_LowHealth";
        internal const string Chest = "Play_PhainonVO_Chest";
        internal const string ChestRed = "Play_PhainonVO_ChestRed";
        internal const string Death = "Play_PhainonVO_Death";

        internal const string LetThereBeLight = "Play_PhainonVO_LetThereBeLight";
        internal const string BeginningOfTheEnd = "Play_PhainonVO_BeginningOfTheEnd";

        internal const string Transform = "Play_PhainonVO_Transform";
        internal const string KhaslanaHurt = "Play_PhainonVO_KhaslanaHurt";

        internal const string Bloodthorn = "Play_PhainonVO_Bloodthorn";
        internal const string Soulscorch = "Play_PhainonVO_Soulscorch";
        internal const string Stardeath = "Play_PhainonVO_Stardeath";
        internal const string FinalHit = "Play_PhainonVO_FinalHit";
        internal const string Revive = "Play_PhainonVO_Revive";

        internal const string KhaslanaStageStart = "Play_PhainonVO_KhaslanaStageStart";
        internal const string BraceTaunt = "Play_PhainonVO_BraceTaunt";
        internal const string BraceHit = "Play_PhainonVO_BraceHit";

        internal static NetworkSoundEventDef chestDef;
        internal static NetworkSoundEventDef chestRedDef;

        internal static bool LibLoaded { get; private set; }
        internal static bool BankLoaded { get; private set; }


        internal const string VolumeRtpc = "Volume_PhainonVoice";

        /// <summary>The voice posts and the volume knob both work.</summary>
        internal static bool Enabled => LibLoaded && BankLoaded && Config.voiceVolume.Value > 0f;

        internal static void Init(bool libLoaded)
        {
            LibLoaded = libLoaded;
            // BankLoaded is read once, from whether the bank file name was already registered when
            // Init runs, and is not updated later.
            BankLoaded = Asset.RegisteredSoundbanks.ContainsKey(BankFileName);

            chestDef = PhainonSounds.CreateNetworkCue(Chest);
            chestRedDef = PhainonSounds.CreateNetworkCue(ChestRed);

            // The catalog ids are captured only once the game finishes loading. A volume change
            // before that finds catalogIds empty, so RefreshNetworkCues changes nothing until
            // then.
            RoR2Application.onLoad += RememberCatalogIds;
            // Both steps rerun on every volume change. Dragging the volume to 0 makes Enabled
            // false and zeroes the chest cue ids, and raising it above 0 restores them.
            Config.voiceVolume.SettingChanged += (_, __) => { ApplyVolume(); RefreshNetworkCues(); };
            GlobalEventManager.OnInteractionsGlobal += OnInteractionServer;

            Log.Info($"Voice: lib {(libLoaded ? "loaded" : "not loaded")}, {BankFileName} {(BankLoaded ? "registered" : "not registered")}");
        }

        /// <summary>Plays a skill quote on the body, if the body has a voice.</summary>
        internal static void Skill(GameObject body, VoiceCue cue)
        {
            if (body && body.TryGetComponent(out IPhainonVoice v)) v.PlaySkill(cue);
        }

        /// <summary>
        /// Maps each chest cue to the id it had at load, so that an id zeroed by RefreshNetworkCues
        /// can be put back.
        /// </summary>
        private static readonly Dictionary<NetworkSoundEventDef, uint> catalogIds = new();

        private static void RememberCatalogIds()
        {
            foreach (var def in new[] { chestDef, chestRedDef })
                if (def) catalogIds[def] = def.akId;
            RefreshNetworkCues();
            ApplyVolume();
        }

        /// <summary>All voice lines follow the single volume knob.</summary>
        internal static void ApplyVolume()
        {
            // Before the sound engine is up the call is skipped, and the value is applied later by
            // the load hook. Values outside 0 to 100 are clamped, so 150 is sent as 100.
            if (AkSoundEngine.IsInitialized())
                AkSoundEngine.SetRTPCValue(VolumeRtpc, Mathf.Clamp(Config.voiceVolume.Value, 0f, 100f));
        }

        /// <summary>
        /// The networked chest cues keep their catalog ids while the voice is enabled and are silenced otherwise.
        /// </summary>
        private static void RefreshNetworkCues()
        {
            var on = Enabled;
            foreach (var kv in catalogIds) kv.Key.akId = on ? kv.Value : 0;
        }

        /// <summary>SERVER: tells the opener's voice that a chest was bought.</summary>
        private static void OnInteractionServer(Interactor interactor, IInteractable interactable, GameObject interactableObject)
        {
            // The hook fires for every interaction. It returns early unless this is the server,
            // the interactable is a purchase, the object is a chest and the interactor carries a
            // voice.
            if (!NetworkServer.active || !interactor || interactable is not PurchaseInteraction
                || !interactableObject || !interactableObject.TryGetComponent(out ChestBehavior chest)
                || !interactor.TryGetComponent(out IPhainonVoice v)) return;
            // a Tier3 pickup means a red chest
            var pd = PickupCatalog.GetPickupDef(chest.currentPickup.pickupIndex);
            v.OnChestOpenedServer(pd != null && pd.itemTier == ItemTier.Tier3);
        }
    }
}
