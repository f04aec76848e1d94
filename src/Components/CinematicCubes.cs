/*
 * Builds and animates a short-lived set of cube meshes around a character: ground cubes that rise
 * out of the floor and close cubes that orbit the body's core. Spawn creates a host object at the
 * body's feet on the given floor height, adds each cube as a child through Add, optionally adds a
 * floor point light, and then calls Tick once. Update calls Tick every frame until a watchdog age
 * or the end fade runs out, then destroys the host with all its children. ShowClose starts the
 * close cubes scaling in and orbiting, and End starts a fade that shrinks every cube and dims the
 * light.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;
namespace PhainonMod.Components
{
    internal sealed class CinematicCubes : MonoBehaviour
    {
        internal int GroundCount { get; private set; }
        internal int CloseCount { get; private set; }
        private readonly List<Cube> cubes = new List<Cube>();
        private CharacterBody body;
        private Light floorLight;
        /// <summary>
        /// closeAt stays negative until ShowClose; while negative, close cubes keep zero scale and
        /// do not orbit.
        /// </summary>
        private float bornAt, closeAt = -1f;
        private bool ending;
        private float endStart, endDuration;
        /// <summary>
        /// lightLevel ramps from 0 to 1 in Tick separately from the end fade, and the two are
        /// multiplied.
        /// </summary>
        private float lightLevel;
        internal static CinematicCubes Spawn(CharacterBody body, float floorY, Quaternion facing)
        {
            var material = CinematicFx.CubeMaterial;
            // Returns null when the body or the shared cube material is missing, so callers must
            // check the result.
            if (!body || !material) return null;
            var host = new GameObject("PhainonFinalHitCubes");
            var origin = body.footPosition;
            origin.y = floorY;
            host.transform.position = origin;
            var behaviour = host.AddComponent<CinematicCubes>();
            behaviour.body = body;
            behaviour.bornAt = Time.time;
            var cube = CinematicFx.CubeMesh;
            // Ground cubes rise from the floor around the boss, a share of them ahead of it.
            for (var i = 0; i < CinematicFx.GroundCubes; i++)
            {
                // A cube lands in the front half (-90 to 90 degrees from the facing) with
                // probability GroundFrontShare, otherwise in the rear half.
                var ahead = Random.value < CinematicFx.GroundFrontShare;
                var angle = ahead ? Random.Range(-90f, 90f) : Random.Range(90f, 270f);
                // The square root of a uniform value between the squared radii spreads cubes
                // evenly over the ring's area instead of bunching them at the inner edge; with
                // inner 2 and outer 6, a draw of 20 gives about 4.47.
                var distance = Mathf.Sqrt(Random.Range(CinematicFx.GroundInner * CinematicFx.GroundInner,
                                                       CinematicFx.GroundOuter * CinematicFx.GroundOuter));
                // Rotating by facing makes angle 0 point straight ahead of the given facing.
                var spot = origin + facing * (Quaternion.Euler(0f, angle, 0f) * Vector3.forward) * distance;
                var floorAt = floorY;
                // Casts down from 10 units above the spot over 30 units of world geometry so each
                // cube sits on the local floor; on a miss it keeps floorY.
                if (Physics.Raycast(spot + Vector3.up * 10f, Vector3.down, out var hit, 30f,
                                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    floorAt = hit.point.y;
                var size = Random.Range(CinematicFx.GroundCubeMin, CinematicFx.GroundCubeMax);
                var item = behaviour.Add(cube, material, size, false);
                item.basePosition = spot;
                // Starts three quarters of the cube's size below the floor, so the cube begins
                // buried and emerges.
                item.startY = floorAt - size * 0.75f;
                item.riseTo = floorAt + Random.Range(CinematicFx.GroundRiseMin, CinematicFx.GroundRiseMax);
                // Each cube waits a random delay before rising, and its rise time varies between
                // 70% and 130% of GroundRiseTime.
                item.riseStart = Random.Range(0f, CinematicFx.GroundRiseStagger);
                item.riseTime = CinematicFx.GroundRiseTime * Random.Range(0.7f, 1.3f);
                behaviour.GroundCount++;
            }
            // The cubes that orbit close to the boss, keeping a gap straight ahead of him.
            for (var i = 0; i < CinematicFx.CloseCubes; i++)
            {
                var item = behaviour.Add(cube, material, Random.Range(CinematicFx.CloseCubeMin,
                                                                      CinematicFx.CloseCubeMax), true);
                item.radius = Random.Range(CinematicFx.CloseInner, CinematicFx.CloseOuter);
                // Angles run from yaw+gap to yaw+360-gap; with a 30 degree gap the cube sits
                // between 30 and 330 degrees past the facing yaw, leaving a 60 degree clear slot
                // ahead.
                item.angle = FlatYaw(facing) + Random.Range(CinematicFx.CloseFrontGap, 360f - CinematicFx.CloseFrontGap);
                item.height = Random.Range(CinematicFx.CloseLow, CinematicFx.CloseHigh);
                // Random direction and 60-100% of CloseOrbit, used in Tick as degrees per second.
                item.orbit = CinematicFx.CloseOrbit * (Random.value < 0.5f ? -1f : 1f) * Random.Range(0.6f, 1f);
                // Zero scale hides close cubes until ShowClose sets closeAt.
                item.transform.localScale = Vector3.zero;
                behaviour.CloseCount++;
            }
            // The light is made only for a positive range and starts dark; Tick raises it.
            if (CinematicFx.FloorLightRange > 0f)
            {
                var lamp = new GameObject("FloorLight");
                lamp.transform.SetParent(host.transform, false);
                lamp.transform.position = origin + Vector3.up * CinematicFx.FloorLightHeight;
                behaviour.floorLight = lamp.AddComponent<Light>();
                behaviour.floorLight.type = LightType.Point;
                behaviour.floorLight.color = CinematicFx.FloorLightColor;
                behaviour.floorLight.range = CinematicFx.FloorLightRange;
                behaviour.floorLight.intensity = 0f;
                behaviour.floorLight.shadows = LightShadows.None;
            }
            // Poses every cube before the first rendered frame; otherwise they would show at the
            // host origin where Add left them.
            behaviour.Tick();
            return behaviour;
        }
        /// <summary>
        /// Only the yaw of the facing is kept.
        /// </summary>
        private static float FlatYaw(Quaternion facing) { return facing.eulerAngles.y; }
        /// <summary>
        /// Makes a shadowless child under this host with the shared mesh and material, a random
        /// start orientation, a random spin axis and 25-100% of CubeSpin, and registers it for
        /// Tick.
        /// </summary>
        private Cube Add(Mesh mesh, Material material, float size, bool close)
        {
            var host = new GameObject(close ? "CloseCube" : "GroundCube");
            host.transform.SetParent(transform, false);
            host.AddComponent<MeshFilter>().sharedMesh = mesh;
            var meshRenderer = host.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            var item = new Cube
            {
                transform = host.transform,
                size = size,
                close = close,
                rotation = Random.rotationUniform,
                axis = Random.onUnitSphere,
                spin = Random.Range(0.25f, 1f) * CinematicFx.CubeSpin,
            };
            host.transform.localScale = Vector3.one * size;
            cubes.Add(item);
            return item;
        }
        internal void ShowClose()
        {
            // Only the first call counts, and none once ending, so repeated calls never restart
            // the scale-in.
            if (closeAt < 0f && !ending) closeAt = Time.time;
        }
        internal void End(float duration)
        {
            // Only the first End counts; a zero or negative duration destroys the host at once.
            if (ending) return;
            ending = true;
            endStart = Time.time;
            endDuration = Mathf.Max(0f, duration);
            if (endDuration <= 0f) Destroy(gameObject);
        }
        private void Update()
        {
            var time = Time.time;
            // The watchdog removes the cubes CubeWatchdog seconds after spawn even if End is never
            // called.
            if (time - bornAt > CinematicFx.CubeWatchdog || (ending && time - endStart >= endDuration))
            {
                Destroy(gameObject);
                return;
            }
            Tick();
        }
        private void Tick()
        {
            var time = Time.time;
            var age = time - bornAt;
            // fade drops linearly from 1 to 0 over the end duration; with 0.5 seconds, 0.25
            // seconds after End it is 0.5.
            var fade = ending ? 1f - Mathf.Clamp01((time - endStart) / Mathf.Max(0.0001f, endDuration)) : 1f;
            // If the body is gone, close cubes orbit the host position instead.
            var corePosition = body ? body.corePosition : transform.position;
            foreach (var item in cubes)
            {
                // Spins spin*age degrees about the cube's own axis on top of its random start
                // rotation.
                var rotation = Quaternion.AngleAxis(item.spin * age, item.axis) * item.rotation;
                if (!item.close)
                {
                    // fraction is 0 before riseStart and 1 after the rise; a zero riseTime counts
                    // as fully risen.
                    var fraction = item.riseTime > 0f ? Mathf.Clamp01((age - item.riseStart) / item.riseTime) : 1f;
                    // Cubic ease-out: fraction 0.5 gives 0.875, so cubes move fast early and
                    // settle.
                    var eased = 1f - (1f - fraction) * (1f - fraction) * (1f - fraction);
                    // After its rise ends, a cube keeps climbing at CubeDrift units per second.
                    var drift = Mathf.Max(0f, age - item.riseStart - item.riseTime) * CinematicFx.CubeDrift;
                    var here = item.basePosition;
                    here.y = Mathf.Lerp(item.startY, item.riseTo, eased) + drift;
                    item.transform.SetPositionAndRotation(here, rotation);
                    item.transform.localScale = Vector3.one * (item.size * fade);
                    continue;
                }
                // scaleIn stays 0 before ShowClose, then ramps linearly to 1 over CloseScaleIn
                // seconds.
                var scaleIn = closeAt < 0f ? 0f
                    : Mathf.Clamp01((time - closeAt) / Mathf.Max(0.0001f, CinematicFx.CloseScaleIn));
                // Heading advances from the stored angle at orbit degrees per second, counted from
                // ShowClose.
                var heading = item.angle + (closeAt < 0f ? 0f : (time - closeAt) * item.orbit);
                var offset = Quaternion.Euler(0f, heading, 0f) * Vector3.forward * item.radius;
                // Recomputed from the body's core every frame, so close cubes move along with the
                // body.
                item.transform.SetPositionAndRotation(corePosition + offset + Vector3.up * item.height, rotation);
                item.transform.localScale = Vector3.one * (item.size * scaleIn * fade);
            }
            if (floorLight)
            {
                // Moving at 1/0.2 per second brings the light to full in 0.2 seconds.
                lightLevel = Mathf.MoveTowards(lightLevel, 1f, Time.deltaTime / 0.2f);
                floorLight.intensity = CinematicFx.FloorLightIntensity * lightLevel * fade;
            }
        }
        /// <summary>
        /// Per-cube state: the rise fields apply when close is false, the orbit fields when it is
        /// true.
        /// </summary>
        private sealed class Cube
        {
            public Transform transform;
            public float size;
            public bool close;
            public Vector3 basePosition;
            public float startY, riseTo, riseStart, riseTime;
            public float radius, angle, height, orbit;
            public Quaternion rotation;
            public Vector3 axis;
            public float spin;
        }
    }
}
