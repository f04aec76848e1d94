/*
 * Server-side god mode on a body, kept on while any hold count is positive or a timed grace window
 * is open. Add and Extend create the component on demand and set godMode plus the Buddha flag;
 * Remove only decrements the count, and FixedUpdate restores both once no hold or grace remains.
 * The Buddha flag is cleared only if this component set it, and on Khaslana it is handed to the
 * swap controller. DropForRunEnd zeroes the holds and grace and restores at once.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Components
{
    // Server-only god mode held by a count of holds plus a timed grace, with a drop for run-ending kills.
    public class GodModeHold : MonoBehaviour
    {
        private int holds;
        private float graceUntil = float.NegativeInfinity;
        private bool applied;
        private bool ownsBuddha;
        private HealthComponent health;
        private CharacterBody body;

        /// <summary>
        /// graceUntil starts at negative infinity, so until Extend is called only the hold count
        /// decides this.
        /// </summary>
        internal bool Active => holds > 0 || Time.fixedTime < graceUntil;
        internal string Describe() =>
            $"holds {holds}, grace {Mathf.Max(0f, graceUntil - Time.fixedTime):0.##} s, godMode {(health ? health.godMode : false)}";
        internal static GodModeHold Get(CharacterBody body) =>
            body ? body.GetComponent<GodModeHold>() : null;
        internal static bool IsActive(CharacterBody body) =>
            Get(body) is GodModeHold h && h.Active;

        /// <summary>
        /// Off the server, or on a body without a health component, this returns null, so Add and
        /// Extend do nothing there.
        /// </summary>
        private static GodModeHold For(CharacterBody body)
        {
            if (!NetworkServer.active || !body || !body.healthComponent) return null;
            var h = body.GetComponent<GodModeHold>();
            if (!h) h = body.gameObject.AddComponent<GodModeHold>();
            h.body = body;
            h.health = body.healthComponent;
            return h;
        }

        internal static void Add(CharacterBody body)
        {
            var h = For(body);
            if (!h) return;
            h.holds++;
            h.Apply();
        }

        internal static void Remove(CharacterBody body)
        {
            var h = NetworkServer.active ? Get(body) : null;
            // The count never drops below zero, and nothing is restored here; the next FixedUpdate
            // sees Active false and restores.
            if (h && h.holds > 0) h.holds--;
        }

        internal static void Extend(CharacterBody body, float seconds)
        {
            if (seconds <= 0f) return;
            var h = For(body);
            if (!h) return;
            // The later end wins: with grace until 10 s at fixedTime 8, extending by 1 s keeps 10,
            // while extending by 5 s gives 13.
            h.graceUntil = Mathf.Max(h.graceUntil, Time.fixedTime + seconds);
            h.Apply();
        }

        // A run-ending kill clears every hold and the grace, so death takes its normal path.
        internal static void DropForRunEnd(CharacterBody body)
        {
            var h = Get(body);
            if (!h || !h.Active) return;
            Log.Info($"{body.name}: run-ending kill; god mode dropped ({h.Describe()}).");
            h.holds = 0;
            h.graceUntil = float.NegativeInfinity;
            h.Restore();
        }

        private void Apply()
        {
            if (health && !health.godMode) health.godMode = true;
            // On Khaslana the flag is handed to the swap controller instead of being set here.
            if (body && !HandBuddhaToSwap() && (body.bodyFlags & CharacterBody.BodyFlags.Buddha) == 0)
            {
                body.bodyFlags |= CharacterBody.BodyFlags.Buddha;
                ownsBuddha = true;
            }
            applied = true;
        }

        private void Restore()
        {
            if (!applied) return;
            applied = false;
            if (health) health.godMode = body && body.master && body.master.godMode; // the master's own god mode outlives the hold
            if (body && ownsBuddha && !HandBuddhaToSwap())
                body.bodyFlags &= ~CharacterBody.BodyFlags.Buddha;
            ownsBuddha = false;
        }

        private bool HandBuddhaToSwap()
        {
            var swap = body ? body.GetComponent<KhaslanaSwapController>() : null;
            if (!swap || !swap.isKhaslana) return false;
            if (ownsBuddha && swap.AdoptFlags(CharacterBody.BodyFlags.Buddha)) ownsBuddha = false;
            return true;
        }

        private void FixedUpdate()
        {
            // While active, Apply runs every tick, so godMode or Buddha cleared elsewhere is set
            // again; before the first Apply, this does nothing.
            if (!NetworkServer.active || !applied) return;
            if (Active) Apply(); else Restore();
        }
    }
}
