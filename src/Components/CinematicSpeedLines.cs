/*
 * Shows a speed-lines texture on a screen overlay canvas for a set time. Play builds the canvas
 * through ScreenFlash, adds a centered square image at a random roll with an optional HDR
 * material, attaches the behaviour and calls Apply once. Update advances the timer, recomputes
 * opacity and scale through Apply, and destroys the overlay when the duration has passed;
 * OnDestroy frees the material.
 */
using RoR2;
using UnityEngine;
using UnityEngine.UI;
namespace PhainonMod.Components
{
    public class CinematicSpeedLines : MonoBehaviour
    {
        private RawImage image;
        private RectTransform rect;
        private Material hdrMaterial;
        private Color tint;
        private float duration;
        private float time;
        internal static bool Play(CameraRigController rig, Color tint, float duration, float intensity = 1f)
        {
            var camera = rig ? rig.sceneCam : null;
            // Returns false and creates nothing when there is no active camera.
            if (!camera || !camera.isActiveAndEnabled) return false;
            var overlay = ScreenFlash.CreateCanvas(camera, "PhainonSpeedLines", out var host);
            var holder = new GameObject("Lines", typeof(RectTransform)) { layer = overlay.layer };
            holder.transform.SetParent(host.transform, false);
            var rect = (RectTransform)holder.transform;
            rect.anchorMax = rect.anchorMin = new Vector2(0.5f, 0.5f);
            // Square that is a little larger than the screen; the whole set turns as one rigid
            // holder around its middle.
            var edge = Mathf.Max(camera.pixelWidth, camera.pixelHeight) * 1.05f;
            rect.sizeDelta = new Vector2(edge, edge);
            // Each play gets a random roll, so repeated bursts do not line up.
            rect.localRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
            var image = holder.AddComponent<RawImage>();
            image.raycastTarget = false;
            image.texture = CinematicFx.SpeedLines;
            var material = ScreenFlash.HdrMaterial(intensity, "PhainonSpeedLinesHdr");
            // With no HDR material the image keeps its default material.
            if (material) image.material = material;
            var behaviour = overlay.AddComponent<CinematicSpeedLines>();
            behaviour.image = image;
            behaviour.hdrMaterial = material;
            behaviour.rect = rect;
            behaviour.tint = tint;
            // Duration is at least 0.05 seconds, which keeps the divisions in Apply finite.
            behaviour.duration = Mathf.Max(0.05f, duration);
            behaviour.Apply();
            return true;
        }
        private void Update()
        {
            time += Time.deltaTime;
            if (time >= duration)
            {
                Destroy(gameObject);
                return;
            }
            Apply();
        }
        private void OnDestroy()
        {
            if (hdrMaterial) Destroy(hdrMaterial);
        }
        private void Apply()
        {
            // The fade-in is capped at half the duration; with 0.4 seconds and LinesFadeIn 0.3 it
            // becomes 0.2.
            var fadeIn = Mathf.Clamp(CinematicFx.LinesFadeIn, 0.001f, duration * 0.5f);
            float alpha;
            if (time < fadeIn)
            {
                // Linear ramp from 0 to 1 during the fade-in.
                alpha = time / fadeIn;
            }
            else
            {
                // ease-out tail
                var fade = Mathf.Clamp01((time - fadeIn) / (duration - fadeIn));
                // Quadratic fall over the remaining time; halfway through the tail, alpha is 0.25.
                alpha = (1f - fade) * (1f - fade);
            }
            // The set eases toward its bigger scale over the whole hold, so it keeps moving while it
            // fades. ease-out over the elapsed life.
            var life = Mathf.Clamp01(time / duration);
            // Scale goes from 1 toward LinesScaleTo; at half the life, ease is 0.75.
            var ease = 1f - (1f - life) * (1f - life);
            if (rect) rect.localScale = Vector3.one * Mathf.Lerp(1f, CinematicFx.LinesScaleTo, ease);
            // Final alpha is the tint's alpha times the ramp times LinesOpacity.
            if (image) image.color = new Color(tint.r, tint.g, tint.b, tint.a * alpha * CinematicFx.LinesOpacity);
        }
    }
}
