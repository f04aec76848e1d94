// The start: does the host's part (BepInEx loads the plug-in, the game takes its content and plays) and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace PhainonExample
{
    public sealed partial class Host
    {
        public const float FrameTime = 1f / 60f;

        // The R2API modules that the plug-in names as hard dependencies, and the optional mods by flag name.
        static readonly string[] HardDependencies =
        {
            "com.bepis.r2api.content_management", "com.bepis.r2api.prefab", "com.bepis.r2api.language",
            "com.bepis.r2api.recalculatestats", "com.bepis.r2api.networking", "com.bepis.r2api.sound",
            "com.bepis.r2api.damagetype",
        };
        public static readonly Dictionary<string, string> OptionalMods = new(StringComparer.OrdinalIgnoreCase)
        {
            ["riskofoptions"] = "com.rune580.riskofoptions",
            ["voiceover"] = "com.Moffein.BaseVoiceoverLib",
            ["scepter"] = "com.DestroyedClone.AncientScepter",
            ["bazaar"] = "Def.BazaarIsMyHaven",
            ["enemiesreturns"] = "com.Viliger.EnemiesReturns",
            ["hunk"] = "com.rob.Hunk",
            ["ruina"] = "com.Almetro.UnofficialRiskOfRuina",
            ["relics"] = "PlasmaCore.ForgottenRelics",
            ["msu"] = "com.TeamMoonstorm.MSU",
        };

        public static Host Instance { get; private set; }
        public PhainonMod.PhainonPlugin Plugin { get; private set; }
        public CharacterMaster Player { get; private set; }
        public CharacterMaster Target { get; private set; }
        public CharacterBody Body => Player ? Player.GetBody() : null;

        /// <summary>Loads the plug-in once per process, as BepInEx does, then hands its content to the game.</summary>
        public static Host Load(IEnumerable<string> mods)
        {
            // A second call returns the first host unchanged, so its mods list is ignored and the
            // plug-in loads only once per process.
            if (Instance != null) return Instance;
            string folder = AppContext.BaseDirectory;
            // Hard dependencies, then the requested optional mods, are listed before the plug-in
            // is created, so its Awake finds every one of them already in Chainloader.PluginInfos.
            foreach (string guid in HardDependencies) List(guid, folder);
            foreach (string mod in mods)
            {
                // An unknown flag throws before the plug-in exists; Main calls Load outside its
                // try, so this ends the program.
                if (!OptionalMods.TryGetValue(mod, out string guid)) throw new ArgumentException("unknown mod: " + mod);
                List(guid, folder);
            }
            var info = new PluginInfo
            {
                Metadata = new BepInPlugin("com.Evlelor.PhainonMod", "PhainonMod", "1.3.4"),
                Location = Path.Combine(folder, "PhainonMod.dll"),
            };
            var config = new ConfigFile(Path.Combine(folder, "config", "com.Evlelor.PhainonMod.cfg"), true);
            // The info and config are passed through StandInNext just before the AddComponent that
            // constructs the plug-in, the same pairing LoadStandInMod uses for an optional mod's
            // class.
            BaseUnityPlugin.StandInNext(info, config);
            var host = new Host();
            var pluginObject = new GameObject("BepInEx_Manager");
            // Listed before its Awake runs, as BepInEx lists a plug-in before adding it.
            Chainloader.PluginInfos["com.Evlelor.PhainonMod"] = info;
            host.Plugin = pluginObject.AddComponent<PhainonMod.PhainonPlugin>();
            // Content is loaded only after the plug-in's Awake has run inside AddComponent, so
            // whatever it registered there is included.
            ContentManager.StandInLoadAll();
            // Instance is set only at the end, so a throw anywhere above leaves it null.
            return Instance = host;
        }

        static void List(string guid, string folder)
        {
            // An entry with the same guid is overwritten; the name is the text after the last dot,
            // e.g. "com.bepis.r2api.sound" gives "sound".
            Chainloader.PluginInfos[guid] = new PluginInfo
            {
                Metadata = new BepInPlugin(guid, guid.Substring(guid.LastIndexOf('.') + 1), "1.0.0"),
                Location = Path.Combine(folder, guid + ".dll"),
            };
            // Guids with no matching BepInPlugin GUID among StandInMods (every R2API one here)
            // make this return without loading anything.
            LoadStandInMod(Chainloader.PluginInfos[guid], folder);
        }

        // A listed mod whose stand-in has a plug-in class gets it loaded (Host.Settings.cs).
        static partial void LoadStandInMod(PluginInfo info, string folder);

        /// <summary>Runs one command line and prints what it did.</summary>
        public void Execute(string line)
        {
            // A null separator splits on any whitespace, and empty entries are dropped, so "  tick
            // 5 " gives ["tick", "5"].
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # are skipped without being
            // echoed.
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            Console.WriteLine("> " + line.Trim());
            // Only the command word is lower-cased; the arguments keep their case.
            switch (words[0].ToLowerInvariant())
            {
                // Defaults: run at 10 m, press for 1 frame, tick 1 frame, give 1. (int) truncates,
                // so "press primary 2.9" holds for 2 frames. A missing required argument throws
                // IndexOutOfRangeException, which Program's loop prints.
                case "run": StartRun(words.Length > 1 ? Number(words[1]) : 10f); break;
                case "press": Press(words[1], words.Length > 2 ? (int)Number(words[2]) : 1); break;
                case "tick": Tick(words.Length > 1 ? (int)Number(words[1]) : 1); break;
                case "give": Give(words[1], words.Length > 2 ? (int)Number(words[2]) : 1); break;
                case "hurt": Hurt(Number(words[1])); break;
                case "stage": Run.instance.StandInNextStage(); Console.WriteLine("stage " + (Run.instance.stageClearCount + 1)); break;
                case "status": Status(); break;
                default:
                    // Commands that a job needs beyond these are methods named Command_<word> in Host's other parts.
                    var more = GetType().GetMethod("Command_" + words[0].ToLowerInvariant(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    // DoNotWrapExceptions lets the command's own exception reach Program's catch,
                    // so its real type is printed rather than TargetInvocationException.
                    if (more != null) more.Invoke(this, System.Reflection.BindingFlags.DoNotWrapExceptions, null, new object[] { words }, null);
                    else Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same on every machine; "1,5" throws
        /// FormatException.
        /// </summary>
        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        void StartRun(float distance)
        {
            SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.bodyPrefab && s.bodyPrefab.name == "PhainonBody");
            Player = Run.StandInBegin(survivor);
            // The target is placed distance metres along world +z from the player's position.
            Target = Run.StandInSpawnMonster("LemurianBody", Body.transform.position + Vector3.forward * distance);
            // One frame runs after spawning so both bodies have updated once before they are
            // printed.
            Tick(1);
            Console.WriteLine($"run started: {Body.name} at {Body.transform.position}, target {Target.GetBody().name} at {distance} m");
        }

        /// <summary>
        /// Each frame advances FrameTime, so `tick 60` is one second of game time; zero or negative
        /// frames run nothing.
        /// </summary>
        public static void Tick(int frames)
        {
            for (int i = 0; i < frames; i++) UnityEngine.StandIn.Tick(FrameTime);
        }

        /// <summary>
        /// The button is down for `frames` frames and then released with one more frame so the
        /// release is processed: `press primary 3` runs 4 frames in all.
        /// </summary>
        void Press(string slot, int frames)
        {
            InputBankTest input = Body.inputBank;
            ref InputBankTest.ButtonState button = ref Button(input, slot);
            button.PushState(true);
            Tick(frames);
            button = ref Button(input, slot);
            button.PushState(false);
            Tick(1);
            Console.WriteLine($"pressed {slot} for {frames} frame(s)");
        }

        /// <summary>
        /// The button is returned by ref so PushState changes the state stored in the
        /// InputBankTest, not a copy. The slot name is matched case-insensitively, and any other
        /// name throws.
        /// </summary>
        static ref InputBankTest.ButtonState Button(InputBankTest input, string slot)
        {
            switch (slot.ToLowerInvariant())
            {
                case "primary": return ref input.skill1;
                case "secondary": return ref input.skill2;
                case "utility": return ref input.skill3;
                case "special": return ref input.skill4;
                default: throw new ArgumentException("slot is primary, secondary, utility or special");
            }
        }

        void Give(string name, int count)
        {
            ItemIndex index = ItemCatalog.FindItemIndex(name);
            if (index == ItemIndex.None) { Console.WriteLine("no item " + name); return; }
            // The message reports the total count after the gift, not only the amount given.
            Player.inventory.GiveItem(index, count);
            Console.WriteLine($"gave {count} {name} (now {Player.inventory.GetItemCount(index)})");
        }

        void Hurt(float amount)
        {
            // With no target master, the damage has no attacker; procCoefficient 1 lets on-hit
            // effects trigger at full chance.
            var info = new DamageInfo { damage = amount, attacker = Target ? Target.GetBodyObject() : null, position = Body.transform.position, procCoefficient = 1f };
            Body.healthComponent.TakeDamage(info);
            Console.WriteLine($"hurt {amount}: health {Body.healthComponent.health:0.#}/{Body.healthComponent.fullHealth:0.#}");
        }

        void Status()
        {
            CharacterBody body = Body;
            if (!body) { Console.WriteLine("no body"); return; }
            Console.WriteLine($"body {body.name} level {body.level} health {body.healthComponent.health:0.#}/{body.healthComponent.fullHealth:0.#} damage {body.damage:0.##} attack speed {body.attackSpeed:0.##} armor {body.armor:0.#} move {body.moveSpeed:0.##}");
            var buffs = new List<string>();
            // Every buff index from 0 to buffCount - 1 is checked, and only buffs with a nonzero
            // count are listed.
            for (BuffIndex b = 0; (int)b < BuffCatalog.buffCount; b++)
                if (body.GetBuffCount(b) > 0) buffs.Add($"{BuffCatalog.GetBuffDef(b).name} x{body.GetBuffCount(b)}");
            Console.WriteLine("buffs: " + (buffs.Count > 0 ? string.Join(", ", buffs) : "none"));
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>())
                Console.WriteLine($"machine {machine.customName}: {machine.state?.GetType().Name ?? "none"}");
            foreach (GenericSkill skill in body.skillLocator.allSkills)
                if (skill.skillDef) Console.WriteLine($"skill {skill.skillName ?? skill.skillDef.skillName}: {skill.skillDef.skillName} stock {skill.stock}/{skill.maxStock} cooldown {skill.cooldownRemaining:0.##}");
            var items = new List<string>();
            // Items are read from Player's inventory, so the listing needs a run started.
            for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; i++)
                if (Player.inventory.GetItemCount(i) > 0) items.Add($"{ItemCatalog.GetItemDef(i).name} x{Player.inventory.GetItemCount(i)}");
            Console.WriteLine("items: " + (items.Count > 0 ? string.Join(", ", items) : "none"));
            // "target dead" is printed both when there is no target master and when it has no
            // body.
            if (Target && Target.GetBody()) Console.WriteLine($"target {Target.GetBody().name} health {Target.GetBody().healthComponent.health:0.#}/{Target.GetBody().healthComponent.fullHealth:0.#}");
            else Console.WriteLine("target dead");
        }
    }
}
