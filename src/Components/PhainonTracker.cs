using System.Collections.Generic;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// Huntress-style lock-on: picks an enemy near the crosshair and shows the tracking
    /// marker on it. The hurtbox under the crosshair wins; otherwise a search inside
    /// the cone, with line of sight, takes the first candidate whose surface lies
    /// within the lock range.
    /// </summary>
    [RequireComponent(typeof(CharacterBody))]
    public class PhainonTracker : MonoBehaviour, ITargetTracker
    {
        internal const string IndicatorKey = "RoR2/Base/Huntress/HuntressTrackingIndicator.prefab";
        internal const string IndicatorLegacyPath = "Prefabs/HuntressTrackingIndicator";

        /// <summary>
        /// Unused by the shown search; the aimed sphere cast uses its own one-metre radius.
        /// </summary>
        internal const float AimRayRadius = 1f;
        /// <summary>
        /// Added to the search distance so a large body whose centre is past the lock range but
        /// whose surface is inside it is still found. With a range of 30, the search reaches 80 and
        /// the surface check then cuts back to 30.
        /// </summary>
        internal const float BigBodyMargin = 50f;
        /// <summary>
        /// Searches per second: 10 gives one search every 0.1 s. Zero makes the interval infinite,
        /// so no search ever runs.
        /// </summary>
        public float trackerUpdateFrequency = 10f;

        /// <summary>
        /// Cone for the first pass, near the crosshair. It is capped by the form's own cone angle.
        /// </summary>
        [Range(0f, 180f)] public float maxPriorityTargetAngle = 10f;

        /// <summary>
        /// The current form's lock-on range. Updated every tracker update from the
        /// body: Khaslana has her own range.
        /// </summary>
        public float CurrentRange { get; private set; }

        /// <summary>
        /// The current form's lock-on cone half-angle, updated the same way as the range.
        /// </summary>
        public float CurrentAngle { get; private set; }

        /// <summary>
        /// Shared by every tracker and loaded at most once, even if the load failed.
        /// </summary>
        private static GameObject indicatorPrefab;
        private static bool indicatorLoaded;
        private static bool indicatorMissingLogged;

        internal GameObject ReticleInstance => indicator?.visualizerInstance;

        private CharacterBody characterBody;
        private TeamComponent teamComponent;
        private InputBankTest inputBank;
        private KhaslanaSwapController swap;
        private readonly BullseyeSearch search = new BullseyeSearch();
        private readonly List<HurtBox> results = new List<HurtBox>();
        private readonly List<HealthComponent> priorityEntities = new List<HealthComponent>();
        private Indicator indicator;
        private bool isKhaslana;
        private HurtBox trackingTarget;
        private float trackerUpdateStopwatch;

        /// <summary>
        /// Loads the lock-on marker prefab by its addressable key or legacy path and
        /// builds the reticle art from it. A missing prefab disables the indicator,
        /// never the tracker itself.
        /// </summary>
        internal static void LoadIndicatorPrefab()
        {
            if (indicatorLoaded) return;
            // Set before the load so a missing prefab is not searched for again by every new
            // tracker.
            indicatorLoaded = true;

            indicatorPrefab = Asset.Load<GameObject>(IndicatorKey, IndicatorLegacyPath);
            if (indicatorPrefab)
            {
                Log.Info($"Lock-on: indicator prefab {indicatorPrefab.name}");
                ReticleArt.Build(indicatorPrefab);
            }
            else
            {
                // Stops Awake from logging the same warning a second time.
                indicatorMissingLogged = true;
                Log.Warning("Lock-on: Huntress tracking indicator prefab not found; " +
                            "the tracker runs without an indicator");
            }
        }

        private static GameObject PrefabFor(bool khaslana)
        {
            // Until the reticle art is built, both forms use the raw prefab.
            if (!ReticleArt.Ready) return indicatorPrefab;
            return khaslana ? ReticleArt.KhaslanaPrefab : ReticleArt.PhainonPrefab;
        }

        private void Awake()
        {
            this.characterBody = GetComponent<CharacterBody>();
            this.teamComponent = GetComponent<TeamComponent>();
            this.inputBank = GetComponent<InputBankTest>();
            this.swap = GetComponent<KhaslanaSwapController>();

            if (!indicatorLoaded) LoadIndicatorPrefab();
            // Read before the indicator is built so the first reticle matches the form the body
            // spawned in.
            ReadFormLimits();

            if (indicatorPrefab)
            {
                this.indicator = new Indicator(gameObject, PrefabFor(this.isKhaslana));
            }
            else if (!indicatorMissingLogged)
            {
                indicatorMissingLogged = true;
                Log.Warning("Lock-on: no indicator prefab; the tracker runs without an indicator");
            }
        }

        private void OnEnable()
        {
            // No indicator exists when the prefab failed to load.
            if (this.indicator != null) this.indicator.active = true;
        }

        private void OnDisable()
        {
            if (this.indicator != null) this.indicator.active = false;
        }

        public HurtBox GetTrackingTarget()
        {
            // A dead target stops the tracking at once, before a rescan lands.
            return IsAlive(this.trackingTarget) ? this.trackingTarget : null;
        }

        /// <summary>
        /// Distance from the owner's feet to the tracked target: the nearer of its
        /// target point and its surface point. Infinite with no target.
        /// </summary>
        public float TargetDistance
        {
            get
            {
                var target = GetTrackingTarget();
                if (!target || !characterBody) return float.PositiveInfinity;
                var origin = characterBody.footPosition;
                // Whichever point is nearer counts, so a large body is near as soon as its surface
                // is close, even when its target point is far away.
                return Mathf.Min(
                    Vector3.Distance(origin, DashMotion.TargetPoint(target)),
                    Vector3.Distance(origin, DashMotion.SurfacePoint(target, origin)));
            }
        }

        public bool HasTargetWithin(float range)
        {
            return TargetDistance <= range;
        }

        /// <summary>
        /// Alive target: a hurtbox with a health component that isn't dead.
        /// </summary>
        internal static bool IsAlive(HurtBox hurtBox)
        {
            return hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive;
        }

        private void FixedUpdate()
        {
            // The interval is subtracted instead of resetting the stopwatch, so the average rate
            // holds. At 50 steps per second and a frequency of 10, every fifth step searches. At
            // most one search runs per step.
            this.trackerUpdateStopwatch += Time.fixedDeltaTime;
            float trackerInterval = 1f / this.trackerUpdateFrequency;
            if (this.trackerUpdateStopwatch < trackerInterval) return;
            this.trackerUpdateStopwatch -= trackerInterval;

            // Without an aim ray or a team there is no search, and the last target and indicator
            // stay as they were.
            if (!this.inputBank || !this.teamComponent) return;

            this.SearchForTarget(new Ray(this.inputBank.aimOrigin, this.inputBank.aimDirection));
            if (this.indicator != null)
            {
                // Reassigned on every update so a form swap switches the reticle art.
                this.indicator.visualizerPrefab = PrefabFor(this.isKhaslana);
                this.indicator.targetTransform = this.trackingTarget
                    ? this.trackingTarget.transform
                    : null;
            }
        }

        /// <summary>
        /// Reads the owner's form. Both the cone and the range come from the same
        /// place, so swapping the form mid-lock reacts immediately.
        /// </summary>
        private void ReadFormLimits()
        {
            var khaslana = swap && swap.isKhaslana;
            this.isKhaslana = khaslana;
            this.CurrentRange = khaslana
                ? Config.khaslanaLockRange.Value
                : Config.phainonLockRange.Value;
            this.CurrentAngle = khaslana
                ? Config.khaslanaLockAngle.Value
                : Config.phainonLockAngle.Value;
        }

        /// <summary>
        /// One search: the direct hit first, the narrow cone next, the full cone last.
        /// </summary>
        private void SearchForTarget(Ray aimRay)
        {
            this.ReadFormLimits();

            // Every team but the owner's.
            var mask = AttackUtil.AllTeamsExcept(this.teamComponent.teamIndex);
            var aimed = this.AimedHurtBox(aimRay, mask);
            if (aimed)
            {
                this.trackingTarget = aimed;
                return;
            }

            this.search.teamMaskFilter = mask;
            this.search.filterByLoS = true;
            this.search.searchOrigin = aimRay.origin;
            this.search.searchDirection = aimRay.direction;
            // Closest to the crosshair first; the range is checked on the surface below.
            this.search.sortMode = BullseyeSearch.SortMode.Angle;
            // For example, a range of 30 gives a search distance of 80. FirstWithinSurface applies
            // the real range.
            this.search.maxDistanceFilter = this.CurrentRange + BigBodyMargin;
            // For example, a priority angle of 10 and a form angle of 6 give a first cone of 6
            // degrees.
            this.search.maxAngleFilter = Mathf.Min(this.maxPriorityTargetAngle, this.CurrentAngle);
            this.search.RefreshCandidates();
            // Applied after each refresh, because refreshing rebuilds the candidate list.
            this.search.FilterOutGameObject(gameObject);

            var candidate = FirstWithinSurface(aimRay.origin);
            if (candidate)
            {
                this.trackingTarget = candidate;
                return;
            }

            // Nothing close to the line of sight: the rest of the cone, nearest first,
            // without the priority targets.
            this.priorityEntities.Clear();
            foreach (var hurtBox in HurtBox.readOnlyPriorityTargetsList)
            {
                if (hurtBox && hurtBox.healthComponent) this.priorityEntities.Add(hurtBox.healthComponent);
            }

            this.search.sortMode = BullseyeSearch.SortMode.Distance;
            this.search.maxAngleFilter = this.CurrentAngle;
            // Refreshed again because the sort mode and the cone changed.
            this.search.RefreshCandidates();
            this.search.FilterOutGameObject(gameObject);
            if (this.priorityEntities.Count > 0) this.search.FilterOutEntities(this.priorityEntities);

            // Null when nothing qualifies, which drops the lock.
            this.trackingTarget = FirstWithinSurface(aimRay.origin);
        }

        /// <summary>
        /// The first hurtbox in the search's sorted results whose surface point is
        /// within the lock range. A candidate that fails the surface check falls
        /// through to the next one.
        /// </summary>
        private HurtBox FirstWithinSurface(Vector3 origin)
        {
            this.results.Clear();
            this.search.GetResults(this.results);
            var range = this.CurrentRange;
            // Squared distances avoid a square root: a range of 30 compares against 900.
            var rangeSq = range * range;
            foreach (var hurtBox in this.results)
            {
                if (!IsLockable(hurtBox)) continue;
                var surface = DashMotion.SurfacePoint(hurtBox, origin);
                // Measured from the aim origin. TargetDistance measures from the feet, so the two
                // can disagree slightly.
                if ((surface - origin).sqrMagnitude <= rangeSq) return hurtBox;
            }

            return null;
        }

        /// <summary>
        /// Alive, not the owner, not an artifact shell.
        /// </summary>
        private bool IsLockable(HurtBox hurtBox)
        {
            return IsAlive(hurtBox)
                && hurtBox.healthComponent.gameObject != gameObject
                && !AttackUtil.IsArtifactShell(hurtBox.healthComponent.body);
        }

        /// <summary>
        /// The hurtbox under the crosshair: a sphere cast along the aim ray, stopped
        /// at the first world hit, on the teams of the mask. The nearest lockable hit
        /// wins, so a body behind a wall never takes the lock.
        /// </summary>
        private HurtBox AimedHurtBox(Ray aimRay, TeamMask mask)
        {
            var distance = this.CurrentRange;
            // The sphere cast stops at the first world hit, so hurtboxes behind a wall are never
            // hit.
            if (Physics.Raycast(
                    aimRay,
                    out var worldHit,
                    distance,
                    LayerIndex.world.mask,
                    QueryTriggerInteraction.Ignore))
            {
                distance = worldHit.distance;
            }

            const float coneLeeway = 1f;
            // The buffer is shared by every tracker and holds 32 hits; any hits past that are
            // dropped. Trigger colliders count as hits.
            var validHits = Physics.SphereCastNonAlloc(
                aimRay,
                coneLeeway,
                AimHits,
                distance,
                LayerIndex.entityPrecise.mask,
                QueryTriggerInteraction.Collide);
            HurtBox best = null;
            var bestDistance = float.PositiveInfinity;
            for (var i = 0; i < validHits; i++)
            {
                var collider = AimHits[i].collider;
                var hurtBox = collider ? collider.GetComponent<HurtBox>() : null;
                // The cheap distance test runs before the team and lockable checks.
                if (!hurtBox || AimHits[i].distance >= bestDistance) continue;
                if (!mask.HasTeam(hurtBox.teamIndex) || !this.IsLockable(hurtBox)) continue;
                best = hurtBox;
                bestDistance = AimHits[i].distance;
            }

            return best;
        }

        private static readonly RaycastHit[] AimHits = new RaycastHit[32];
    }
}
