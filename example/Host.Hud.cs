// The start's HUD part: the commands that show the HUD, the scoreboard and the lobby.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonExample
{
    public sealed partial class Host
    {
        /// <summary>The local user's HUD (made as the game does when a run starts, if the rig has not made it yet).</summary>
        public HUD Hud
        {
            get
            {
                // Runs at most two frames: one when the local user has no camera rig yet, and one
                // more when the rig exists but has no HUD. Each tick gives the game a frame to
                // create the missing piece. With no local user, or no rig after that frame, it
                // returns null and waits no longer.
                LocalUser user = LocalUserManager.GetFirstLocalUser();
                if (user == null) return null;
                if (!user.cameraRigController) Tick(1);
                CameraRigController rig = user.cameraRigController;
                if (rig && !rig.hud) Tick(1);
                return rig ? rig.hud : null;
            }
        }

        // hud: makes the HUD if needed, runs a frame, and prints what the mod shows on it: the gauge and the Khaslana card.
        void Command_hud(string[] words)
        {
            // Reading Hud may itself run up to two frames, so this command can advance the game by
            // up to three frames in all.
            HUD hud = Hud;
            if (!hud) { Console.WriteLine("no HUD (start a run first)"); return; }
            // One more frame runs so that the printed values come from an update that ran with the
            // HUD already in place.
            Tick(1);
            // The vanilla health bar's CanvasGroup sits on the bar's parent. With no bar, or no
            // group there, the alpha prints as 1, the same default Group uses.
            CanvasGroup vanilla = hud.healthBar ? hud.healthBar.transform.parent.GetComponent<CanvasGroup>() : null;
            Console.WriteLine($"HUD {hud.name}: {(hud.mainContainer.activeSelf ? "shown" : "hidden")}, viewing {(hud.targetBodyObject ? hud.targetBodyObject.name : "nothing")}, " +
                $"health bar alpha {(vanilla ? vanilla.alpha : 1f):0.##}");
            // Passing true includes inactive gauges, so a hidden gauge is still reported rather
            // than skipped.
            foreach (PhainonMod.Components.PhainonHudGauge gauge in hud.GetComponentsInChildren<PhainonMod.Components.PhainonHudGauge>(true))
            {
                Transform content = gauge.transform.Find("Content");
                // An Eidolon diamond counts as owned when its image uses one particular sprite
                // name. The stars and emblem pieces are counted by Lit, so their totals depend on
                // image names and alpha, not on the mod's own state.
                Console.WriteLine($"gauge under {gauge.transform.parent.name}: alpha {Group(gauge.transform):0.##}, " +
                    $"Coreflame stars lit {Lit(content, "Ring/Stars", "Active")}/12 (ring alpha {Group(content.Find("Ring")):0.##}), " +
                    $"crown alpha {Group(content.Find("Crown")):0.##} (gold {Alpha(content.Find("Crown/Active")):0.##}), " +
                    $"Scourge emblem alpha {Group(content.Find("Emblem")):0.##} pieces lit {Lit(content, "Emblem", "Lit")}/7, " +
                    $"Eidolon alpha {Group(content.Find("Eidolon")):0.##} diamonds owned {content.Find("Eidolon").GetComponentsInChildren<Image>(true).Count(i => i.sprite && i.sprite.name == "ImgTimeLineType01_1408")}/6, " +
                    $"{Text(content.Find("Label"))}, {Text(content.Find("Charge"))}");
            }
            foreach (PhainonMod.Components.KhaslanaHealthCard card in hud.GetComponentsInChildren<PhainonMod.Components.KhaslanaHealthCard>(true))
            {
                // The portrait is found by object name among all images, inactive ones included.
                // If none matches, FirstOrDefault gives null, and both the sprite and its alpha
                // then print as none and 0.
                Image portrait = card.GetComponentsInChildren<Image>(true).FirstOrDefault(i => i.name == "Portrait");
                Console.WriteLine($"Khaslana card under {card.transform.parent.name}: alpha {Group(card.transform):0.##}, " +
                    $"{(card.transform.Find("Content") && card.transform.Find("Content").gameObject.activeSelf ? "content shown" : "content inactive")}, " +
                    $"portrait {(portrait && portrait.sprite ? portrait.sprite.name : "none")} alpha {Alpha(portrait ? portrait.transform : null):0.##}, " +
                    $"stars lit {Lit(card.transform, "Content/FrontFade/Front/RingRoot/Ring/Stars", "Active")}/12, " +
                    string.Join(", ", card.GetComponentsInChildren<TextMeshProUGUI>(true).Where(t => t.name == "Countdown" || t.name == "HpText").Select(t => Text(t.transform))));
            }
            BuffDisplay buffs = hud.buffDisplay;
            Console.WriteLine("buff icons: " + (buffs && buffs.buffIcons.Count > 0 ? string.Join(", ", buffs.buffIcons.Select(i => $"{i.buffDef.name} x{i.buffCount}")) : "none"));
        }

        // scoreboard [close]: opens (or closes) the scoreboard, as holding the Info key does, runs frames, and prints the
        // conversion table shown on it: its rows' texts and colours.
        void Command_scoreboard(string[] words)
        {
            HUD hud = Hud;
            if (!hud) { Console.WriteLine("no HUD (start a run first)"); return; }
            bool open = words.Length < 2 || words[1] != "close";
            // Toggling the panel directly stands in for holding the Info key. The 30 frames that
            // follow let the strips and the mod's table build before anything is counted.
            hud.scoreboardPanel.SetActive(open);
            Tick(30);
            // Without the true flag, only active strips are counted.
            int strips = hud.scoreboardPanel.GetComponentsInChildren<ScoreboardStrip>().Length;
            Console.WriteLine($"scoreboard {(hud.scoreboardPanel.activeInHierarchy ? "open" : "closed")}: {strips} strip(s)");
            // On close, only the strip count prints; the conversion table is not listed.
            if (!open) return;
            foreach (PhainonMod.Components.ConversionTable table in hud.scoreboardPanel.GetComponentsInChildren<PhainonMod.Components.ConversionTable>(true))
            {
                Console.WriteLine($"conversion table under {table.transform.parent.name}: {(table.gameObject.activeInHierarchy ? "shown" : "hidden")}, alpha {Group(table.transform):0.##}");
                // Only enabled texts on active objects with non-empty content are printed, each
                // prefixed by its parent's name so rows can be told apart.
                foreach (TextMeshProUGUI text in table.GetComponentsInChildren<TextMeshProUGUI>())
                    if (text.enabled && !string.IsNullOrEmpty(text.text)) Console.WriteLine($"  {text.transform.parent.name}/{Text(text.transform)}");
            }
        }

        /// <summary>
        /// Both fields persist between lobby commands: the controller is made once and reused, and
        /// lobbyDisplay keeps the staged display so it is replaced only when the picked survivor
        /// changes.
        /// </summary>
        CharacterSelectController lobby;
        GameObject lobbyDisplay;

        // lobby [phainon|khaslana|<survivor>]: opens character select with Phainon picked (as the player does), or clicks one
        // of his skill pages, or picks another survivor; runs frames and prints the page buttons, the skill rows and the display.
        void Command_lobby(string[] words)
        {
            string choice = words.Length > 1 ? words[1].ToLowerInvariant() : "phainon";
            SurvivorDef phainon = SurvivorCatalog.allSurvivorDefs.First(s => s.bodyPrefab && s.bodyPrefab.name == "PhainonBody");
            // The first call always opens with Phainon, whatever was asked. Page clicks and other
            // survivors take effect only from the second call on.
            if (!lobby) { lobby = CharacterSelectController.StandInCreate(); lobby.SetSurvivor(phainon); }
            else if (choice == "phainon" || choice == "khaslana")
            {
                if (lobby.currentSurvivorDef != phainon) lobby.SetSurvivor(phainon);
                // "khaslana" clicks the Khaslana page button and "phainon" the Phainon one;
                // invoking onClick runs the same listeners a click would. If the button is
                // missing, nothing happens.
                Transform button = lobby.skillStripContainer.Find("PhainonSkillPages/" + (choice == "khaslana" ? "KhaslanaPageButton" : "PhainonPageButton"));
                if (button) button.GetComponent<MPButton>().onClick.Invoke();
            }
            else
            {
                // Matching is a case-insensitive prefix of the body prefab's name, and the first
                // survivor in catalog order wins. For example, "foo" would pick a body named
                // "FooBody".
                SurvivorDef other = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab && s.bodyPrefab.name.StartsWith(choice, StringComparison.OrdinalIgnoreCase));
                if (!other) { Console.WriteLine("no survivor " + choice); return; }
                lobby.SetSurvivor(other);
            }
            // The game puts the picked survivor's display prefab on the lobby stage.
            GameObject displayPrefab = lobby.currentSurvivorDef.displayPrefab;
            // Unity names an instance "<prefab>(Clone)", so a kept display whose name differs
            // belongs to another survivor and is destroyed. With no display prefab, nothing can
            // match, so any kept display is removed.
            if (lobbyDisplay && lobbyDisplay.name != (displayPrefab ? displayPrefab.name + "(Clone)" : "")) { UnityEngine.Object.Destroy(lobbyDisplay); lobbyDisplay = null; }
            // A new display is made only when none is kept, so repeating the same pick reuses the
            // same instance.
            if (!lobbyDisplay && displayPrefab) lobbyDisplay = UnityEngine.Object.Instantiate(displayPrefab);
            Tick(30);
            Console.WriteLine($"lobby: {lobby.currentSurvivorDef.bodyPrefab.name} picked, display {(lobbyDisplay ? lobbyDisplay.name : "none")}" +
                (lobbyDisplay ? $" (intro {(lobbyDisplay.GetComponentInChildren<PhainonMod.Components.DisplayLobbyIntro>(true) ? "on" : "none")}, combat idle {(lobbyDisplay.GetComponentInChildren<PhainonMod.Components.DisplayCombatIdle>(true) ? "on" : "none")})" : ""));
            // Page buttons print only when the pages object is active itself. A button that is not
            // interactable is reported as the current page.
            Transform pages = lobby.skillStripContainer.Find("PhainonSkillPages");
            if (pages && pages.gameObject.activeSelf)
                foreach (MPButton button in pages.GetComponentsInChildren<MPButton>())
                    Console.WriteLine($"page button {button.name}: {Text(button.transform.Find("ButtonText"))}, {(button.interactable ? "clickable" : "current page")}");
            else Console.WriteLine("no page buttons");
            foreach (RectTransform row in lobby.skillStripAllocator.elements)
                Console.WriteLine($"row {row.GetSiblingIndex()}: {row.Find("Inner/SkillDescriptionPanel/SkillName").GetComponent<TextMeshProUGUI>().text} {(row.gameObject.activeSelf ? "shown" : "hidden")}");
        }

        /// <summary>
        /// Reads only the node's own CanvasGroup, not its parents' groups. A missing node or group
        /// counts as fully opaque (1).
        /// </summary>
        static float Group(Transform node) => node && node.GetComponent<CanvasGroup>() ? node.GetComponent<CanvasGroup>().alpha : 1f;

        /// <summary>
        /// Gives 0 when the node is missing, has no Graphic, or its Graphic is disabled; otherwise
        /// it gives the renderer's alpha.
        /// </summary>
        static float Alpha(Transform node) => node && node.GetComponent<Graphic>() && node.GetComponent<Graphic>().enabled ? node.GetComponent<Graphic>().canvasRenderer.GetAlpha() : 0f;

        // How many images named `name` under `path` show at half alpha or more.
        static int Lit(Transform root, string path, string name)
        {
            // Names match by suffix, so "Active" counts an image called "StarActive". Inactive
            // objects are searched too, but an image must be enabled and at alpha 0.5 or more: 0.5
            // counts, 0.49 does not. A missing root or path gives 0.
            Transform parent = root ? root.Find(path) : null;
            return parent ? parent.GetComponentsInChildren<Image>(true).Count(i => i.name.EndsWith(name) && i.enabled && i.canvasRenderer.GetAlpha() >= 0.5f) : 0;
        }

        static string Text(Transform node)
        {
            TextMeshProUGUI text = node ? node.GetComponent<TextMeshProUGUI>() : null;
            if (!text) return "no text";
            // Printed as name, quoted text, "(off)" when the component is disabled or its object
            // inactive in the hierarchy, then its colour.
            return $"{text.name} '{text.text}'{(text.enabled && text.gameObject.activeInHierarchy ? "" : " (off)")} {Hex(text.color)}";
        }

        /// <summary>
        /// Gives eight hex digits with alpha last, so opaque white prints as "#FFFFFFFF".
        /// </summary>
        static string Hex(Color colour) => "#" + ColorUtility.ToHtmlStringRGBA(colour);
    }
}
