/*
 * Forces chosen CharacterDirection instances to face a fixed horizontal direction, or to keep
 * their current forward, by writing moveVector inside a hook on CharacterDirection.Simulate just
 * before the original runs. Set/Clear and Freeze/Unfreeze fill two static maps keyed by the
 * direction, and the hook installed by InitHooks reads them on every simulate call. While a freeze
 * lasts, it takes precedence over a stored facing.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace PhainonMod.Core
{
    // Manages Phainon's CharacterDirection.
    // - Set(dir, facing): locks moveVector to the facing each frame.
    // - Freeze(dir, seconds): drops yRotationVelocity/xRotationVelocity and locks moveVector to `forward`
    //   until the given time has passed, so the direction can't turn in the meantime.
    // A destroyed dir's entry is dropped lazily.
    internal static class FacingOverride
    {
        private static readonly Dictionary<CharacterDirection, Vector3> entries =
            new Dictionary<CharacterDirection, Vector3>();

        private static readonly Dictionary<CharacterDirection, float> frozen =
            new Dictionary<CharacterDirection, float>();

        internal static int Count => entries.Count;

        internal static void Freeze(CharacterDirection direction, float seconds)
        {
            // Unity's overloaded bool rejects a destroyed component. Calling again replaces the
            // deadline: Freeze(d, 0.5f) at time 10 holds until 10.5.
            if (direction)
                frozen[direction] = Time.time + seconds;
        }

        internal static void Unfreeze(CharacterDirection direction)
        {
            // A plain reference check, so a destroyed direction's entry can still be removed.
            if ((object)direction != null && frozen.Count > 0)
                frozen.Remove(direction);
        }

        internal static void Set(CharacterDirection direction, Vector3 facing)
        {
            if (!direction) return;
            // Example: (3, 5, 4) flattens to (3, 0, 4) and is stored as (0.6, 0, 0.8). A vector
            // shorter than 0.001 after flattening is ignored, and any earlier facing stays in
            // place.
            facing.y = 0f;
            if (facing.sqrMagnitude < 1e-6f) return;
            entries[direction] = facing.normalized;
        }

        internal static void Clear(CharacterDirection direction)
        {
            if ((object)direction != null && entries.Count > 0)
                entries.Remove(direction);
        }

        internal static bool TryGet(CharacterDirection direction, out Vector3 facing)
        {
            facing = Vector3.zero;
            return (object)direction != null && entries.TryGetValue(direction, out facing);
        }

        internal static void InitHooks()
        {
            On.RoR2.CharacterDirection.Simulate += Simulate;
        }

        private static readonly List<CharacterDirection> dead = new List<CharacterDirection>();

        private static void Simulate(On.RoR2.CharacterDirection.orig_Simulate orig, CharacterDirection self, float deltaTime)
        {
            if (entries.Count == 0 && frozen.Count == 0)
            {
                orig(self, deltaTime);
                return;
            }

            DropDestroyed();

            if (frozen.TryGetValue(self, out float thawAt))
            {
                // Feeding forward back as moveVector and zeroing both rotation velocities leaves
                // the original simulate no turn to make, and any stored facing is ignored.
                if (Time.time <= thawAt)
                {
                    self.moveVector = self.forward;
                    self.yRotationVelocity = 0f;
                    self.xRotationVelocity = 0f;
                    orig(self, deltaTime);
                    return;
                }
                // Once the deadline has passed, the freeze is dropped and the stored facing, if
                // any, applies in this same frame.
                frozen.Remove(self);
            }

            if (entries.TryGetValue(self, out Vector3 facing))
                self.moveVector = facing;

            orig(self, deltaTime);
        }

        private static void DropDestroyed()
        {
            // Destroyed keys are collected first because a dictionary can't be edited while its
            // keys are enumerated. The shared list is cleared at the end so it can be reused.
            foreach (CharacterDirection d in entries.Keys)
                if (!d) dead.Add(d);
            foreach (CharacterDirection d in frozen.Keys)
                if (!d) dead.Add(d);
            if (dead.Count == 0) return;
            foreach (CharacterDirection d in dead)
            {
                entries.Remove(d);
                frozen.Remove(d);
            }
            dead.Clear();
        }
    }
}
