using System;

using PhainonMod.Components;

using PhainonMod.Content;

using PhainonMod.Modules;

using RoR2;

using RoR2.Projectile;

using UnityEngine;

using Log = PhainonMod.Log;



namespace PhainonMod.Hooks

{

	/// <summary>
	/// Taunted enemies' projectiles fly faster, and straight ones are turned toward an armed brace.
	/// Hooked on ProjectileController.Start.
	/// </summary>
	internal static class BraceProjectileHooks
	{
		internal static int SpedSinceArm;

		/// <summary>
		/// Start runs for every projectile, so only the first failure is logged and later ones are
		/// swallowed.
		/// </summary>
		private static bool errorLogged;

		internal static void Init()
		{
			On.RoR2.Projectile.ProjectileController.Start += OnProjectileStart;
			Log.Info("BraceProjectileHooks: taunted enemies' projectiles sped up on ProjectileController.Start.");
		}

		/// <summary>The configured multiplier when it means anything; 0 (off) when no speed-up can happen.</summary>
		internal static float Multiplier
		{
			get
			{
				float m = Config.soulscorchTauntProjectileSpeed.Value;
				// Values at or below 1.0001 count as off. For example, 1.0 or 0.5 return 0, so
				// projectiles are never slowed.
				return m > 1.0001f ? m : 0f;
			}
		}

		private static void OnProjectileStart(On.RoR2.Projectile.ProjectileController.orig_Start orig, RoR2.Projectile.ProjectileController self)
		{
			// orig runs first, so the projectile is set up even when the checks below bail out or
			// throw.
			orig(self);
			// Start fires for every projectile; skip cheaply while nobody is armed.
			if (KhaslanaBrace.ArmedCount <= 0) {
				return;
			}
			try {
				if (!self) {
					return;
				}
				GameObject owner = self.owner;
				if (!owner || !self.TryGetComponent(out ProjectileSimple simple)) {
					return;
				}
				CharacterBody body = owner.GetComponent<CharacterBody>();
				if (!body || !body.HasBuff(PhainonBuffs.BraceTaunt)) {
					return;
				}
				float m = Multiplier;
				// The marker check stops a second scaling. Aiming below still runs when the
				// speed-up is off.
				if (m > 0f && !self.GetComponent<BraceSpedProjectile>()) {
					float from = simple.desiredForwardSpeed;
					SpeedUp(self, simple, m, inFlight: false);
					Log.Trace($"Brace: {self.name} (taunted {body.name}) speed {from:0.#} -> {simple.desiredForwardSpeed:0.#}");
				}
				AimAtBrace(self, simple, body);
			} catch (Exception exception) {
				if (!errorLogged) {
					errorLogged = true;
					Log.Error($"BraceProjectileHooks: speed-up failed (logged once): {exception}");
				}
			}
		}

		/// <summary>
		/// When a straight projectile of a taunted enemy would fly past the nearest armed brace ahead of it (within the brace field radius),
		/// it is turned to head straight at that brace. Arcs, kinematic, steering and homing projectiles keep their own paths.
		/// </summary>
		private static void AimAtBrace(RoR2.Projectile.ProjectileController self, ProjectileSimple simple, CharacterBody ownerBody)
		{
			if (!simple.enabled || simple.oscillate) {
				return; // not a straight mover
			}
			Rigidbody rigidbody = self.GetComponent<Rigidbody>();
			if (!rigidbody || rigidbody.isKinematic || rigidbody.useGravity || self.GetComponent<ProjectileSteerTowardTarget>()
				|| self.GetComponent<MissileController>() || self.GetComponent<BoomerangProjectile>()) {
				return; // steering, homing and boomerang projectiles keep their own paths
			}
			TeamIndex ownerTeam = self.teamFilter ? self.teamFilter.teamIndex : TeamIndex.None;
			Vector3 from = self.transform.position;
			Vector3 ahead = self.transform.forward;
			// Flattened to the ground plane. A projectile fired straight up or down has no
			// heading, so any brace in reach counts, not only ones ahead.
			ahead.y = 0f;
			bool hasHeading = ahead.sqrMagnitude > 1e-6f;
			if (hasHeading) {
				ahead.Normalize();
			}
			// one beacon at a time; the nearest one ahead of the projectile
			float reach = Mathf.Max(0f, Config.soulscorchBraceFieldRadius.Value);
			CharacterBody beacon = null;
			KhaslanaBrace beaconBrace = null;
			Vector3 covered = Vector3.zero;
			// Starting at reach squared admits only braces inside the field radius. A negative
			// config becomes 0.
			float nearest = reach * reach;
			foreach (CharacterBody body in CharacterBody.readOnlyInstancesList) {
				KhaslanaBrace brace = body ? KhaslanaBrace.Find(body) : null;
				if (!brace || !brace.Armed || body.teamComponent && body.teamComponent.teamIndex == ownerTeam) {
					continue; // unarmed braces and those on the projectile's own team are skipped
				}
				Vector3 toCover = body.corePosition - from;
				toCover.y = 0f;
				float distanceSqr = toCover.sqrMagnitude;
				// A non-positive dot excludes braces beside or behind the projectile.
				if (distanceSqr > nearest || (hasHeading && Vector3.Dot(toCover, ahead) <= 0f)) {
					continue;
				}
				nearest = distanceSqr;
				beacon = body;
				beaconBrace = brace;
				covered = toCover;
			}
			if (!beacon) {
				return;
			}
			// Horizontal miss distance from the brace to the projectile's line. For example, a
			// brace 10 m ahead and 3 m to the side gives 3.
			float pastTarget = hasHeading ? (covered - Vector3.Dot(covered, ahead) * ahead).magnitude : covered.magnitude;
			// Sphere radius times the largest absolute scale axis. For example, radius 0.5 at
			// scale (1, 2, 1) gives 1.
			float halfWidth = self.TryGetComponent(out SphereCollider collider)
				? collider.radius * Mathf.Max(Mathf.Abs(collider.transform.lossyScale.x), Mathf.Abs(collider.transform.lossyScale.y), Mathf.Abs(collider.transform.lossyScale.z))
				: 0f;
			// A line passing within the brace's active hitbox radius plus the projectile's half
			// width already hits, so it is not turned.
			float bridge = (beaconBrace.HitboxActive ? beaconBrace.HitboxWorldRadius : 0f) + halfWidth;
			if (pastTarget <= bridge) {
				return; // already on course to reach it
			}
			Vector3 toBeacon = beacon.corePosition - from;
			// Within 0.1 m there is no usable direction to look along.
			if (toBeacon.sqrMagnitude < 0.01f) {
				return;
			}
			// Turns using the full 3D offset, height included, though the brace was chosen on the
			// flat plane.
			self.transform.rotation = Util.QuaternionSafeLookRotation(toBeacon.normalized);
			// reapply the speed along the new heading
			simple.SetForwardSpeed(simple.desiredForwardSpeed);
			Log.Trace($"Brace: {self.name} (taunted {ownerBody.name}) re-aimed at {beacon.name}: its line passed {pastTarget:0.0} m "
					+ $"(reach {bridge:0.0} m)");
		}

		/// <summary>
		/// Scales a projectile's forward speed and its in-flight velocity together, and makes rigidbody collision detection continuous.
		/// Returns false when the projectile was already handled.
		/// </summary>
		internal static bool SpeedUp(RoR2.Projectile.ProjectileController projectile, ProjectileSimple simple, float m, bool inFlight)
		{
			// The marker is added before any scaling, so repeated calls for one projectile scale
			// it once.
			if (projectile.GetComponent<BraceSpedProjectile>()) {
				return false;
			}
			projectile.gameObject.AddComponent<BraceSpedProjectile>();
			simple.desiredForwardSpeed *= m;
			Rigidbody rigidbody = projectile.GetComponent<Rigidbody>();
			// Before flight, or when ProjectileSimple keeps recomputing velocity, only the forward
			// speed is set. For example, 40 at m = 1.5 becomes 60.
			if (!inFlight || simple.updateAfterFiring || simple.enableVelocityOverLifetime) {
				if (simple.enabled) {
					simple.SetForwardSpeed(simple.desiredForwardSpeed);
				}
			} else if (rigidbody && !rigidbody.isKinematic && simple.enabled) {
				rigidbody.velocity *= m; // a projectile already in flight gets its velocity scaled directly
			}
			if (rigidbody && !rigidbody.isKinematic) {
				// Continuous detection keeps a faster projectile from skipping through thin
				// colliders between physics steps.
				rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			}
			SpedSinceArm++;
			return true;
		}
	}

	/// <summary>
	/// Marks a projectile whose speed has already been raised, so it is never raised twice.
	/// </summary>
	internal class BraceSpedProjectile : MonoBehaviour { }
}
