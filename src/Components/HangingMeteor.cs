using PhainonMod.Content;
using PhainonMod.SkillStates.Khaslana;
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    // Stardeath's hanging meteor: it grows while hanging over the impact point, then drops onto it. At the landing it
    // flashes the screen, shakes the camera, switches its light off and hides. If the owner's channel is cut first,
    // it shrinks away instead, without flash, light or shake.
    public class HangingMeteor : MonoBehaviour
    {
        // Peak of the impact flash, from the config (1 when the config is not bound).
        internal static float FlashPeak => Modules.Config.stardeathWhiteout != null ? Mathf.Clamp01(Modules.Config.stardeathWhiteout.Value) : 1f;

        /// <summary>
        /// Reapplied on every enable, because a pooled instance may have had its light switched off
        /// at impact.
        /// </summary>
        internal static float LightIntensity = 8f;
        // Screen flash timing and colour at the landing.
        internal static float FlashLead = 0.15f; // s
        internal static float FlashHold = 0.12f; // s
        internal static float FlashFade = 0.9f; // s
        internal static Color FlashColor = new Color(0.75f, 0.535f, 0.22f, 1f);
        // Camera shake at the landing, over ShakeRadiusFactor times the rock radius.
        internal static float ShakeAmplitude = 6f;
        internal static float ShakeFrequency = 12f;
        internal static float ShakeDuration = 1f;
        internal static float ShakeRadiusFactor = 2.5f;

        // Times in seconds.
        public float rockRadius = 189f;
        public float defaultHangBottom = 80f; // bottom's height over the impact when the effect data gives none
        public float hangTime = 1.2f;
        public float dropTime = 1f;
        public float startScale = 0.15f;
        public float spinSpeed = 12f; // deg/s about world up
        public float bobAmplitude = 1.5f; // m
        public float bobPeriod = 2.2f;
        // Time the rock takes to shrink to nothing after a cut.
        public float cutShrinkTime = 0.3f;
        public float impactTail = 0.5f; // time the hidden object lives on after the impact

        private Vector3 impact;
        private Quaternion baseRotation;
        private float baseScale = 1f; // the transform's scale at enable, replaced by the effect data's scale once read
        private float hang;
        private float drop;
        private float hangBottom;
        private float stopBottom;
        private float time;
        private bool dataRead;
        private CharacterBody owner;
        private bool hasOwner;
        private bool cut;
        private float cutAt;
        private float cutFromScale; // the scale at the cut, shrunk from there to 0
        private bool flashed;
        private bool impacted;
        private bool inEnable;
        private Light ownLight;
        private float lightRange;

        internal bool Live => dataRead && !cut && !impacted;
        // The rock's radius at its current size.
        internal float RockRadiusNow => rockRadius * transform.localScale.x;

        private void Awake()
        {
            ownLight = GetComponentInChildren<Light>(true);
            lightRange = ownLight ? ownLight.range : 0f;
        }

        private void OnEnable()
        {
            // Pooled reuse: reset to defaults, then take the effect data if it is already there.
            impact = transform.position;
            baseRotation = transform.rotation;
            // A zero scale falls back to 1, since Apply divides the spin speed by baseScale.
            baseScale = transform.localScale.x > 0f ? transform.localScale.x : 1f;
            hang = hangTime;
            drop = dropTime;
            hangBottom = defaultHangBottom;
            stopBottom = 0f;
            owner = null;
            hasOwner = false;
            cut = false;
            flashed = false;
            impacted = false;
            dataRead = false;
            time = 0f;
            if (ownLight)
            {
                ownLight.intensity = LightIntensity;
                ownLight.enabled = true;
            }
            // InEnable only tells the log whether the data came at enable or later.
            inEnable = true;
            ReadData();
            inEnable = false;
            // With the defaults the object lives 1.2 + 1 + 0.5 = 2.7 s.
            SetTimer(hang + drop + impactTail);
            Apply();
        }

        // Reads the effect data; returns false while there is none yet, so the first update tries again.
        private bool ReadData()
        {
            var effect = GetComponent<EffectComponent>();
            if (!effect || effect.effectData == null) return false;
            var data = effect.effectData;
            dataRead = true;
            impact = data.origin;
            baseRotation = data.rotation;
            // A value of 0 or less falls back to the field default.
            hang = data.genericFloat > 0f ? data.genericFloat : hangTime; // hang duration in seconds
            // For example, genericUInt 1500 gives a 1.5 s drop, and 0 falls back to dropTime.
            drop = data.genericUInt > 0u ? data.genericUInt / 1000f : dropTime; // drop duration in ms
            if (effect.applyScale && data.scale > 0f) baseScale = data.scale;
            if (data.genericBool)
            {
                // The bottoms come from start.x and start.y only when genericBool is set;
                // otherwise the defaults stand.
                hangBottom = Mathf.Max(0f, data.start.x);
                stopBottom = Mathf.Clamp(data.start.y, 0f, hangBottom); // stopBottom can never cross the hang's own bottom
            }
            var source = data.ResolveNetworkedObjectReference();
            owner = source ? source.GetComponent<CharacterBody>() : null;
            // HasOwner keeps an ownerless meteor from counting as cut at once, while an owner
            // destroyed later still counts as a cut.
            hasOwner = owner;
            Log.Trace($"Stardeath ball: over {impact:F0} ({(inEnable ? "data at enable: a pooled reuse" : "data after enable: a new instance")}), rock radius {rockRadius * baseScale:0} m, bottom +{hangBottom:0} -> +{stopBottom:0} m");
            return true;
        }

        private void SetTimer(float duration)
        {
            var timer = GetComponent<DestroyOnTimer>();
            if (timer) timer.SetDuration(duration);
        }

        private void Update()
        {
            // When the data arrives late, the timer is reset to the data's durations. The time
            // counted so far is kept.
            if (!dataRead && ReadData()) SetTimer(hang + drop + impactTail);
            time += Time.deltaTime;
            // The cut: the owner's channel ended before the landing, so the rock shrinks away from wherever it hung.
            if (!cut && !impacted && hasOwner && IsCut())
            {
                cut = true;
                cutAt = time;
                // The shrink starts from the size at this moment, so there is no jump.
                cutFromScale = CurrentScale();
                var timer = GetComponent<DestroyOnTimer>();
                // The destroy is moved to the end of the shrink.
                if (timer) timer.SetDuration(timer.GetAge() + cutShrinkTime);
                Log.Trace($"Stardeath ball: channel cut at {time:0.##} s (hang {hang:0.##} s), shrinking away");
            }
            var anchor = hang + drop;
            // The flash starts FlashLead before the landing.
            if (!cut && !flashed && time >= anchor - FlashLead)
            {
                flashed = true;
                // Lead is the time left to the landing, or 0 when the frame has already passed the
                // flash start. For example, anchor 2.2 and time 2.1 give 0.1.
                var lead = Mathf.Max(0f, anchor - time);
                var peak = FlashPeak;
                // A peak of 0 from the config skips the flash.
                if (peak > 0f)
                {
                    var overlays = ScreenFlash.Play(FlashColor, peak, lead, FlashHold, FlashFade);
                    Log.Trace($"Stardeath ball: white-out on {overlays} camera(s) ({lead:0.##} s in, peak {peak:0.##})");
                }
                else Log.Trace("Stardeath ball: white-out off (config [Effects] Stardeath White-out 0)");
            }
            // The impact: shake, light off, and the rock hides.
            if (!cut && !impacted && time >= anchor)
            {
                impacted = true;
                // With the defaults, a 189 m radius times 2.5 shakes out to 472.5 m.
                var radius = rockRadius * baseScale;
                RoR2.ShakeEmitter.CreateSimpleShakeEmitter(impact, new Wave { amplitude = ShakeAmplitude, frequency = ShakeFrequency },
                    ShakeDuration, radius * ShakeRadiusFactor, true);
                if (ownLight) ownLight.enabled = false;
                Log.Trace($"Stardeath ball: impact at {time:0.##} s, rock radius {radius:0} m, bottom +{stopBottom:0} m; hidden, shake " +
                    $"{ShakeAmplitude:0.#} over {radius * ShakeRadiusFactor:0} m");
            }
            Apply();
        }

        // The channel is cut when the owner is gone, dead or no longer Khaslana, when the Form machine is in the final hit,
        // or, during the hang, when no state machine runs the Verdict.
        private bool IsCut()
        {
            if (!owner || (owner.healthComponent && !owner.healthComponent.alive) ||
                !PhainonContent.IsKhaslana(owner)) return true;
            var form = EntityStateMachine.FindByCustomName(owner.gameObject, "Form");
            if (form && form.state is KhaslanaFinalHit) return true;
            // Only during the hang must some state machine be running the Verdict. After it, only
            // the checks above cut.
            if (time < hang)
            {
                var slots = owner.gameObject.GetComponents<EntityStateMachine>();
                for (int i = 0; i < slots.Length; i++)
                    if (slots[i].state is StardeathVerdict) return false;
                return true;
            }
            return false;
        }

        // The current scale factor: shrinking from the cut scale to 0 after a cut, otherwise the hang's growth.
        private float CurrentScale()
        {
            if (cut)
            {
                // A shrink time of 0 drops the scale to 0 at once.
                var shrink = cutShrinkTime > 0f ? Mathf.Clamp01((time - cutAt) / cutShrinkTime) : 1f;
                return cutFromScale * (1f - shrink);
            }
            Centre(time, hang, drop, hangBottom, stopBottom, rockRadius * baseScale, startScale, out var scale);
            return scale;
        }

        // The centre's height over the impact at the given time, and the scale factor at that time.
        internal static float Centre(float time, float hang, float drop, float hangBottom, float stopBottom, float fullRadius, float startScale, out float scale)
        {
            // Hang: the scale eases out from startScale to 1, the bottom held at hangBottom.
            if (hang > 0f && time < hang)
            {
                var f = time / hang;
                // This is an ease-out. For example, halfway through the hang the eased value is
                // 0.75, giving a scale of 0.7875 from 0.15.
                scale = Mathf.Lerp(startScale, 1f, 1f - (1f - f) * (1f - f));
                // Adding the scaled radius keeps the rock's bottom at hangBottom while it grows.
                // For example, 80 + 189 × 0.7875 ≈ 228.8 m.
                return hangBottom + fullRadius * scale;
            }
            scale = 1f;
            // Drop: eased in from hangBottom down to stopBottom.
            var raw = drop > 0f ? Mathf.Clamp01((time - hang) / drop) : 1f;
            // This is an ease-in. Half the drop time covers a quarter of the distance.
            var eased = raw * raw;
            // At the end the bottom rests at stopBottom. With stopBottom 0 it touches the impact
            // point.
            return Mathf.Lerp(hangBottom, stopBottom, eased) + fullRadius;
        }

        // Applies scale, light range, spin and, unless cut, the height with its bob.
        private void Apply()
        {
            if (impacted)
            {
                // A zero scale hides the rock. The object stays until DestroyOnTimer ends it.
                transform.localScale = Vector3.zero;
                return;
            }
            var scale = CurrentScale();
            transform.localScale = Vector3.one * (baseScale * scale);
            // The light's range follows the visible size.
            if (ownLight) ownLight.range = lightRange * baseScale * scale;
            var y = Centre(time, hang, drop, hangBottom, stopBottom, rockRadius * baseScale, startScale, out _);
            // A larger rock spins slower. For example, baseScale 2 gives 6 deg/s.
            transform.rotation = Quaternion.AngleAxis(spinSpeed / baseScale * time, Vector3.up) * baseRotation;
            // A cut rock keeps its position; only its scale changes.
            if (cut) return;
            // The bob during the hang, fading out towards its end and scaled with the ball.
            if (hang > 0f && time < hang && bobPeriod > 0f)
                y += Mathf.Sin(2f * Mathf.PI * time / bobPeriod) * bobAmplitude * baseScale * (1f - time / hang);
            transform.position = impact + Vector3.up * y;
        }
    }
}
