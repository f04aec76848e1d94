// Stand-in for Unity post-processing (absent here): PostProcessLayer; GetSettings blends, by priority and weight, the overridden values of every enabled global volume on its volume layers.
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class PostProcessLayer : MonoBehaviour
    {
        public LayerMask volumeLayer = ~0;

        /// <summary>
        /// This stub builds a new settings object on each call from global volumes only; Unity
        /// returns its layer's reused settings and blends local volumes too.
        /// </summary>
        public T GetSettings<T>() where T : PostProcessEffectSettings
        {
            var blended = ScriptableObject.CreateInstance<T>();
            var fields = blended.ParameterFields().ToList();
            foreach (var volume in PostProcessVolume.live.Where(v => v && v.isActiveAndEnabled && v.isGlobal).OrderBy(v => v.priority))
            {
                if ((volumeLayer.value & (1 << volume.gameObject.layer)) == 0) continue;
                var profile = volume.profileRef;
                var effect = profile ? profile.GetSetting<T>() : null;
                float t = Mathf.Clamp01(volume.weight);
                if (!effect || !effect.active || t <= 0f) continue;
                foreach (var field in fields)
                {
                    var source = (ParameterOverride)field.GetValue(effect);
                    if (!source.overrideState) continue;
                    var target = (ParameterOverride)field.GetValue(blended);
                    target.Blend(source, t);
                    target.overrideState = true;
                }
            }
            return blended;
        }
    }
}
