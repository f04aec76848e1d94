using System.Collections.Generic;
using System.IO;
using PhainonMod.Components;
using R2API;
using RoR2;
using RoR2.Audio;
using UnityEngine;

namespace PhainonMod.Visuals
{
    /// <summary>A precomputed camera shot: a transform and FOV sampled at a fixed step over a clip window,
    /// relative to the anchor (<see cref="CameraAnchor.GroundStart"/> or <see cref="CameraAnchor.Rig"/>);
    /// <see cref="Sample"/> interpolates between frames.</summary>
    internal sealed class CameraTrack
    {
        internal string name;
        internal float start;       // clip-relative seconds of frame 0
        internal float dt;          // seconds per frame
        internal CameraAnchor anchor;
        internal Vector3[] positions;
        internal Quaternion[] rotations;
        internal float[] fovs;

        /// <summary>
        /// Needs at least one frame. For example, start 0.5, dt 1/30 and 31 frames give an End of
        /// 1.5 s; a single frame gives End == start.
        /// </summary>
        internal float End => start + dt * (positions.Length - 1);

        /// <summary>Sample the shot at a clip time; positions and FOV lerp linearly, rotations slerp.
        /// Times outside the window clamp to the first/last frame.</summary>
        internal void Sample(float clipTime, out Vector3 position, out Quaternion rotation, out float fov)
        {
            int last = positions.Length - 1;
            // Frame-space position, clamped to [0, last]. dt must be positive; Parse enforces this
            // for loaded tracks.
            float f = Mathf.Clamp((clipTime - start) / dt, 0f, last);
            // i is capped at last - 1 so that j = i + 1 stays in range. For example, with last 10:
            // f 10 gives i 9, j 10, u 1, and f 3.4 gives i 3, j 4, u 0.4. A one-frame track gives
            // i = j = 0.
            int i = Mathf.Min((int)f, Mathf.Max(0, last - 1));
            int j = Mathf.Min(i + 1, last);
            float u = f - i;
            // u always lies in [0, 1] by the construction above, so the unclamped variants never
            // extrapolate.
            position = Vector3.LerpUnclamped(positions[i], positions[j], u);
            rotation = Quaternion.SlerpUnclamped(rotations[i], rotations[j], u);
            fov = Mathf.LerpUnclamped(fovs[i], fovs[j], u);
        }
    }

    /// <summary>
    /// Loader for phainon_cameras.json (tools/anim/camtrack.py export). The cinematics ride these
    /// precomputed tracks. Without the file — or on any parse error — nothing loads and the cinematics
    /// keep the normal camera.
    /// </summary>
    internal static class CameraTracks
    {
        internal const string FileName = "phainon_cameras.json";

        internal const string TransformClose = "TransformClose";
        internal const string TransformOrbit = "TransformOrbit";
        internal const string TransformHero = "TransformHero";
        internal const string FinalHitGround = "FinalHitGround";
        internal const string FinalHitClose = "FinalHitClose";
        internal const string FormEndFront = "FormEndFront";

        /// <summary>Authored sampling interval (30 Hz).</summary>
        private const float AuthoredStep = 1f / 30f;

        /// <summary>
        /// Ordinal comparer: track names are case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, CameraTrack> tracks =
            new Dictionary<string, CameraTrack>(System.StringComparer.Ordinal);

        internal static bool Loaded => tracks.Count > 0;
        internal static IEnumerable<CameraTrack> All => tracks.Values;

        internal static bool TryGet(string name, out CameraTrack track)
        {
            track = null;
            return name != null && tracks.TryGetValue(name, out track);
        }

        internal static void Load()
        {
            // Cleared first so that a reload never mixes old and new tracks.
            tracks.Clear();
            // A null plugin directory falls back to the bare file name, resolved against the
            // working directory.
            string path = System.IO.Path.Combine(PhainonMod.Modules.Asset.pluginDirectory ?? "", FileName);
            if (!System.IO.File.Exists(path))
            {
                Log.Info("Asset: no phainon_cameras.json; the transform and Final Hit keep the normal camera (run tools/anim/camtrack.py)");
                return;
            }
            try
            {
                Parse(System.IO.File.ReadAllText(path));
                // Must run after Parse, because it builds only when Loaded. It also replaces any
                // FormEndFront track that came from the file.
                BuildFormEndFront();
                var log = new List<string>();
                foreach (var track in tracks.Values)
                    log.Add($"{track.name} {track.start:0.###}-{track.End:0.###} s ({track.positions.Length}, {track.anchor})");
                Log.Info("Asset: camera tracks " + string.Join(", ", log));
            }
            catch (System.Exception e)
            {
                // All or nothing: one bad track, or a failure in BuildFormEndFront, drops every
                // track.
                tracks.Clear();
                Log.Error($"Asset: {FileName} could not be parsed ({e.GetType().Name}: {e.Message}); the cinematics keep the normal camera");
            }
        }

        /// <summary>FormEndFront: a settle from the start pose onto the charge shot, then a constant pace to
        /// the end distance, sampled on the authored step. Anchored on the rig so it rides the final-charge
        /// lunge. Built only when other tracks loaded.</summary>
        internal static void BuildFormEndFront()
        {
            if (!Loaded) return;
            // Both times are floored, so settleSeconds is at least one step and the end is at
            // least one step later. This keeps the t / settleSeconds and alongSpeed divisions off
            // zero.
            float settleSeconds = Mathf.Max(AuthoredStep, CinematicFx.FormEndShotSettleAt);
            float endSeconds = Mathf.Max(settleSeconds + AuthoredStep, CinematicFx.FormEndShotEndAt);
            // Meters per second for the linear phase. For example, going from 3 m to 5 m over 2 s
            // gives 1 m/s.
            float alongSpeed = (CinematicFx.FormEndShotEndDistance - CinematicFx.FormEndShotDistance) / (endSeconds - settleSeconds);
            // The -0.001 absorbs float error when endSeconds is a whole number of steps. For
            // example, 2 s gives 60 + 1 = 61 frames, the last at 2.0 s.
            int count = Mathf.CeilToInt(endSeconds / AuthoredStep - 0.001f) + 1;

            var track = new CameraTrack
            {
                name = FormEndFront,
                start = 0f,
                dt = AuthoredStep,
                anchor = CameraAnchor.Rig,
                positions = new Vector3[count],
                rotations = new Quaternion[count],
                fovs = new float[count],
            };
            for (int i = 0; i < count; i++)
            {
                float t = i * AuthoredStep;
                float along, height, aim;
                if (t < settleSeconds)
                {
                    // Hermite: the held pose eases out and lands on the constant charge pace
                    // (slope alongSpeed) at the crossing.
                    float u = t / settleSeconds;
                    // Start tangent is 1.5 times the span. The end tangent alongSpeed *
                    // settleSeconds converts m/s into per-u units, so the slope matches the linear
                    // phase at the crossing.
                    along = Hermite(CinematicFx.FormEndShotStartDistance, CinematicFx.FormEndShotDistance, 1.5f, alongSpeed * settleSeconds, u);
                    // Zero tangents ease height and aim in and out.
                    height = Hermite(CinematicFx.FormEndShotStartHeight, CinematicFx.FormEndShotHeight, 0f, 0f, u);
                    aim = Hermite(CinematicFx.FormEndShotStartAim, CinematicFx.FormEndShotAim, 0f, 0f, u);
                }
                else
                {
                    // The Min caps travel at the end distance, because the last sample can land
                    // slightly past endSeconds.
                    along = CinematicFx.FormEndShotDistance + alongSpeed * Mathf.Min(t - settleSeconds, endSeconds - settleSeconds);
                    height = CinematicFx.FormEndShotHeight;
                    aim = CinematicFx.FormEndShotAim;
                }
                // Rig-local space: x is side, y is height, z is along. The camera looks at (0,
                // aim, 0) on the rig axis.
                var position = new Vector3(CinematicFx.FormEndShotSide, height, along);
                var direction = new Vector3(0f, aim, 0f) - position;
                track.positions[i] = position;
                // When the camera sits on the aim point there is no direction to look along, so
                // identity is used.
                track.rotations[i] = direction.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(direction, Vector3.up) : Quaternion.identity;
                track.fovs[i] = CinematicFx.FormEndShotFov;
            }
            tracks[FormEndFront] = track;
        }

        /// <summary>Cubic Hermite from p0 to p1 at u in [0, 1]; the start tangent is m0 times the span
        /// (p1 - p0), the end tangent is m1.</summary>
        private static float Hermite(float p0, float p1, float m0, float m1, float u)
        {
            float u2 = u * u, u3 = u2 * u;
            // u = 0 gives p0 and u = 1 gives p1. m0 is scaled by the span, while m1 is used as
            // given.
            return (2f * u3 - 3f * u2 + 1f) * p0 + (u3 - 2f * u2 + u) * m0 * (p1 - p0)
                   + (-2f * u3 + 3f * u2) * p1 + (u3 - u2) * m1;
        }

        private static void Parse(string json)
        {
            var root = ClipData.MiniJson.Parse(json) as Dictionary<string, object>;
            // The root must be an object holding a "tracks" object. Anything else throws, and Load
            // catches it.
            if (!(root != null && root.TryGetValue("tracks", out var raw) && raw is Dictionary<string, object> entries))
                throw new System.FormatException("expected {\"tracks\": {...}}");
            foreach (var pair in entries)
            {
                var entry = pair.Value as Dictionary<string, object>;
                // A track without frames fails the whole file, not just that track.
                if (entry == null || !entry.TryGetValue("frames", out var rawFrames) || !(rawFrames is List<object> frames) || frames.Count == 0)
                    throw new System.FormatException($"track {pair.Key}: no frames");
                var track = new CameraTrack
                {
                    name = pair.Key,
                    start = Number(entry, "start"),
                    dt = Number(entry, "dt"),
                    anchor = entry.TryGetValue("anchor", out var rawAnchor) && (rawAnchor as string) == "ground"
                        ? CameraAnchor.GroundStart
                        : CameraAnchor.Rig,
                    positions = new Vector3[frames.Count],
                    rotations = new Quaternion[frames.Count],
                    fovs = new float[frames.Count],
                };
                // The negated test also rejects NaN. A zero dt would divide by zero in Sample.
                if (!(track.dt > 0f)) throw new System.FormatException($"track {pair.Key}: dt {track.dt}");
                for (int i = 0; i < frames.Count; i++)
                {
                    // Columns past the eighth are ignored.
                    if (!(frames[i] is List<object> row) || row.Count < 8)
                        throw new System.FormatException($"track {pair.Key}: frame {i} is not [x, y, z, qx, qy, qz, qw, fov]");
                    track.positions[i] = new Vector3(F(row[0]), F(row[1]), F(row[2]));
                    // Normalized so the slerp in Sample works on unit quaternions.
                    track.rotations[i] = Quaternion.Normalize(new Quaternion(F(row[3]), F(row[4]), F(row[5]), F(row[6])));
                    track.fovs[i] = F(row[7]);
                }
                tracks[pair.Key] = track;
            }
        }

        private static float Number(Dictionary<string, object> entry, string key)
        {
            // Only a boxed double passes; any other value type throws.
            return entry.TryGetValue(key, out var v) && v is double d
                ? (float)d
                : throw new System.FormatException($"no number '{key}'");
        }

        private static float F(object value)
        {
            return value is double d ? (float)d : throw new System.FormatException($"not a number: {value}");
        }
    }
}
