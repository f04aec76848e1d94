/*
 * Keeps a single shared component per skill icon that hides the icon's backdrop and its ready,
 * flash and cooldown panels while at least one gauge votes to hide. For creates it on first use
 * and records the backdrop colour and a CanvasGroup for each panel present. Vote updates the voter
 * list and drops destroyed gauges. Apply then writes alpha only when the hidden state flips.
 */
using System.Collections.Generic;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonMod.Components
{
    /// <summary>
    /// Sole owner of one skill icon's backdrop and panels, so several gauges can ask to hide them
    /// without undoing each other: they stay hidden while any gauge votes to hide them.
    /// </summary>
    internal sealed class PhainonIconFrame : MonoBehaviour
    {
        private Image backdrop;
        /// <summary>
        /// The backdrop's colour when the frame was set up. Hiding keeps its RGB at zero alpha, and
        /// showing restores it exactly.
        /// </summary>
        private Color backdropColor;
        private readonly List<CanvasGroup> groups = new List<CanvasGroup>();
        private readonly List<PhainonHudGauge> voters = new List<PhainonHudGauge>();
        private bool hidden;

        internal static PhainonIconFrame For(SkillIcon icon)
        {
            PhainonIconFrame f = icon.GetComponent<PhainonIconFrame>();
            if (!f)
            {
                f = icon.gameObject.AddComponent<PhainonIconFrame>();
                f.Init(icon);
            }
            return f;
        }

        private void Init(SkillIcon icon)
        {
            backdrop = icon.GetComponent<Image>();
            if (backdrop) backdropColor = backdrop.color;
            AddGroup(icon.isReadyPanelObject);
            AddGroup(icon.flashPanelObject);
            AddGroup(icon.cooldownRemapPanel ? icon.cooldownRemapPanel.gameObject : null);
        }

        private void AddGroup(GameObject part)
        {
            if (!part) return;
            CanvasGroup g = part.GetComponent<CanvasGroup>();
            // A CanvasGroup is added when missing, so one alpha hides the panel together with its
            // children.
            if (!g) g = part.AddComponent<CanvasGroup>();
            groups.Add(g);
        }

        internal void Vote(PhainonHudGauge gauge, bool hide)
        {
            if (hide)
            {
                if (!voters.Contains(gauge)) voters.Add(gauge);
            }
            else voters.Remove(gauge);
            // Destroyed gauges are dropped, so a gauge removed without voting to show does not
            // keep the icon hidden.
            for (int i = voters.Count - 1; i >= 0; i--) if (!voters[i]) voters.RemoveAt(i);
            Apply(voters.Count > 0);
        }

        private void Apply(bool hide)
        {
            // Writes happen only when the state changes, so repeated votes for the same state
            // touch nothing.
            if (hide == hidden) return;
            hidden = hide;
            if (backdrop)
                backdrop.color = hide ? new Color(backdropColor.r, backdropColor.g, backdropColor.b, 0f) : backdropColor;
            foreach (CanvasGroup g in groups) if (g) g.alpha = hide ? 0f : 1f;
        }

        internal string Describe() { return (hidden ? "hidden" : "shown") + " (" + voters.Count.ToString() + " vote(s), " + groups.Count.ToString() + " panel(s))"; }
    }
}
