using System.Collections.Generic;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace PhainonMod.Core
{
	// Size and height of the overhead disc placed over a cast point.
	//
	// The radius is how far the node graph says the stage spans from the point, plus CoverMargin, clamped to
	// MinRadius..MaxRadius. If the scene has no node graph, the horizontal extent of the map bound mesh stands in.
	internal static class StardeathLayout
	{
		/// <summary>
		/// Radius limits are in metres. CoverMargin is added to the node reach before clamping, and
		/// FallbackReach stands in when there are neither nodes nor a bound mesh.
		/// </summary>
		internal static float MinRadius = 300f, MaxRadius = 3000f, FallbackReach = 700f, CoverMargin = 60f;

		// Clearance between the disc and the terrain hits beneath it.
		internal static float HangClearance = 60f;

		// Clearance between the disc and the point itself.
		internal static float PointClearance = 40f;

		// A terrain rise only lifts the disc while its rim stays within this many degrees above the caster's view.
		internal static float VisibleRim = 20f;

		// Clearance above every player body inside the disc, and above the target.
		internal static float CameraClearance = 40f;

		// The same for the stop height.
		internal static float StopClearance = 25f;

		// The hang sits at least this far above the stop.
		internal static float MinDrop = 25f;

		// Upper bound of the hang bottom above the point.
		internal static float MaxHangBottom = 600f;

		// How far above the highest node of a cell a terrain hit still counts as playable.
		internal static float PlayableMargin = 20f;

		// Up-rays for the roof test: the centre plus RoofRingRays on a circle of RoofRing; RoofMinHits of them make a roof.
		internal static float RoofRing = 40f;
		internal static int RoofMinHits = 5;

		// The terrain column: Rings rings of down-rays, spaced about SampleSpacing apart along each ring.
		internal static float SampleSpacing = 40f;
		internal static int Rings = 20;

		// Length of the roof up-rays.
		internal const float CeilingProbe = 1500f;

		// Down-rays start this far above the highest node and end this far below the point.
		internal const float RayStartAbove = 2000f, RayEndBelow = 1000f;

		/// <summary>
		/// Highest node height for each Cell-sized square of the XZ plane, taken from both node
		/// graphs. It is kept for one SceneInfo at a time and rebuilt when that changes.
		/// </summary>
		internal sealed class Envelope
		{
			internal const float Cell = 40f;
			static Envelope cached;
			static SceneInfo cachedFor;

			internal static Envelope For(SceneInfo info)
			{
				if (!info) return null;
				if (cachedFor != info)
				{
					Envelope fresh = new Envelope();
					fresh.Add(info.groundNodes);
					fresh.Add(info.airNodes);
					// Null when neither graph gives a node, so callers count every terrain hit.
					cached = fresh.top.Count > 0 ? fresh : null;
					cachedFor = info;
				}
				return cached;
			}

			void Add(NodeGraph graph)
			{
				if (!graph) return;
				int count = graph.GetNodeCount();
				for (int i = 0; i < count; i++)
				{
					if (!graph.GetNodePosition(new NodeGraph.NodeIndex(i), out Vector3 p)) continue;
					// FloorToInt rather than a cast, so x = -10 falls in cell -1 and x = 10 in
					// cell 0, instead of both in 0.
					long key = Key(Mathf.FloorToInt(p.x / Cell), Mathf.FloorToInt(p.z / Cell));
					top[key] = top.TryGetValue(key, out float y) ? Mathf.Max(y, p.y) : p.y;
				}
			}

			internal bool Contains(Vector3 p)
			{
				int cx = Mathf.FloorToInt(p.x / Cell), cz = Mathf.FloorToInt(p.z / Cell);
				// The 3x3 neighbourhood lets a hit near a cell edge, or over a square with no
				// node, count against its neighbours.
				for (int dx = -1; dx <= 1; dx++)
				for (int dz = -1; dz <= 1; dz++)
					if (top.TryGetValue(Key(cx + dx, cz + dz), out float y) && p.y <= y + PlayableMargin) return true;
				return false;
			}

			/// <summary>
			/// x fills the high 32 bits and z the low ones. The uint cast stops a negative z from
			/// sign-extending over x, so (1, -1) gives 0x00000001FFFFFFFF.
			/// </summary>
			static long Key(int x, int z) { return (((long)x) << 32) ^ (uint)z; }

			readonly Dictionary<long, float> top = new Dictionary<long, float>();
		}

		/// <summary>
		/// hangBottom and stopBottom are heights of the disc's lowest point above point.y.
		/// </summary>
		internal struct Layout
		{
			public Vector3 point;
			public float radius;
			public float hangBottom;
			public float stopBottom;
			public string summary;
		}

		internal const int RoofRingRays = 8, MaxRaysPerRing = 64;

		internal static Layout Compute(Vector3 point, CharacterBody caster, CharacterBody target, string targetNote)
		{
			// Timed only for the summary.
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

			float reach = StageReach(point, out string from, out float top);
			float radius = Mathf.Clamp(reach + CoverMargin, MinRadius, MaxRadius);

			bool roof = RoofOver(point, out string roofNote);
			// Under a roof every terrain hit counts; under open sky only the hits inside the playable envelope do.
			Envelope envelope = roof ? null : Envelope.For(SceneInfo.instance);

			// bottom and stop hold the disc's centre height. For the hang its lowest point starts
			// PointClearance above the point; for the stop it starts at the point.
			float bottom = point.y + radius + PointClearance;
			string on = "the point";
			float terrainCentre = float.NegativeInfinity;
			string terrainBy = null;
			int rays = SampleTerrain(point, radius, top, envelope, ref terrainCentre, ref terrainBy, out int sampled, out int inside);

			string proximity = roof
				? $"{roofNote}: all {sampled} terrain hits count"
				: envelope != null
					? $"{roofNote}: {inside}/{sampled} terrain hits inside the playable envelope, the rest is scenery"
					: $"{roofNote}: no nodes, all {sampled} terrain hits count";

			float stop = point.y + radius;
			string on2 = "the point";
			// Constrain returns true only when it raises the height, so on and on2 end up naming
			// the body that sets the final value.
			foreach (CharacterBody body in Cameras(caster))
			{
				if (Constrain(point, radius, body.corePosition, CameraClearance, ref bottom))
					on = $"{BodyName(body)} {Horizontal(body.corePosition - point):0} m out, {body.corePosition.y - point.y:+0;-0} m";
				if (Constrain(point, radius, body.corePosition, StopClearance, ref stop))
					on2 = $"{BodyName(body)} {Horizontal(body.corePosition - point):0} m out, {body.corePosition.y - point.y:+0;-0} m";
			}

			// The target limits only the hang, not the stop.
			if (target && Constrain(point, radius, target.corePosition, CameraClearance, ref bottom))
				on = $"the target {target.corePosition.y - point.y:+0;-0} m";

			// Centre heights become offsets of the lowest point. Radius 300, point.y 0 and centre
			// 380 give +80.
			float hangBottom = bottom - radius - point.y;
			float stopBottom = stop - radius - point.y;
			if (hangBottom < stopBottom + MinDrop) { hangBottom = stopBottom + MinDrop; on += $", raised to drop {MinDrop:0} m"; }
			// Negative infinity when no terrain hit counted, so terrain then never raises the
			// hang.
			float terrain = terrainCentre - radius - point.y;
			if (terrain > hangBottom)
			{
				// Under open sky the rise to the terrain is bounded by where the caster looks.
				float capped = roof || !caster || VisibleRim >= 90f ? float.PositiveInfinity : VisibleBottom(caster.corePosition, point, radius);
				if (terrain <= capped)
				{
					hangBottom = terrain;
					on = terrainBy;
				}
				else
				{
					on = $"a +{VisibleRim:0}° rim from him, cutting {terrainBy} (+{terrain:0} m)";
					// Max keeps the cap from lowering the hang below what the players and the
					// target need.
					hangBottom = Mathf.Max(hangBottom, capped);
				}
			}
			if (hangBottom > MaxHangBottom)
			{
				on += $", clamped from +{hangBottom:0}";
				// Never below stopBottom + MinDrop, so the result can exceed MaxHangBottom when
				// the stop is high.
				hangBottom = Mathf.Max(MaxHangBottom, stopBottom + MinDrop);
			}
			string silhouette = caster
				? "rim from him " + Rim(caster.corePosition, point, radius, hangBottom) + " hanging, " +
				  Rim(caster.corePosition, point, radius, stopBottom) + " at the stop"
				: "no caster";
			watch.Stop();
			return new Layout
			{
				point = point,
				radius = radius,
				hangBottom = hangBottom,
				stopBottom = stopBottom,
				summary = $"target {targetNote}, point {point.ToString("F0")}; radius {radius:0} m (reach {reach:0} m from {from}); " +
					$"hang bottom +{hangBottom:0} m (set by {on}); stop bottom +{stopBottom:0} m (set by {on2}); {silhouette}; " +
					$"{proximity}; {rays} terrain rays, {watch.Elapsed.TotalMilliseconds:0.#} ms"
			};
		}

		/// <summary>
		/// Treats the disc as a sphere of the given radius and raises its centre until the surface
		/// above at clears it by clearance. Radius 300, at 180 m out and 10 m up, clearance 40: 10
		/// + 40 + sqrt(90000 − 32400) = 290. Returns true only when centre rises.
		/// </summary>
		static bool Constrain(Vector3 point, float radius, Vector3 at, float clearance, ref float centre)
		{
			float dx = at.x - point.x, dz = at.z - point.z, d = dx * dx + dz * dz;
			// Outside the circle the disc does not cover it.
			if (d >= radius * radius) return false;

			float needed = at.y + clearance + Mathf.Sqrt(radius * radius - d), before = centre;
			if (needed <= before) return false;
			centre = needed;
			return true;
		}

		// Rings of down-rays around the point, denser towards the centre; every counted hit raises the centre so the disc
		// clears it by HangClearance. Returns the number of rays cast.
		static int SampleTerrain(Vector3 point, float radius, float top, Envelope envelope, ref float centre, ref string by, out int hits, out int counted)
		{
			// Rays start RayStartAbove over the higher of the top node and the point. Top 150 and
			// point.y 0 give a start of 2150 and a length of 3150.
			float start = Mathf.Max(top, point.y) + RayStartAbove;
			float length = start - (point.y - RayEndBelow);
			// At least one ring, so the divisions below never see zero.
			int rings = Mathf.Max(1, Rings);
			int rays = 0;
			hits = 0;
			counted = 0;
			for (int ring = 0; ring <= rings; ring++)
			{
				float t = (float)ring / rings;
				// Quadratic spacing puts the rings closer together near the centre. ringStep is
				// the gap to the previous ring, radius·(2k−1)/n².
				float ringRadius = radius * t * t;
				float ringStep = radius * (2f * ring - 1f) / (rings * rings);
				// Ring 0 is a single ray at the point. Along a ring, rays sit the larger of
				// SampleSpacing and the ring gap apart, 6 to MaxRaysPerRing per ring. With radius
				// 300 the outer ring gets 48 rays; with radius 3000 it gets 64.
				int count = ring == 0
					? 1
					: Mathf.Clamp(Mathf.CeilToInt(2f * Mathf.PI * ringRadius / Mathf.Max(SampleSpacing, ringStep)), 6, MaxRaysPerRing);
				for (int i = 0; i < count; i++)
				{
					// Each ring is turned by a fixed angle so the rays of neighbouring rings do
					// not line up.
					float angle = (float)i / count * 2f * Mathf.PI + ring * 2.39996f;
					Vector3 origin = new Vector3(point.x + Mathf.Cos(angle) * ringRadius, start, point.z + Mathf.Sin(angle) * ringRadius);
					rays++;
					if (!Physics.Raycast(origin, Vector3.down, out RaycastHit hit, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
					hits++;
					// A hit outside the envelope still counts in hits, but not in counted.
					if (envelope != null && !envelope.Contains(hit.point)) continue;
					counted++;
					if (Constrain(point, radius, hit.point, HangClearance, ref centre))
						by = $"terrain {hit.collider.name} {Horizontal(hit.point - point):0} m out, {hit.point.y - point.y:+0;-0} m";
				}
			}
			return rays;
		}

		// The highest hang bottom whose rim the caster still sees at no more than VisibleRim above his view.
		static float VisibleBottom(Vector3 eye, Vector3 point, float radius)
		{
			bool Tangent(float bottom)
			{
				float angle = RimDegrees(eye, point, radius, bottom);
				return float.IsNaN(angle) || angle <= VisibleRim;
			}

			// If even MaxHangBottom keeps the rim low enough, no search is needed.
			if (Tangent(MaxHangBottom)) return MaxHangBottom;

			float low = 0f, high = MaxHangBottom;
			// Bisection over 0..MaxHangBottom, relying on the rim angle growing with the bottom.
			// 24 halvings of 600 leave under 0.1 mm. If no tested height passes, 0 is returned.
			for (int i = 0; i < 24; i++)
			{
				float mid = 0.5f * (low + high);
				if (Tangent(mid)) low = mid;
				else high = mid;
			}
			return low;
		}

		// Up-rays from the point and a ring around it; RoofMinHits of them hitting the world make a roof.
		internal static bool RoofOver(Vector3 point, out string note)
		{
			int hits = 0;
			float nearest = float.PositiveInfinity;
			string by = null;
			// Origins sit 1 m above the point, and the note adds that metre back to the nearest
			// distance.
			for (int i = 0; i <= RoofRingRays; i++)
			{
				// The centre ray first, then the ring of RoofRing around the point.
				Vector3 origin = point + Vector3.up;
				if (i > 0)
				{
					float angle = (i - 1) * 2f * Mathf.PI / RoofRingRays;
					origin += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * RoofRing;
				}
				if (Physics.Raycast(origin, Vector3.up, out RaycastHit hit, CeilingProbe, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
				{
					hits++;
					if (hit.distance < nearest) { nearest = hit.distance; by = hit.collider.name; }
				}
			}
			// Max keeps a RoofMinHits of zero or less from marking open sky as a roof.
			bool roof = hits >= Mathf.Max(1, RoofMinHits);
			note = hits == 0
				? $"open sky (0/{RoofRingRays + 1} up-rays hit)"
				: $"{(roof ? "roof" : "open sky")} ({hits}/{RoofRingRays + 1} up-rays hit, " +
				  $"nearest {by} +{nearest + 1f:0} m)";
			return roof;
		}

		// The disc's elevation as seen from the caster's eye: the angle up to the disc's centre minus the disc's angular
		// size (asin radius/d). NaN is inside. Logged with every cast.
		static string Rim(Vector3 eye, Vector3 point, float radius, float bottom)
		{
			float angle = RimDegrees(eye, point, radius, bottom);
			return float.IsNaN(angle) ? "inside" : $"{angle:+0;-0}°";
		}

		static float RimDegrees(Vector3 eye, Vector3 point, float radius, float bottom)
		{
			// From the eye to the disc centre. The centre's elevation minus the angular radius is
			// the rim. Centre 1000 m out and 1000 m up with radius 300: 45° − 12.25° ≈ +33°.
			Vector3 toward = point + Vector3.up * (bottom + radius) - eye;
			float d = toward.magnitude;
			// The eye is inside the sphere, so there is no rim.
			if (d <= radius) return float.NaN;
			// The clamp keeps rounding from pushing Asin past ±1.
			return Mathf.Asin(Mathf.Clamp(toward.y / d, -1f, 1f)) * Mathf.Rad2Deg -
				Mathf.Asin(radius / d) * Mathf.Rad2Deg;
		}

		// Where the stage's navigation nodes reach, and the highest of them: one pass over the ground and air graphs.
		// Without them the map bound mesh carries the same information, larger by its margins.
		internal static float StageReach(Vector3 point, out string from, out float top)
		{
			// top starts at the point, so it is never below it.
			top = point.y;
			SceneInfo info = SceneInfo.instance;
			// best is a squared distance; the root is taken once, on return.
			float best = 0f;
			int nodes = 0;
			if (info)
			{
				nodes += Reach(info.groundNodes, point, ref best, ref top);
				nodes += Reach(info.airNodes, point, ref best, ref top);
			}
			if (nodes > 0)
			{
				from = $"{nodes} nodes";
				return Mathf.Sqrt(best);
			}
			MeshRenderer bound = info ? info.approximateMapBoundMesh : null;
			if (bound)
			{
				Bounds b = bound.bounds;
				// Distance to the farthest horizontal corner of the bounds. Bounds x -500..500
				// with point.x 100 give dx 600.
				float dx = Mathf.Max(Mathf.Abs(b.min.x - point.x), Mathf.Abs(b.max.x - point.x));
				float dz = Mathf.Max(Mathf.Abs(b.min.z - point.z), Mathf.Abs(b.max.z - point.z));
				top = Mathf.Max(top, b.max.y);
				from = "the map bound mesh";
				return Mathf.Sqrt(dx * dx + dz * dz);
			}
			from = info ? "no nodes, fallback" : "no SceneInfo, fallback";
			return FallbackReach;
		}

		static int Reach(NodeGraph graph, Vector3 point, ref float best, ref float top)
		{
			if (!graph) return 0;
			int count = graph.GetNodeCount();
			for (int i = 0; i < count; i++)
			{
				if (!graph.GetNodePosition(new NodeGraph.NodeIndex(i), out Vector3 p)) continue;
				float dx = p.x - point.x, dz = p.z - point.z;
				best = Mathf.Max(best, dx * dx + dz * dz);
				top = Mathf.Max(top, p.y);
			}
			// Counts every node, including ones whose position lookup fails.
			return count;
		}

		// Every player's body, and the caster's even when no player controls it.
		static IEnumerable<CharacterBody> Cameras(CharacterBody caster)
		{
			bool casterSeen = false;
			foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
			{
				CharacterBody body = player && player.master ? player.master.GetBody() : null;
				if (!body) continue;
				casterSeen |= body == caster;
				yield return body;
			}
			// The caster comes last, and only if none of the players' bodies was the caster.
			if (caster && !casterSeen) yield return caster;
		}

		static float Horizontal(Vector3 v)
		{
			return new Vector2(v.x, v.z).magnitude;
		}

		static string BodyName(CharacterBody body)
		{
			return body ? body.name : "?";
		}
	}
}
