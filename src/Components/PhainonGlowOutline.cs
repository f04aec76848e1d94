using PhainonMod.Visuals;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace PhainonMod.Components
{
    // Reusable outline hook: any ability state can light the wielder with a timed pulse,
    // or keep the whole moveset under a steady glow, and the overlay goes off on every exit
    // path. Public so other weapon models can attach their own and drive the same overlay.
    public sealed class PhainonGlowOutline : MonoBehaviour, ILifeBehavior
    {
        // The character's signature colour
        public static readonly Color PhainonColor = PhainonEffects.PhainonGold;
        public static readonly Color KhaslanaColor = new Color(0.55f, 0.8f, 1f);
        public const float DefaultStrength = 0.65f;

        // Free-running beam pulse: a quick ease up and a slower ease down each cycle
        public const float PulseAttack = 0.2f;
        public const float PulseRelease = 0.45f;

        Highlight highlight;
        CharacterModel characterModel;
        int rendererCount;
        bool steadyOn;
        Color steadyColor;
        float steadyStrength;

        // Steady holders that follow the form's colour are recoloured by RefreshFormColour.
        // An explicit-colour SetGlow clears the flag, so such holders are not recoloured
        // behind their own back
        bool steadyFollowsForm;

        bool pulsing;
        float pulseTime;
        float pulseDuration;
        Color pulseColor;
        float pulseStrength;

        // The dead body never glows again, steady or pulsing: set on death and checked at
        // every apply.
        bool dead;

        /// <summary>
        /// The overlay shows only when the component exists, is enabled and is on.
        /// </summary>
        public bool IsOn => highlight && highlight.enabled && highlight.isOn;

        public void OnDeathStart()
        {
            // Read before switching off, so only a glow that was showing is logged.
            var was = IsOn;
            dead = true;
            steadyOn = false;
            steadyFollowsForm = false;
            pulsing = false;
            Show(false, steadyColor, 0f);
            if (was) Log.Info($"Glow: {name}: the body died: glow off");
        }

        // Attach on any CharacterBody, with the CharacterModel of its model transform; the
        // renderer list is rebuilt whenever the attached model changes
        public static PhainonGlowOutline For(CharacterBody body)
        {
            if (!body) return null;
            var modelTransform = body.modelLocator ? body.modelLocator.modelTransform : null;
            return Attach(body.gameObject, modelTransform ? modelTransform.GetComponent<CharacterModel>() : null);
        }

        public static PhainonGlowOutline For(GameObject owner)
        {
            if (!owner) return null;
            return Attach(owner, owner.GetComponentInChildren<CharacterModel>(true));
        }

        static PhainonGlowOutline Attach(GameObject owner, CharacterModel model)
        {
            var outline = owner.GetComponent<PhainonGlowOutline>();
            if (!outline) outline = owner.AddComponent<PhainonGlowOutline>();
            // A new model zeroes the renderer count so EnsureHighlight rebuilds the list; a null
            // model keeps the current one.
            if (model && outline.characterModel != model)
            {
                outline.characterModel = model;
                outline.rendererCount = 0;
            }
            return outline;
        }

        // The form's colour: blue under Khaslana, gold otherwise
        public static Color FormColor(CharacterBody body)
        {
            var swap = body ? body.GetComponent<KhaslanaSwapController>() : null;
            // With no swap controller, or any rig but Khaslana, the colour is gold.
            return swap && swap.RigShown == KhaslanaSwapController.Rig.Khaslana ? KhaslanaColor : PhainonColor;
        }

        // Steady overlay in an explicit colour; a holder whose colour the form does NOT
        // decide uses this overload.
        public void SetGlow(bool on, Color color, float strength = DefaultStrength)
        {
            steadyFollowsForm = false;
            ApplySteady(on, color, strength);
        }

        // The common case of the explicit overload above: this holder's colour is the form's.
        public void SetGlow(bool on) => SetGlowFollowingForm(on, DefaultStrength);

        public void SetGlowFollowingForm(bool on, float strength = DefaultStrength)
        {
            steadyFollowsForm = on;
            // The colour is read now; after that it changes only through RefreshFormColour.
            ApplySteady(on, FormColor(GetComponent<CharacterBody>()), strength);
        }

        // A holder whose glow is on and follows the form recolours to the form now standing
        public void RefreshFormColour()
        {
            if (steadyOn && steadyFollowsForm)
                ApplySteady(true, FormColor(GetComponent<CharacterBody>()), steadyStrength);
        }

        public static void RefreshFormColour(GameObject body)
        {
            var outline = body ? body.GetComponent<PhainonGlowOutline>() : null;
            if (outline) outline.RefreshFormColour();
        }

        // The holder for a momentary glow: none for a dead body or while the glow outline
        // option is off.
        public static PhainonGlowOutline ForMoment(CharacterBody body)
        {
            // An unbound option counts as off.
            if (!body || (body.healthComponent && !body.healthComponent.alive) ||
                PhainonMod.Modules.Config.glowOutline == null || !PhainonMod.Modules.Config.glowOutline.Value) return null;
            return For(body);
        }

        // The steady request is stored either way, so it resumes when a pulse ends.
        void ApplySteady(bool on, Color color, float strength)
        {
            // A dead body still stores the request but always stores it as off.
            if (dead) on = false;
            steadyOn = on;
            steadyColor = color;
            steadyStrength = strength;
            // During a pulse only the request is stored; Update shows it when the pulse ends.
            if (!pulsing) Show(on, color, strength);
        }

        // Timed beam overlay that free-runs and self-ends; a fresh pulse replaces the last,
        // and the steady state resumes when it finishes.
        public void Pulse(float seconds, Color color, float strength = DefaultStrength)
        {
            // A zero or negative length is ignored, which also keeps Update from dividing by zero.
            if (seconds <= 0f || dead) return;
            pulsing = true;
            pulseTime = 0f;
            pulseDuration = seconds;
            pulseColor = color;
            pulseStrength = strength;
            // Starts at strength 0; Update ramps it up.
            Show(true, color, 0f);
        }

        public void Pulse(float seconds) => Pulse(seconds, FormColor(GetComponent<CharacterBody>()));

        public string Describe() =>
            (IsOn ? "on" : "off") + (dead ? " (body dead)" : "") + (pulsing ? $" (pulse {pulseTime:0.00}/{pulseDuration:0.00} s)" : "") +
            (steadyOn ? ", steady on" + (steadyFollowsForm ? " (follows form)" : "") : ", steady off") + ", colour " +
            $"{(highlight ? highlight.CustomColor : steadyColor)}, strength {(highlight ? highlight.strength : 0f):0.###}, " +
            $"{rendererCount} renderer(s) listed, model {(characterModel ? characterModel.name : "<none>")}";

        void Update()
        {
            if (!pulsing) return;
            pulseTime += Time.deltaTime;
            // For a 2 s pulse, strength rises over 0–0.4 s, holds until 1.1 s and falls to 0 at 2
            // s; 0.55 is 1 - PulseRelease, so both halves meet at full strength.
            float progress = pulseTime / pulseDuration;
            if (progress >= 1f)
            {
                pulsing = false;
                // The stored steady request takes over once the pulse ends.
                Show(steadyOn, steadyColor, steadyStrength);
                return;
            }
            // Fast ease up to full, slower ease back down, full strength in between
            float curve = progress < PulseAttack
                ? Mathf.SmoothStep(0f, 1f, progress / PulseAttack)
                : progress > 0.55f ? Mathf.SmoothStep(0f, 1f, (1f - progress) / PulseRelease) : 1f;
            // Only the strength changes during a pulse; isOn stays on.
            if (highlight) highlight.strength = pulseStrength * curve;
        }

        // The overlay must not outlive the component
        void OnDisable()
        {
            // The steady request stays stored but is not shown again until the next SetGlow,
            // refresh or pulse.
            pulsing = false;
            if (highlight)
            {
                highlight.isOn = false;
                highlight.enabled = false;
            }
        }

        void Show(bool on, Color color, float strength)
        {
            if (!on)
            {
                if (highlight)
                {
                    highlight.isOn = false;
                    highlight.enabled = false;
                }
                return;
            }
            // Without renderers the overlay stays off, though the steady and pulse fields are
            // already set.
            if (!EnsureHighlight()) return;
            // Alpha is forced to full whatever colour the caller passes.
            color.a = 1f;
            highlight.CustomColor = color;
            highlight.highlightColor = Highlight.HighlightColor.custom;
            highlight.strength = strength;
            // Both isOn and the component itself must be on, or the overlay never appears.
            highlight.isOn = true;
            highlight.enabled = true;
        }

        // The highlight component starts disabled and off so it never draws prematurely
        bool EnsureHighlight()
        {
            if (!highlight)
            {
                highlight = gameObject.AddComponent<Highlight>();
                highlight.enabled = false;
                highlight.isOn = false;
                // Ping highlighting is off so this overlay is only ever driven from here.
                highlight.useForPingHighlight = false;
                rendererCount = 0;
            }
            // A nonzero count means the list is current; 0 forces a rebuild.
            if (rendererCount > 0) return true;
            // From the body's model when there is one, else any child CharacterModel; each
            // renderer is listed once.
            if (!characterModel)
            {
                var modelLocator = GetComponent<ModelLocator>();
                var modelTransform = modelLocator != null ? modelLocator.modelTransform : null;
                characterModel = modelTransform
                    ? modelTransform.GetComponent<CharacterModel>()
                    : GetComponentInChildren<CharacterModel>(true);
            }
            var renderers = new List<Renderer>();
            if (characterModel && characterModel.baseRendererInfos != null)
            {
                foreach (var info in characterModel.baseRendererInfos)
                    if (info.renderer && !info.ignoreOverlays && !renderers.Contains(info.renderer))
                        renderers.Add(info.renderer);
            }
            // The count stays 0, so the next Show tries again.
            if (renderers.Count == 0)
            {
                Log.Warning($"Glow: {name}: no CharacterModel renderers to outline; glow stays off");
                return false;
            }
            highlight.SetTargetRendererList(renderers);
            rendererCount = renderers.Count;
            return true;
        }
    }
}
