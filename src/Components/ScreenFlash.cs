using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonMod.Components
{
    /// <summary>
    /// A full-screen color fade drawn on each live camera. It sits in a screen-space canvas placed just
    /// beyond the camera's near clip plane (or an overlay canvas when the camera renders neither of the
    /// first two layers), ramps in, holds, then fades out and destroys itself.
    /// </summary>
    public class ScreenFlash : MonoBehaviour
    {
        /// <summary>
        /// Canvases in camera mode, kept so FitCanvases can follow near-plane changes. Destroyed
        /// entries are pruned only there, so the list may hold dead canvases until it runs.
        /// </summary>
        private static readonly List<Canvas> cameraCanvases = new List<Canvas>();

        private Image image;
        private Material hdrMaterial;
        private Color color;
        private float peak;   // peak opacity
        private float rampIn;   // seconds from 0 to peak, quadratic
        private float hold;   // seconds at peak
        private float fade;   // seconds from peak back to 0, quadratic
        private float time;

        /// <summary>
        /// Returns how many cameras got a flash. Intensity is left at 1 here, so these flashes
        /// never get the HDR boost.
        /// </summary>
        internal static int Play(Color color, float peak, float rampIn, float hold, float fade)
        {
            int count = 0;
            for (int i = 0; i < CameraRigController.readOnlyInstancesList.Count; i++)
            {
                CameraRigController rig = CameraRigController.readOnlyInstancesList[i];
                Camera cam = rig ? rig.sceneCam : null;
                if (cam && cam.isActiveAndEnabled) { Create(cam, color, peak, rampIn, hold, fade); count++; }
            }
            return count;
        }

        internal static bool PlayOn(CameraRigController rig, Color color, float peak, float rampIn, float hold, float fade, float intensity = 1f)
        {
            Camera cam = rig ? rig.sceneCam : null;
            if (!cam || !cam.isActiveAndEnabled) return false;
            Create(cam, color, peak, rampIn, hold, fade, intensity);
            return true;
        }

        /// <summary>Screen-space canvas for one camera with a full-screen fill child; the caller adds the
        /// Image and any components to the fill.</summary>
        internal static GameObject CreateCanvas(Camera cam, string name, out GameObject fill)
        {
            int layer = LayerFor(cam);
            GameObject go = new GameObject(name);
            Canvas canvas = go.AddComponent<Canvas>();
            if (layer >= 0)
            {
                go.layer = layer;
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = cam;
                canvas.planeDistance = PlaneDistance(cam);
                cameraCanvases.Add(canvas);
            }
            else canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The highest value the 16-bit sorting order can hold, so the flash draws over other
            // canvases in its group.
            canvas.sortingOrder = short.MaxValue;

            fill = new GameObject("Fill", typeof(RectTransform));
            fill.layer = go.layer;
            fill.transform.SetParent(go.transform, false);
            RectTransform rt = (RectTransform)fill.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            return go;
        }

        /// <summary>
        /// The offset is half the near plane, held between 0.01 and 0.05. For example, near 0.3
        /// gives 0.3 + 0.05 = 0.35, and near 0.01 gives 0.01 + 0.01 = 0.02.
        /// </summary>
        private static float PlaneDistance(Camera cam) =>
            cam.nearClipPlane + Mathf.Clamp(cam.nearClipPlane * 0.5f, 0.01f, 0.05f);

        /// <summary>Keeps every camera canvas of the given camera just beyond its current near clip plane,
        /// dropping canvases that have been destroyed.</summary>
        internal static void FitCanvases(Camera cam)
        {
            for (int i = cameraCanvases.Count - 1; i >= 0; i--)
            {
                Canvas c = cameraCanvases[i];
                if (!c) { cameraCanvases.RemoveAt(i); continue; }
                if (c.worldCamera == cam && c.planeDistance != PlaneDistance(cam))
                    c.planeDistance = PlaneDistance(cam);
            }
        }

        private static void Create(Camera cam, Color color, float peak, float rampIn, float hold, float fade, float intensity = 1f)
        {
            GameObject go = CreateCanvas(cam, "PhainonScreenFlash", out GameObject fill);
            Image image = fill.AddComponent<Image>();
            image.raycastTarget = false;
            // Starts fully transparent; Apply sets the alpha from the elapsed time.
            image.color = new Color(color.r, color.g, color.b, 0f);
            Material hdr = HdrMaterial(intensity, "PhainonScreenFlashHdr");
            if (hdr) image.material = hdr;

            ScreenFlash flash = go.AddComponent<ScreenFlash>();
            flash.image = image;
            flash.hdrMaterial = hdr;
            flash.color = color;
            flash.peak = Mathf.Clamp01(peak);
            flash.rampIn = Mathf.Max(0f, rampIn);
            flash.hold = Mathf.Max(0f, hold);
            // Fade is floored above zero so the division in Apply is always defined and the flash
            // always ends. A zero rampIn is fine because its branch is then never entered.
            flash.fade = Mathf.Max(0.01f, fade);
            flash.Apply();
        }

        // A copy of the default canvas material tinted above 1 so the fill can exceed normal brightness;
        // null when no boost is requested or the default material has no _Color.
        internal static Material HdrMaterial(float intensity, string name)
        {
            // The tolerance keeps an intensity of exactly 1, or 1 with rounding error, from
            // allocating a material.
            if (intensity <= 1.001f) return null;
            Material source = Canvas.GetDefaultCanvasMaterial();
            if (!source || !source.HasProperty("_Color")) return null;
            // The flash that receives this material owns it and destroys it in OnDestroy. Nothing
            // else releases a HideAndDontSave object.
            Material material = new Material(source) { name = name, hideFlags = HideFlags.HideAndDontSave };
            material.SetColor("_Color", new Color(intensity, intensity, intensity, 1f));
            return material;
        }

        /// <summary>
        /// Returns the lowest of layers 0 and 1 that the camera renders, or -1 to select the
        /// overlay canvas.
        /// </summary>
        private static int LayerFor(Camera cam)
        {
            for (int layer = 0; layer < 2; layer++)
                if ((cam.cullingMask & (1 << layer)) != 0) return layer;
            return -1;
        }

        private void Update()
        {
            time += Time.deltaTime;
            // Total length is rampIn + hold + fade; the object destroys itself after the last
            // frame.
            if (time >= rampIn + hold + fade) { Destroy(gameObject); return; }
            Apply();
        }

        private void OnDestroy()
        {
            if (hdrMaterial) Destroy(hdrMaterial);
        }

        private void Apply()
        {
            float k;
            if (time < rampIn)
            {
                float t = time / rampIn;
                k = t * t;
            }
            else if (time < rampIn + hold)
            {
                k = 1f;
            }
            else
            {
                // Quadratic fall. For example, halfway through a fade gives t = 0.5 and k = 0.25.
                float t = 1f - Mathf.Clamp01((time - rampIn - hold) / fade);
                k = t * t;
            }
            if (image) image.color = new Color(color.r, color.g, color.b, k * peak);
        }
    }
}
