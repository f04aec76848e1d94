// Stand-in for Unity post-processing (absent here): PostProcessProfile, a list of effect settings.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings => (T)AddSettings(CreateInstance<T>());

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType())) throw new System.InvalidOperationException("an effect of this type is already in the profile");
            effect.name = effect.GetType().Name;
            settings.Add(effect);
            return effect;
        }

        public void RemoveSettings<T>() where T : PostProcessEffectSettings => RemoveSettings(typeof(T));

        public void RemoveSettings(System.Type type)
        {
            if (settings.RemoveAll(s => s && s.GetType() == type) == 0) throw new System.InvalidOperationException("no effect of this type in the profile");
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings => HasSettings(typeof(T));
        public bool HasSettings(System.Type type) => settings.Exists(s => s && s.GetType() == type);

        public T GetSetting<T>() where T : PostProcessEffectSettings => (T)settings.Find(s => s && s.GetType() == typeof(T));

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }
}
