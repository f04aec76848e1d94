// Settings and optional mods: the stand-in plug-ins of the optional mods that have one, and commands that show the mod
// settings page (RiskOfOptions) and the voice (BaseVoiceoverLib).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace PhainonExample
{
    public sealed partial class Host
    {
        // The optional mods' plug-in classes, loaded like BepInEx loads a plug-in when their flag lists them.
        static readonly Type[] StandInMods =
        {
            typeof(AncientScepter.AncientScepterMain), typeof(BazaarIsMyHaven.BazaarIsMyHavenPlugin), typeof(EnemiesReturns.EnemiesReturnsPlugin),
            typeof(HunkMod.HunkPlugin), typeof(RiskOfRuinaMod.RiskOfRuinaPlugin), typeof(FRCSharp.ForgottenRelicsPlugin), typeof(MSU.MSUPlugin),
        };

        // Whether the optional mod of that flag is loaded (listed, with a live plug-in), as the plug-in's compat code asks.
        static bool ModLoaded(string flag)
        {
            bool loaded = BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(OptionalMods[flag], out PluginInfo info) && info.Instance;
            if (!loaded) Console.WriteLine(flag + ": not loaded");
            return loaded;
        }

        static partial void LoadStandInMod(PluginInfo info, string folder)
        {
            Type type = StandInMods.FirstOrDefault(t => t.GetCustomAttribute<BepInPlugin>().GUID == info.Metadata.GUID);
            if (type == null) return;
            info.Location = type.Assembly.Location;
            BaseUnityPlugin.StandInNext(info, new ConfigFile(Path.Combine(folder, "config", info.Metadata.GUID + ".cfg"), true));
            new GameObject(info.Metadata.Name).AddComponent(type);
        }

        // `options`: the mod settings page (RiskOfOptions), per mod its icon and options with their values.
        void Command_options(string[] words)
        {
            foreach (var mod in RiskOfOptions.ModSettingsManager.StandInOptions.GroupBy(o => o.ModGuid))
            {
                RiskOfOptions.ModSettingsManager.StandInIcons.TryGetValue(mod.Key, out Sprite icon);
                Console.WriteLine($"options {mod.Key}: {mod.Count()} option(s), icon {(icon ? icon.name : "none")}");
                foreach (var option in mod)
                    Console.WriteLine($"option [{option.Category}] {option.Name} = {option.ConfigEntry.BoxedValue} ({option.GetType().Name})");
            }
            if (RiskOfOptions.ModSettingsManager.StandInOptions.Count == 0) Console.WriteLine("options: none");
        }

        // `voice [lobby]`: the voice volume and the voice lines posted so far; `lobby` first picks Phainon in the character
        // select, which runs the registered voiceovers' lobby actions on his display.
        void Command_voice(string[] words)
        {
            if (words.Length > 1 && words[1] == "lobby")
            {
                SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.bodyPrefab && s.bodyPrefab.name == "PhainonBody");
                var display = survivor.displayPrefab ? UnityEngine.Object.Instantiate(survivor.displayPrefab) : new GameObject("PhainonDisplay");
                foreach (var info in BaseVoiceoverLib.VoiceoverInfo.voiceoverList.Where(v => v.bodyName == "PhainonBody")) info.StandInSelect(display);
                Console.WriteLine("picked Phainon in the lobby");
            }
            Plugin.Config.TryGetEntry("Sound", "Voice Volume", out ConfigEntry<float> volume);
            Console.WriteLine($"voice volume {AkSoundEngine.StandInGetRTPCValue("Volume_PhainonVoice"):0.#} (config {volume?.Value}), voiceovers {BaseVoiceoverLib.VoiceoverInfo.voiceoverList.Count}, body voice {(Body && Body.GetComponent<BaseVoiceoverLib.BaseVoiceoverComponent>() ? "yes" : "no")}");
            var lines = AkSoundEngine.StandInPlaying.OrderBy(p => p.Key).Select(p => p.Value).Where(n => n.Contains("VO_")).ToList();
            Console.WriteLine("voice lines: " + (lines.Count > 0 ? string.Join(", ", lines) : "none"));
        }
    
        static string StateOf(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body")?.state?.GetType().Name ?? "none";

        // `team <TeamIndex>`: the target joins that team (e.g. Neutral).
        void Command_team(string[] words)
        {
            CharacterBody target = Target.GetBody();
            target.teamComponent.teamIndex = (TeamIndex)Enum.Parse(typeof(TeamIndex), words[1], true);
            Console.WriteLine($"team: {target.name} is on {target.teamComponent.teamIndex}");
        }

        // `emote`: EnemiesReturns' Arraign no-weapon emote is set as the target's next state; prints the state it is in a frame later.
        void Command_emote(string[] words)
        {
            if (!ModLoaded("enemiesreturns")) return;
            CharacterBody target = Target.GetBody();
            EntityStateMachine.FindByCustomName(target.gameObject, "Body").SetNextState(new EnemiesReturns.ModdedEntityStates.Judgement.Arraign.Phase1.SomebodyGettingFucked());
            Tick(1);
            Console.WriteLine($"emote: {target.name} state {StateOf(target)}");
        }

        // `lock [player|target] [seconds]`: Risk of Ruina's Lock on the body; prints its state and its model's overlays a frame later.
        void Command_lock(string[] words)
        {
            if (!ModLoaded("ruina")) return;
            CharacterBody body = words.Length > 1 && words[1] == "target" ? Target.GetBody() : Body;
            RiskOfRuinaMod.RiskOfRuinaPlugin.Lock(body, words.Length > 2 ? Number(words[2]) : 3f);
            Tick(1);
            CharacterModel model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            var overlays = model.temporaryOverlays.Select(o => o.originalMaterial ? o.originalMaterial.name : "none").ToList();
            Console.WriteLine($"lock: {body.name} state {StateOf(body)}, overlays: {(overlays.Count > 0 ? string.Join(", ", overlays) : "none")}");
        }

        // `shrine [begin]`: a Forgotten Relics Shrine of Tar at the player's feet, which he tries to use (or, with `begin`, whose purchase
        // he begins straight, as another path would, past its interactability); prints what it offers him and his Essence of Tar.
        void Command_shrine(string[] words)
        {
            if (!ModLoaded("relics")) return;
            var shrine = new GameObject("ShrineOfTar");
            shrine.transform.position = Body.transform.position;
            var purchase = shrine.AddComponent<PurchaseInteraction>();
            shrine.AddComponent<FRCSharp.ShrineOfTarComponent>();
            Tick(1);
            Interactor interactor = Body.GetComponent<Interactor>();
            Interactability offer = purchase.GetInteractability(interactor);
            if (words.Length > 1 && words[1] == "begin") purchase.OnInteractionBegin(interactor);
            else interactor.AttemptInteraction(shrine);
            Tick(1);
            Console.WriteLine($"shrine: {offer} to {Body.name}; {EssenceCounts(Player)}");
        }

        static string EssenceCounts(CharacterMaster master) =>
            $"EssenceOfTar x{master.inventory.GetItemCountTotal(FRCSharp.VF2ContentPackProvider.essenceOfTarDef)}, "
            + $"TarCorruptionHidden x{master.inventory.GetItemCountTotal(FRCSharp.VF2ContentPackProvider.tarCorruptionHiddenDef)}, "
            + $"controller {(master.GetComponent<FRCSharp.EssenceOfTarController>() ? "yes" : "no")}";

        // `tar [grant|target]`: a Forgotten Relics Tar Essence orb reaches the player (or the target), or, with `grant`, the essence is
        // given to the player as the shrine gives it; prints the Essence of Tar of the one it reached.
        void Command_tar(string[] words)
        {
            if (!ModLoaded("relics")) return;
            CharacterMaster master = words.Length > 1 && words[1] == "target" ? Target : Player;
            if (words.Length > 1 && words[1] == "grant") FRCSharp.EssenceOfTarController.Grant(Player);
            else new TarEssenceOrb { target = master.GetBody().mainHurtBox }.OnArrival();
            Tick(1);
            Console.WriteLine("tar: " + EssenceCounts(master));
        }

        // `chest [red]`: a chest beside the player (a white item inside, or a red one), which he buys through his interactor.
        void Command_chest(string[] words)
        {
            ItemTier tier = words.Length > 1 && words[1] == "red" ? ItemTier.Tier3 : ItemTier.Tier1;
            ItemDef item = ItemCatalog.allItemDefs.First(d => d.tier == tier && !d.hidden && PickupCatalog.FindPickupIndex(d.itemIndex).isValid);
            var chestObject = new GameObject("Chest1");
            chestObject.transform.position = Body.transform.position + Vector3.right;
            var purchase = chestObject.AddComponent<PurchaseInteraction>();
            var chest = chestObject.AddComponent<ChestBehavior>();
            chest.currentPickup = new UniquePickup(PickupCatalog.FindPickupIndex(item.itemIndex));
            purchase.onPurchase.AddListener(_ => chest.Open());
            Tick(1);
            uint before = AkSoundEngine.StandInPlaying.Keys.DefaultIfEmpty(0u).Max();
            Body.GetComponent<Interactor>().AttemptInteraction(chestObject);
            Tick(1);
            // Network sound events are posted by their Wwise id; the catalog names them.
            var sounds = AkSoundEngine.StandInPlaying.Where(p => p.Key > before).OrderBy(p => p.Key)
                .Select(p => uint.TryParse(p.Value, out uint akId) ? NetworkSoundEventCatalog.GetEventNameFromNetworkIndex(NetworkSoundEventCatalog.FindNetworkSoundEventIndex(akId)) ?? p.Value : p.Value).ToList();
            Console.WriteLine($"chest: {Body.name} bought a chest with {item.name} ({tier}), opened {chest.isOpened}; sounds: {(sounds.Count > 0 ? string.Join(", ", sounds) : "none")}");
        }
    }
}
