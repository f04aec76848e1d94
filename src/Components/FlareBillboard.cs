/*
 * Spawn makes a quad with the given material, a per-instance tint set through a property block,
 * and an optional point light. Three Ease tracks drive size, opacity and light intensity, and
 * Apply samples them at the current time. LateUpdate moves the quad with a followed target,
 * advances its roll and applies; Face turns it toward every camera before culling and can pull it
 * toward that camera. End eases everything out and destroys it, and Watchdog caps its life at 15
 * seconds.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;
namespace PhainonMod.Components
{
    // Camera-facing quad with a property block tint and eased size, fade and light tracks.
    // It can follow a target, and it is turned toward each camera on Camera.onPreCull.
    internal sealed class FlareBillboard : MonoBehaviour
    {
        private const float Watchdog = 15f;
        private static readonly int TintId = Shader.PropertyToID("_TintColor");
        private MeshRenderer meshRenderer;
        private MaterialPropertyBlock block;
        private Light glow;
        private Transform follow;
        private Vector3 offset;
        private float pull;
        private Vector3 basePosition;
        private Color tint;
        private float spin, angle;
        private Ease size, alpha, light;
        private bool ending;
        private float endAt, bornAt;
        /// <summary>
        /// Returns null without a material; the tracks start fixed at full size, full opacity and
        /// zero light until changed.
        /// </summary>
        internal static FlareBillboard Spawn(string name, Material material, Color tint, Vector3 position,
                                             float size, float spinSpeed,
                                             Color lightColor, float lightRange)
        {
            if (!material) return null;
            var host = new GameObject(name);
            host.transform.position = position;
            host.AddComponent<MeshFilter>().sharedMesh = CinematicFx.Quad;
            var meshRenderer = host.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            var behaviour = host.AddComponent<FlareBillboard>();
            behaviour.meshRenderer = meshRenderer;
            behaviour.block = new MaterialPropertyBlock();
            behaviour.tint = tint;
            behaviour.spin = spinSpeed;
            behaviour.angle = Random.Range(0f, 360f);
            behaviour.bornAt = Time.time;
            // A zero-duration ease returns its target at once.
            behaviour.size = Ease.To(size, size, 0f);
            behaviour.alpha = Ease.To(1f, 1f, 0f);
            behaviour.light = Ease.To(0f, 0f, 0f);
            if (lightRange > 0f)
            {
                var lamp = new GameObject("Light");
                lamp.transform.SetParent(host.transform, false);
                behaviour.glow = lamp.AddComponent<Light>();
                behaviour.glow.type = LightType.Point;
                behaviour.glow.color = lightColor;
                behaviour.glow.range = lightRange;
                behaviour.glow.intensity = 0f;
                behaviour.glow.shadows = LightShadows.None;
            }
            behaviour.Apply();
            return behaviour;
        }
        internal FlareBillboard Follow(Transform target, Vector3 worldOffset, float towardCamera = 0f)
        {
            follow = target;
            offset = worldOffset;
            pull = towardCamera;
            if (target)
            {
                // Snaps to the target at once, so the first frame is already placed.
                basePosition = target.position + worldOffset;
                transform.position = basePosition;
            }
            return this;
        }
        internal void SizeTo(float target, float duration)
        {
            // Starts from the value sampled now, so retargeting mid-ease does not jump.
            size = Ease.To(size.Value(Time.time), target, duration);
        }
        internal void LightTo(float target, float duration)
        {
            light = Ease.To(light.Value(Time.time), target, duration);
        }
        internal void FadeIn(float duration)
        {
            // Restarts from fully transparent, whatever the current opacity.
            alpha = Ease.To(0f, 1f, duration);
            Apply();
        }
        internal void End(float duration, float scaleBy = 1f)
        {
            if (ending) return;
            ending = true;
            var time = Time.time;
            // scaleBy sets the final size: size 2 with scaleBy 3 grows to 6 while it fades.
            size = Ease.To(size.Value(time), size.Value(time) * scaleBy, duration);
            alpha = Ease.To(alpha.Value(time), 0f, duration);
            light = Ease.To(light.Value(time), 0f, duration);
            // LateUpdate destroys the flare once this time is reached.
            endAt = time + Mathf.Max(0f, duration);
            if (duration <= 0f) Destroy(gameObject);
        }
        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps the static camera event
        /// from calling a disabled flare.
        /// </summary>
        private void OnEnable() { Camera.onPreCull += Face; }
        private void OnDisable() { Camera.onPreCull -= Face; }
        private void LateUpdate()
        {
            var time = Time.time;
            if ((ending && time >= endAt) || time - bornAt > Watchdog)
            {
                Destroy(gameObject);
                return;
            }
            if (follow)
            {
                basePosition = follow.position + offset;
                transform.position = basePosition;
            }
            angle += spin * Time.deltaTime;
            Apply();
        }
        private void Apply()
        {
            var time = Time.time;
            // The floor of 0.0001 avoids a zero scale.
            transform.localScale = Vector3.one * Mathf.Max(0.0001f, size.Value(time));
            var opacity = Mathf.Clamp01(alpha.Value(time));
            // All four tint channels are scaled by opacity.
            block.SetColor(TintId, new Color(tint.r * opacity, tint.g * opacity,
                                             tint.b * opacity, tint.a * opacity));
            meshRenderer.SetPropertyBlock(block);
            // Light intensity is also scaled by opacity, so it dims with the fade.
            if (glow) glow.intensity = light.Value(time) * opacity;
        }
        private void Face(Camera camera)
        {
            // The !this check skips a destroyed instance.
            if (!camera || !this) return;
            var eye = camera.transform;
            if (follow && pull > 0f)
            {
                var toCamera = eye.position - basePosition;
                // Moves the quad pull units from its base toward each camera in turn; it stays on
                // the base when the camera is almost there.
                transform.position = basePosition + (toCamera.sqrMagnitude > 1e-4f
                                                         ? toCamera.normalized * pull : Vector3.zero);
            }
            var toMe = transform.position - eye.position;
            if (toMe.sqrMagnitude < 1e-6f) return;
            // Faces away from the camera with the camera's up, so the quad stays upright in view,
            // then rolls by angle around the view axis.
            transform.rotation = Quaternion.LookRotation(toMe, eye.up) * Quaternion.Euler(0f, 0f, angle);
        }
        private struct Ease
        {
            public float from, to, start, duration;
            public float Value(float time)
            {
                var fraction = duration > 0f ? Mathf.Clamp01((time - start) / duration) : 1f;
                // Smoothstep easing: a fraction of 0.25 gives 0.15625 and 0.5 gives 0.5.
                return Mathf.Lerp(from, to, fraction * fraction * (3f - 2f * fraction));
            }
            public static Ease To(float current, float target, float duration)
            {
                return new Ease { from = current, to = target, start = Time.time, duration = duration };
            }
        }
    }
}
