using System.Collections.Generic;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace PhainonMod.Components
{
    // Drives the game's own camera through a choreographed CameraTrack while
    // Phainon performs.  It takes over every CameraRigController that is
    // following him LOCALLY -- the rig only follows its target on the client
    // that owns it, so remote viewers are untouched -- overriding its pivot and
    // rotation and keeping it there until the performance ends.
    //
    // A performance may name several shots; they play back to back on one
    // clip clock, and the shot in force is the last one that has started.
    // The path is laid out about the model anchor, turned with his facing,
    // with ground-anchored shots standing on the floor under him.  It is kept
    // a minimum height above that floor, lifted over ground that blocks the
    // view of him, and where a wall still stands between him and the lens the
    // near plane cuts it away or the camera is pulled in to it.
    public class CinematicCamera : MonoBehaviour, ICameraStateProvider
    {
        /// <summary>
        /// The bisection steps in NeededLift. Each one halves the lift interval.
        /// </summary>
        const int LiftSteps = 7;
        const float FacingFreeze = 0.25f;

        // Tunables.
        internal static float ExitBlend = 0.3f;
        internal static float CollisionRadius = 0.2f;
        // How far below his feet the floor probe looks, and where a virtual
        // floor is assumed when it finds nothing -- see ProbeFloor.
        internal static float GroundProbe = 40f;
        /// <summary>
        /// With GroundProbe at 40 and no floor found, the floor is assumed 20 m under his feet.
        /// </summary>
        internal static float VirtualFloorDepth = 20f;
        // Characters whose hurt boxes come within their radius plus up to
        // SightRadius (growing toward him) of the sightline fade toward
        // invisible over SightFade metres.
        internal static float SightRadius = 1.5f;
        internal static float SightFade = 1f;
        // How far past the face of a wall the near plane is set when it cuts
        // that wall away.
        internal static float ClipMargin = 0.3f;
        // The near plane only cuts a wall away when it stays this far in front
        // of his nearest renderer.
        internal static float ClipKeep = 0.15f;
        // When his model is not visible, the near plane must stay this far in
        // front of his pivot instead.
        internal static float HiddenKeepRadius = 2f;
        // How far his feet may sink below the floor last found before it is
        // probed again.
        internal static float FloorSlack = 0.25f;
        // How upright a blocking surface must be for the camera to rise over it.
        internal static float GroundNormal = 0.5f;
        // The most the camera may be lifted over blocking ground.
        internal static float MaxLift = 40f;
        // The margin added over the lowest clear height found.
        internal static float LiftMargin = 1f;
        // How fast the lift comes back down once the way clears.
        internal static float LiftFall = 0.25f;
        /// <summary>
        /// A struct, so a changed entry only takes effect once it is written back into rigs by
        /// index, as Lift does; editing the foreach copy changes nothing.
        /// </summary>
        struct EngagedRig
        {
            public CameraRigController rig;
            public bool fading;
            public bool hasPitchYaw;
            public PitchYawPair pitchYaw;
            public float nearClip;

            // The lift this rig is held at for the shot in force: it rises at
            // once and falls back smoothly.
            public float lift;
            public float liftVelocity;
            public CameraTrack liftShot;
        }

        readonly List<EngagedRig> rigs = new List<EngagedRig>();
        readonly List<CinematicGradeVolume> grades = new List<CinematicGradeVolume>();
        readonly List<CinematicGradeVolume> aberrations = new List<CinematicGradeVolume>();
        readonly List<KeyValuePair<CameraRigController, FlareBillboard>> suns = new List<KeyValuePair<CameraRigController, FlareBillboard>>();
        // The shots playing, in order, on one clip clock.
        readonly List<CameraTrack> shots = new List<CameraTrack>();
        CharacterBody body;
        bool active;
        string owner;
        bool hideHud;
        float clipFrom;
        // The rate the clip plays at.
        float rate;
        float startedAt;
        Transform anchor;                      // the model pivot the path is about
        Vector3 rigOffset;                     // the anchor's offset from the body,
                                               // in his facing's frame
        float scale = 1f;                      // the anchor's vertical scale
        Quaternion facing = Quaternion.identity;   // his facing, read once a frame

        // The yaw his facing drift is measured from.
        bool driftBased;
        float beginYaw;

        // The lowest the lens may go above the floor, and the floor itself --
        // see TrackFloor.
        float clearance;
        float floorY;
        bool floorFound;

        // The floor as the shot opened, and how often it moved since, for the log.
        float beginFloorY;
        bool beginFloorFound;
        int floorMoves;

        // Whether the near plane may cut walls away rather than pulling the
        // camera in.
        bool throughWalls;

        CharacterModel model;         // his renderers, for the near plane
        int frames;
        int pulledFrames;
        float maxPull;
        int raisedFrames;
        int liftedFrames;
        float maxLift;
        int clippedFrames;
        float maxNear;
        int clearedFrames;
        int maxCleared;

        // How far his facing swung from where it began, and where.
        float maxDrift;
        string driftAt;

        // How far the body's own yaw wandered.
        float beginBodyYaw;
        float maxBodyDrift;

        string shotLog;

        // The visual dressing: the grade, the flashes, the speed lines, the
        // aberration and the sun -- switchable apart from the camera work, and
        // cleaned up with it.
        bool effects;
        string gradeLog;
        int flashes;
        int blacks;
        int lineBursts;
        int pulses;
        Transform chest;              // the sun's target
        int sunCount;                 // how many rigs the sun was lit for

        int trackedFrame = -1;        // when the live reads above were taken

        // The camera on the body, added on first use; null when the cinematic
        // camera is off, its tracks are not loaded or no local rig follows him.
        internal static CinematicCamera For(CharacterBody body)
        {
            // Only a body a local rig follows gets the component, so on other clients nothing is
            // added.
            if (!body || !Config.cinematicCamera.Value || !CameraTracks.Loaded || !FollowedLocally(body.gameObject))
                return null;

            CinematicCamera camera = body.GetComponent<CinematicCamera>();
            if (!camera) camera = body.gameObject.AddComponent<CinematicCamera>();
            camera.body = body;
            return camera;
        }

        // Whether a rig on THIS client is following the body.
        static bool FollowedLocally(GameObject target)
        {
            foreach (CameraRigController controller in CameraRigController.readOnlyInstancesList)
            {
                if (controller && controller.target == target) return true;
            }
            return false;
        }

        // A performance names its shots in order; they play back to back.
        // `from` is where in clip time the camera begins and `clipRate` how
        // fast the clip plays.  Returns false when none of the shots is
        // loaded, so the caller can leave his camera alone.
        internal bool Play(string cinematic, Transform rig, float from, float clipRate, float minClearance, params string[] names)
        {
            // Cleared first, so a failed Play leaves no shots and GetCameraState does nothing
            // until a later Play succeeds.
            shots.Clear();
            foreach (string name in names)
            {
                if (CameraTracks.TryGet(name, out CameraTrack shot)) shots.Add(shot);
            }
            if (shots.Count == 0 || !body)
            {
                Log.Warning($"Cinematic camera: none of the shots {string.Join(", ", names)} is loaded; {cinematic} keeps the normal camera");
                if (active) Stop("its next shot is missing");
                return false;
            }

            Transform target = rig ? rig
                : body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform : body.transform;

            // A later Play while active chains onto the same performance. The counters, begin
            // floor and engaged rigs carry over, and only the clip clock restarts.
            if (!active) Begin(cinematic, target);

            anchor = target;
            // Read after the anchor is set, so the offset below uses the new anchor's facing.
            facing = LiveFacing();
            clipFrom = from;
            rate = clipRate;
            startedAt = Time.time;
            clearance = minClearance;
            // Runs before the offset is taken, so the offset is not read from a model a frame
            // behind the body.
            float lag = SnapModel(target);

            // Taken once: the camera follows his facing instead of the
            // anchor's own motion.
            rigOffset = Quaternion.Inverse(facing) * (target.position - body.transform.position);
            // The path is authored at scale 1 and multiplied by this. At scale 2 a point 3 m out
            // lands 6 m out. The 0.01 floor keeps the path from collapsing onto the root.
            scale = Mathf.Max(0.01f, target.lossyScale.y);

            shotLog += $"{(shotLog.Length > 0 ? "; " : "")}{string.Join("+", names)} from {from:0.###} x{clipRate:0.##} at scale " +
                $"{scale:0.###}, offset {rigOffset.ToString("F2")}, model lag {lag:0.##} m, feet {body.footPosition.y - floorY:0.#} m above the " +
                (floorFound ? "floor" : "virtual floor");

            // Each Play also takes in rigs that began following him since the last one.
            Engage();
            return true;
        }

        // Brings his model up to this frame's game state when the target sits
        // under it, and returns how far that moved the target.
        float SnapModel(Transform target)
        {
            ModelLocator locator = body.modelLocator;
            // Snaps only when the locator drives the model transform and the target lies under it.
            // A delta of 0 moves it to the current state without advancing time.
            if (!locator || !locator.autoUpdateModelTransform
                || !locator.modelTransform || !target.IsChildOf(locator.modelTransform))
            {
                return 0f;
            }

            Vector3 before = target.position;
            locator.UpdateModelTransform(0f);
            return (target.position - before).magnitude;
        }

        void Begin(string cinematic, Transform target)
        {
            active = true;
            owner = cinematic;
            // Read once per performance; a setting changed mid-shot applies to the next one.
            hideHud = Config.cinematicHidesHud.Value;
            // Reset only here, so the log covers the whole chained performance.
            frames = pulledFrames = raisedFrames = clearedFrames = maxCleared = clippedFrames = floorMoves = liftedFrames = 0;
            maxPull = maxNear = maxDrift = maxBodyDrift = maxLift = 0f;
            driftAt = "-";
            trackedFrame = -1;

            throughWalls = Config.cinematicSeesThroughWalls.Value;

            // The model whose renderers the near plane must not cut into.
            model = body.modelLocator && body.modelLocator.modelTransform
                ? body.modelLocator.modelTransform.GetComponent<CharacterModel>()
                : null;

            // The visual dressing.
            shotLog = "";
            effects = Config.cinematicEffects.Value;
            gradeLog = null;
            flashes = blacks = lineBursts = pulses = sunCount = 0;
            chest = CinematicFx.ModelChild(body, "Chest");
            if (effects)
            {
                // Loaded now rather than at the first cue.
                _ = CinematicFx.SpeedLines;
            }

            // The shot begins facing where the target faces, flattened onto
            // the ground; the body's direction stands in when that is unreadable.
            Vector3 aim = Vector3.ProjectOnPlane(target.forward, Vector3.up);
            // A length under 0.01 happens when the target looks straight up or down.
            if (aim.sqrMagnitude < 0.0001f && body.characterDirection)
                aim = body.characterDirection.forward;
            facing = aim.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(aim.normalized, Vector3.up) : Quaternion.identity;
            driftBased = false;

            beginBodyYaw = body.characterDirection ? body.characterDirection.yaw : 0f;

            floorY = beginFloorY = ProbeFloor(body, out floorFound);
            beginFloorFound = floorFound;
            FacingOverride.Freeze(body.characterDirection, FacingFreeze);
        }

        // His facing, from the anchor's forward flattened onto the ground; the
        // last one while that is unreadable.
        Quaternion LiveFacing()
        {
            if (anchor)
            {
                Vector3 aim = Vector3.ProjectOnPlane(anchor.forward, Vector3.up);
                if (aim.sqrMagnitude > 0.0001f)
                    return Quaternion.LookRotation(aim.normalized, Vector3.up);
            }
            return facing;
        }

        void Update()
        {
            if (!active) return;

            // Death ends the shot.
            if (body && body.healthComponent && !body.healthComponent.alive)
            {
                Stop("he died");
                return;
            }

            // Someone else may have abandoned the rig, or retargeted it.
            for (int index = rigs.Count - 1; index >= 0; index--)
            {
                EngagedRig entry = rigs[index];
                if (!entry.rig || entry.rig.target != gameObject)
                {
                    int restored = 0;
                    Release(entry, 0f, ref restored);
                    DropVolumes(grades, entry.rig);
                    DropVolumes(aberrations, entry.rig);
                    DropSun(entry.rig);
                    rigs.RemoveAt(index);
                }
            }
            if (rigs.Count == 0)
            {
                Stop("no camera follows him any more", 0f);
                return;
            }

            // His facing stays frozen while the shot plays.
            FacingOverride.Freeze(body ? body.characterDirection : null, FacingFreeze);
        }

        void OnDisable() => Stop("the body went away", 0f);

        // The shot in force at a moment of the clip: the last one whose start
        // falls at or before it.
        CameraTrack ShotAt(float clipTime)
        {
            // Assumes the shots are in order of start. Before the second shot starts, the first
            // one rules even ahead of its own start. The 1e-4 lets a start exactly at clipTime win
            // despite rounding. With starts 0, 1.2 and 3 and clipTime 2, the second shot is in
            // force.
            CameraTrack shot = shots[0];
            for (int index = 1; index < shots.Count; index++)
            {
                if (shots[index].start <= clipTime + 1e-4f) shot = shots[index];
            }
            return shot;
        }

        public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
        {
            // Returning leaves the rig's camera state untouched for this frame.
            if (!active || shots.Count == 0 || !body) return;

            // Read once a frame rather than once per rig per frame, so every
            // rig works from the same facing and floor.
            if (trackedFrame != Time.frameCount)
            {
                trackedFrame = Time.frameCount;
                facing = LiveFacing();
                // The drift baseline is the facing on the first rendered frame, not at Begin.
                // Begin clears driftBased.
                if (!driftBased)
                {
                    driftBased = true;
                    beginYaw = facing.eulerAngles.y;
                }
                TrackFloor();
            }

            // With from 0.5 and rate 1.5, two seconds in the clip is at 0.5 + 2 * 1.5 = 3.5 s.
            float clipTime = clipFrom + (Time.time - startedAt) * rate;
            CameraTrack track = ShotAt(clipTime);

            // Only for the log. The 0.05 degree step keeps driftAt from being rebuilt on every
            // tiny increase.
            float drift = Mathf.Abs(Mathf.DeltaAngle(beginYaw, facing.eulerAngles.y));
            if (drift > maxDrift + 0.05f)
            {
                maxDrift = drift;
                driftAt = $"{track.name} at clip {clipTime:0.##} s";
            }
            if (body.characterDirection)
            {
                maxBodyDrift = Mathf.Max(maxBodyDrift, Mathf.Abs(Mathf.DeltaAngle(beginBodyYaw, body.characterDirection.yaw)));
            }

            track.Sample(clipTime, out Vector3 position, out Quaternion rotation, out float fov);

            // The path is laid out about the anchor, turned with his facing;
            // a ground-anchored shot stands on the floor under him instead.
            Vector3 root = body.transform.position + facing * rigOffset;
            if (track.anchor == CameraAnchor.GroundStart)
            {
                root.y = floorY;
            }
            Vector3 eye = root + facing * (position * scale);
            Quaternion look = facing * rotation;

            // Never lower than the clearance above the floor.
            Vector3 path = eye;
            // A clearance of 0 switches the floor limit off.
            if (clearance > 0f && path.y < floorY + clearance)
            {
                path.y = floorY + clearance;
                raisedFrames++;
            }

            Vector3 pivot = body.corePosition;

            // Lifted over ground that blocks the view of him.
            float lift = Lift(cameraRigController, track, pivot, path);
            if (lift > 0f)
            {
                path.y += lift;
                liftedFrames++;
                maxLift = Mathf.Max(maxLift, lift);
            }

            // A wall still between him and the lens is cut away by the near
            // plane where that is safe, or the camera is pulled in to it.
            Vector3 fromPivot = path - pivot;
            float distance = fromPivot.magnitude;
            // Starts each frame from the rig's own near plane, so a wall cut on one frame never
            // carries into the next.
            float near = BaseNearClip(cameraRigController);
            if (distance > 0.01f)
            {
                // Cast from his core outward. A hit puts the camera where the sphere centre
                // stopped, so it stays CollisionRadius off the face.
                if (Physics.SphereCast(pivot, CollisionRadius, fromPivot / distance, out RaycastHit hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    Vector3 face = pivot + fromPivot / distance * hit.distance;
                    if (throughWalls && ClipPast(path, look * Vector3.forward, face, pivot, ref near))
                    {
                        clippedFrames++;
                        maxNear = Mathf.Max(maxNear, near);
                    }
                    else
                    {
                        maxPull = Mathf.Max(maxPull, (path - face).magnitude);
                        path = face;
                        pulledFrames++;
                    }
                }
            }

            if (cameraRigController.sceneCam)
            {
                // Written every frame, so once the wall clears the near plane is back at its base
                // value.
                cameraRigController.sceneCam.nearClipPlane = near;
                ScreenFlash.FitCanvases(cameraRigController.sceneCam);
            }

            // A camera moved off its path is turned back to the point the
            // authored shot was looking at.
            if ((path - eye).sqrMagnitude > 0.0004f)
            {
                Vector3 heading = look * Vector3.forward;
                Vector3 toAim = eye + heading * Mathf.Max(1f, Vector3.Dot(pivot - eye, heading)) - path;
                if (toAim.sqrMagnitude > 1e-4f)
                    look = Quaternion.FromToRotation(heading, toAim.normalized) * look;
            }

            frames++;

            if (suns.Count > 0) PlaceSun(cameraRigController, path);
            cameraState.position = path;
            cameraState.rotation = look;
            cameraState.fov = fov;
        }

        // The lift a rig is held at: it rises at once to what is needed and,
        // within one shot, falls back smoothly.
        float Lift(CameraRigController rig, CameraTrack track, Vector3 pivot, Vector3 eye)
        {
            // Rises to what is needed at once and, within one shot, falls back over about LiftFall
            // seconds. A new shot snaps to its own need with no carry-over. A rig not in the list
            // gets the raw need, unsmoothed.
            float needed = NeededLift(pivot, eye);
            for (int index = 0; index < rigs.Count; index++)
            {
                if (rigs[index].rig != rig) continue;

                EngagedRig entry = rigs[index];
                if (entry.liftShot != track || needed >= entry.lift)
                {
                    entry.liftShot = track;
                    entry.lift = needed;
                    entry.liftVelocity = 0f;
                }
                else
                {
                    entry.lift = Mathf.SmoothDamp(entry.lift, needed, ref entry.liftVelocity, LiftFall);
                }
                rigs[index] = entry;
                return entry.lift;
            }
            return needed;
        }

        // How far the eye must rise for the sightline to clear ground in the
        // way; 0 when nothing blocks it, when what blocks it is not ground, or
        // when even MaxLift does not clear it.
        static float NeededLift(Vector3 pivot, Vector3 eye)
        {
            // Lifts only over ground. The first thing hit must face upward with normal.y at least
            // GroundNormal, so 0.5 means within 60 degrees of level. A wall, or ground that even
            // MaxLift cannot clear, returns 0 and is left to the wall handling below.
            if (!Blocked(pivot, eye, out RaycastHit hit) || hit.normal.y < GroundNormal
                || Blocked(pivot, eye + Vector3.up * MaxLift, out _))
            {
                return 0f;
            }

            // Bisection keeps low blocked and high clear. Seven halvings of 40 m leave a step of
            // 40/128, about 0.31 m, and LiftMargin sits on top of that.
            float low = 0f;
            float high = MaxLift;
            for (int step = 0; step < LiftSteps; step++)
            {
                float middle = 0.5f * (low + high);
                if (Blocked(pivot, eye + Vector3.up * middle, out _)) low = middle;
                else high = middle;
            }
            return Mathf.Min(MaxLift, high + LiftMargin);
        }

        static bool Blocked(Vector3 pivot, Vector3 eye, out RaycastHit hit)
        {
            Vector3 toEye = eye - pivot;
            float distance = toEye.magnitude;
            hit = default;
            if (distance > 0.01f)
            {
                return Physics.SphereCast(pivot, CollisionRadius, toEye / distance, out hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            }
            return false;
        }

        // The near plane the rig had before the shot took it over.
        float BaseNearClip(CameraRigController rig)
        {
            foreach (EngagedRig entry in rigs)
            {
                // The near plane saved at engage, not the one this shot wrote since. A value of 0
                // means no scene camera was there to save from.
                if (entry.rig == rig && entry.nearClip > 0f) return entry.nearClip;
            }
            return rig.sceneCam ? rig.sceneCam.nearClipPlane : 0.1f;
        }

        // Whether the near plane can cut away the wall whose face lies at
        // `face` without cutting into him, and if so the plane it needs.
        bool ClipPast(Vector3 eye, Vector3 forward, Vector3 face, Vector3 pivot, ref float near)
        {
            // The depth of the wall face along the view, plus the cast radius and ClipMargin. A
            // face 3 m ahead needs a near plane of 3 + 0.2 + 0.3 = 3.5 m.
            float needed = Vector3.Dot(face - eye, forward) + CollisionRadius + ClipMargin;
            // The near plane already reaches past the wall, so nothing moves.
            if (needed <= near) return true;

            float keep = NearestModelDepth(eye, forward, out bool visible);
            // With no visible renderer, his pivot depth less HiddenKeepRadius is the limit
            // instead. A pivot 6 m ahead allows a near plane up to 6 - 2 - 0.15 = 3.85 m.
            if (!visible) keep = Vector3.Dot(pivot - eye, forward) - HiddenKeepRadius;
            if (needed > keep - ClipKeep) return false;

            near = needed;
            return true;
        }

        // The depth along `forward` of the nearest of his visible renderers.
        float NearestModelDepth(Vector3 eye, Vector3 forward, out bool visible)
        {
            visible = false;
            float nearest = float.PositiveInfinity;
            // A model under any invisibility counts as not visible, so the pivot limit applies.
            if (!model || model.invisibilityCount > 0) return nearest;

            CharacterModel.RendererInfo[] infos = model.baseRendererInfos;
            for (int index = 0; index < infos.Length; index++)
            {
                Renderer renderer = infos[index].renderer;
                if (!renderer || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;

                Bounds bounds = renderer.bounds;
                Vector3 extents = bounds.extents;
                // The depth of the box's nearest corner along forward: the centre depth less the
                // half-extents projected on the view. Unit extents viewed along z take 1 m off the
                // centre depth.
                float depth = Vector3.Dot(bounds.center - eye, forward)
                    - (Mathf.Abs(forward.x) * extents.x + Mathf.Abs(forward.y) * extents.y + Mathf.Abs(forward.z) * extents.z);
                nearest = Mathf.Min(nearest, depth);
                visible = true;
            }
            return nearest;
        }

        // Re-probes the floor when none was found or once he has sunk below
        // what he last stood on.
        void TrackFloor()
        {
            // Re-probes only when no floor was found or his feet sank more than FloorSlack below
            // it. Rising, as in a jump, keeps the old floor. Changes over 5 cm count as moves.
            if (floorFound && body.footPosition.y >= floorY - FloorSlack) return;

            float probed = ProbeFloor(body, out bool found);
            if (found != floorFound || Mathf.Abs(probed - floorY) > 0.05f) floorMoves++;

            floorY = probed;
            floorFound = found;
        }

        static string FloorText(bool found, float y)
        {
            return found ? $"floor {y:0.##}" : $"no floor within {GroundProbe:0} m (virtual {y:0.##})";
        }

        // The first world surface within GroundProbe below his feet.  When
        // there is none, a virtual floor VirtualFloorDepth below them is
        // assumed and found is false.
        internal static float ProbeFloor(CharacterBody body, out bool found)
        {
            Vector3 feet = body.footPosition;
            // Starts half a metre above his feet so a floor level with them is still hit. The
            // extra half metre of range keeps the reach at GroundProbe below his feet.
            Vector3 origin = feet + Vector3.up * 0.5f;

            found = Physics.Raycast(origin, Vector3.down, out RaycastHit hit, GroundProbe + 0.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            if (!found) return feet.y - VirtualFloorDepth;
            return hit.point.y;
        }

        // Every camera that is following him locally, sharing one shot.
        void Engage()
        {
            foreach (CameraRigController controller in CameraRigController.readOnlyInstancesList)
            {
                if (!controller || controller.target != gameObject || IsEngaged(controller)) continue;

                // A rig that already has another override keeps it.
                if (controller.hasOverride && !controller.IsOverrideCam(this))
                {
                    Log.Info($"Cinematic camera: {owner}: a camera already has another override; left alone");
                    continue;
                }

                // A nearClip of 0 here marks that there is nothing to restore.
                EngagedRig entry = new EngagedRig { rig = controller, fading = controller.enableFading, nearClip = controller.sceneCam ? controller.sceneCam.nearClipPlane : 0f };

                // The mode's pitch and yaw are saved so they can be put back.
                if (controller.cameraMode is RoR2.CameraModes.CameraModePlayerBasic basic
                    && basic.DebugGetInstanceData(controller) is RoR2.CameraModes.CameraModePlayerBasic.InstanceData player)
                {
                    entry.hasPitchYaw = true;
                    entry.pitchYaw = player.pitchYaw;
                }

                // The rig's own fading is saved above before it is forced on.
                controller.enableFading = true;
                // A blend of 0 cuts to the shot at once.
                controller.SetOverrideCam(this, 0f);
                rigs.Add(entry);
            }
        }

        bool IsEngaged(CameraRigController rig)
        {
            foreach (EngagedRig entry in rigs)
                if (entry.rig == rig) return true;
            return false;
        }

        internal void Stop(string why, float blend = -1f)
        {
            // Runs once. OnDisable and later calls find it inactive.
            if (!active) return;
            active = false;

            if (body) FacingOverride.Unfreeze(body.characterDirection);

            // A blend of -1 means ExitBlend. The abrupt endings pass 0.
            float lerp = blend >= 0f ? blend : ExitBlend;
            int restored = 0;
            foreach (EngagedRig entry in rigs) Release(entry, lerp, ref restored);
            int released = rigs.Count;
            rigs.Clear();
            shots.Clear();

            EndVolumes(grades, lerp);
            EndVolumes(aberrations, lerp);
            foreach (KeyValuePair<CameraRigController, FlareBillboard> beam in suns)
            {
                if (beam.Value) beam.Value.End(Mathf.Min(lerp, CinematicFx.SunFadeOut), 1f);
            }
            suns.Clear();

            string subject = body ? body.name : "<no body>";
            string floorText = FloorText(beginFloorFound, beginFloorY)
                + (floorMoves > 0 ? $", moved {floorMoves} frame(s) with him to {FloorText(floorFound, floorY)}" : "");
            string look = !effects ? "fx off"
                : $"fx: grade {gradeLog ?? "none"}, flash x{flashes}, black x{blacks}, lines x{lineBursts}, aberration x{pulses}, sun x{sunCount}";
            Log.Info($"{subject}: cinematic camera {owner}: {why}; shots {shotLog}; {frames} frames, walls cut away {clippedFrames} " +
                $"(near plane max {maxNear:0.##} m{(throughWalls ? "" : ", off")}), lifted {liftedFrames} (max {maxLift:0.##} m), " + $"pulled in {pulledFrames} (max {maxPull:0.##} m), " +
                $"raised {raisedFrames}, sightline cleared {clearedFrames} (max {maxCleared} " +
                $"character(s)); facing drift max {maxDrift:0.#} deg ({driftAt}), body yaw drift max {maxBodyDrift:0.#} deg; {floorText}; {released} camera(s), {restored} aim(s) restored, " +
                $"blend {lerp:0.##} s, HUD {(hideHud ? "hidden" : "shown")}; {look}");
        }

        // Fades every lent volume out over the given duration and forgets it.
        static void EndVolumes(List<CinematicGradeVolume> volumes, float duration)
        {
            foreach (CinematicGradeVolume volume in volumes)
                if (volume) volume.FadeTo(0f, duration, destroy: true);
            volumes.Clear();
        }

        // A rig gone from the shot (its target retargeted elsewhere) takes its
        // own lent volumes with it, at once.
        static void DropVolumes(List<CinematicGradeVolume> volumes, CameraRigController rig)
        {
            for (int index = volumes.Count - 1; index >= 0; index--)
            {
                CinematicGradeVolume volume = volumes[index];
                // Keeps the volumes of other rigs and drops this rig's and any already destroyed.
                if (volume && volume.rig != rig) continue;
                if (volume) Object.Destroy(volume.gameObject);
                volumes.RemoveAt(index);
            }
        }

        // --- The visual dressing. ---

        bool FxLive => active && effects && rigs.Count > 0;

        // A tint pulse over each rig's own viewport.
        internal void Flash(Color color, float peak, float rampIn, float hold, float fade, float intensity = 1f)
        {
            if (!FxLive) return;
            bool any = false;
            foreach (EngagedRig entry in rigs)
                any |= ScreenFlash.PlayOn(entry.rig, color, peak, rampIn, hold, fade, intensity);
            if (any)
            {
                // A flash with no channel above 0.05 counts as a black.
                if (color.maxColorComponent < 0.05f) blacks++;
                else flashes++;
            }
        }

        // Speed lines over each rig's own viewport.
        internal void SpeedLines(Color tint, float duration)
        {
            if (!FxLive) return;
            bool any = false;
            foreach (EngagedRig entry in rigs)
                any |= CinematicSpeedLines.Play(entry.rig, tint, duration, CinematicFx.LinesHdr);
            if (any) lineBursts++;
        }

        // Lends each rig a camera volume carrying the look's profile, reusing
        // the one it already has, and fades it in.
        internal void Grade(CinematicLook look, float fadeIn)
        {
            if (!FxLive) return;
            PostProcessProfile profile = CinematicFx.Profile(look);
            foreach (EngagedRig entry in rigs)
            {
                CinematicGradeVolume volume = VolumeFor(grades, entry.rig);
                if (!volume)
                {
                    volume = CinematicGradeVolume.Create(entry.rig, profile, $"PhainonCinematicGrade ({look})");
                    // A rig whose volume could not be made is skipped and tried again at the next
                    // Grade.
                    if (!volume) continue;
                    grades.Add(volume);
                }
                volume.SetProfile(profile);
                volume.FadeTo(1f, fadeIn, destroy: false);
            }
            string name = look.ToString().ToLowerInvariant();
            gradeLog = gradeLog == null ? name : $"{gradeLog}+{name}";
        }

        internal void GradeOut(float duration)
        {
            if (!FxLive) return;
            foreach (CinematicGradeVolume volume in grades)
                if (volume) volume.FadeTo(0f, duration, destroy: false);
            if (gradeLog != null) gradeLog += " (out)";
        }

        internal void Aberration(float intensity, float duration)
        {
            if (!FxLive) return;
            PostProcessProfile profile = CinematicFx.AberrationProfile;
            bool any = false;
            foreach (EngagedRig entry in rigs)
            {
                CinematicGradeVolume volume = VolumeFor(aberrations, entry.rig);
                if (!volume)
                {
                    volume = CinematicGradeVolume.Create(entry.rig, profile, "PhainonCinematicAberration");
                    if (!volume) continue;
                    aberrations.Add(volume);
                }
                volume.Pulse(intensity, duration);
                any = true;
            }
            if (any) pulses++;
        }

        // A flare of light for each rig, at his chest (or his core).
        internal void HeroSun()
        {
            // Lit once per performance. If a spawn fails, the rigs already given a flare keep
            // theirs.
            if (!FxLive || suns.Count > 0) return;
            foreach (EngagedRig entry in rigs)
            {
                Vector3 center = chest ? chest.position : body.corePosition;
                FlareBillboard flare = FlareBillboard.Spawn("PhainonHeroSun", CinematicFx.GoldFlare,
                    CinematicFx.SunTint, center, CinematicFx.SunSize, CinematicFx.SunSpin,
                    Color.black, 0f);
                if (!flare) return;
                flare.FadeIn(CinematicFx.SunFadeIn);
                suns.Add(new KeyValuePair<CameraRigController, FlareBillboard>(entry.rig, flare));
                sunCount++;
            }
        }

        // Keeps a rig's flare behind him as seen from that rig's camera.
        void PlaceSun(CameraRigController rig, Vector3 cameraPosition)
        {
            foreach (KeyValuePair<CameraRigController, FlareBillboard> beam in suns)
            {
                if (beam.Key != rig || !beam.Value) continue;
                Vector3 center = chest ? chest.position : body.corePosition;
                Vector3 away = center - cameraPosition;
                beam.Value.transform.position = center + (away.sqrMagnitude > 1e-4f ? away.normalized : Vector3.forward) * CinematicFx.SunBehind;
            }
        }

        void DropSun(CameraRigController rig)
        {
            for (int index = suns.Count - 1; index >= 0; index--)
            {
                // Drops this rig's flares and any already destroyed.
                if (suns[index].Key != rig && suns[index].Value) continue;
                if (suns[index].Value) Object.Destroy(suns[index].Value.gameObject);
                suns.RemoveAt(index);
            }
        }

        static CinematicGradeVolume VolumeFor(List<CinematicGradeVolume> volumes, CameraRigController rig)
        {
            foreach (CinematicGradeVolume volume in volumes)
                if (volume && volume.rig == rig) return volume;
            return null;
        }

        // Hands a rig back as it was found: its fading and near plane, and --
        // while our override is still the one in force -- the override and
        // the mode's pitch and yaw.
        void Release(EngagedRig entry, float lerp, ref int restored)
        {
            CameraRigController rig = entry.rig;
            if (!rig) return;

            rig.enableFading = entry.fading;

            if (rig.sceneCam && entry.nearClip > 0f)
            {
                rig.sceneCam.nearClipPlane = entry.nearClip;
                ScreenFlash.FitCanvases(rig.sceneCam);
            }

            // Only while our override is still the one in force.
            if (!rig.IsOverrideCam(this)) return;

            rig.SetOverrideCam(null, lerp);

            // The mode's own pitch and yaw belong to whoever we displaced.
            if (entry.hasPitchYaw && rig.cameraMode is RoR2.CameraModes.CameraModePlayerBasic basic
                && basic.DebugGetInstanceData(rig) is RoR2.CameraModes.CameraModePlayerBasic.InstanceData player)
            {
                player.pitchYaw = entry.pitchYaw;
                restored++;
            }
        }

        // Sightline clearing runs after the game's own obstructor pass.
        internal static void InitHooks()
        {
            On.RoR2.CharacterModel.RefreshObstructorsForCamera += RefreshObstructorsForCamera;
        }

        static void RefreshObstructorsForCamera(On.RoR2.CharacterModel.orig_RefreshObstructorsForCamera orig, CameraRigController cameraRigController)
        {
            // Runs after the game's pass, and the fades take the minimum with its value. Whichever
            // fades a character more wins, and his own model is forced back to 1 last.
            orig(cameraRigController);
            if (!cameraRigController) return;

            if (cameraRigController.overrideCam is not CinematicCamera cinematic || !cinematic || !cinematic.active || !cinematic.body) return;

            cinematic.ClearSightline(cameraRigController);
        }

        // Fades the characters standing in the line between this rig and him,
        // and keeps his own model fully drawn.
        void ClearSightline(CameraRigController rig)
        {
            Vector3 eye = rig.transform.position;
            Vector3 toHim = body.corePosition - eye;
            float toHimDistance = toHim.magnitude;
            Vector3 heading = toHimDistance > 0.01f ? toHim / toHimDistance : Vector3.zero;

            int cleared = 0;
            foreach (CharacterModel model in InstanceTracker.GetInstancesList<CharacterModel>())
            {
                if (!model) continue;

                if (model.body == body)
                {
                    // He is what the frame is about.
                    model.distanceFade = 1f;
                    continue;
                }

                // With the lens on his core there is no line, and others keep their fade.
                if (toHimDistance <= 0.01f) continue;

                // The closest any hurt box between the lens and him comes to the
                // line, less its radius and a margin that grows toward him.
                float clearance = float.PositiveInfinity;
                foreach (CharacterModel.HurtBoxInfo box in model.hurtBoxInfos)
                {
                    if (!box.transform) continue;
                    Vector3 offset = box.transform.position - eye;
                    float along = Vector3.Dot(offset, heading);
                    // Only boxes strictly between the lens and him count.
                    if (along <= 0f || along >= toHimDistance) continue;

                    // Distance from the line, less the box radius, less a margin growing from 0 at
                    // the lens to SightRadius at him. A box 1 m off the line, radius 0.3, halfway
                    // along gives 1 - 0.3 - 0.75 = -0.05, so fully faded.
                    float clear = (offset - heading * along).magnitude
                        - box.estimatedRadius - SightRadius * along / toHimDistance;
                    clearance = Mathf.Min(clearance, clear);
                }

                // A model with no hurt boxes keeps an infinite clearance and is left alone.
                if (clearance >= SightFade) continue;

                // With SightFade at 1, a clearance of 0.5 gives a fade of 0.5.
                model.distanceFade = Mathf.Min(model.distanceFade, Mathf.Clamp01(clearance / SightFade));
                cleared++;
            }
            if (cleared > 0)
            {
                clearedFrames++;
                maxCleared = Mathf.Max(maxCleared, cleared);
            }
        }

        /// <summary>
        /// Looking and control stay with the shot while it holds the rig.
        /// </summary>
        public bool IsUserLookAllowed(CameraRigController cameraRigController)
        {
            return false;
        }

        public bool IsUserControlAllowed(CameraRigController cameraRigController)
        {
            return false;
        }

        public bool IsHudAllowed(CameraRigController cameraRigController)
        {
            return !hideHud;
        }
    }
}
