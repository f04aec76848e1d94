// Stand-in for Unity post-processing (absent here): PostProcessVolume holding its profile, weight and priority; enabled volumes are listed for the layers to blend.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class PostProcessVolume : MonoBehaviour
    {
        internal static readonly List<PostProcessVolume> live = new List<PostProcessVolume>();
        internal static int settingsVersion;

        private PostProcessProfile own;

        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float weight = 1f;
        public float priority;

        // Like Unity: the first read of profile makes this volume's own copy of the shared profile.
        public PostProcessProfile profile
        {
            get
            {
                if (!own && sharedProfile)
                {
                    own = ScriptableObject.CreateInstance<PostProcessProfile>();
                    own.name = sharedProfile.name + " (Instance)";
                    foreach (var effect in sharedProfile.settings)
                    {
                        var copy = (PostProcessEffectSettings)ScriptableObject.CreateInstance(effect.GetType());
                        copy.active = effect.active;
                        foreach (var parameterField in effect.ParameterFields())
                            ((ParameterOverride)parameterField.GetValue(copy)).SetFrom((ParameterOverride)parameterField.GetValue(effect));
                        own.AddSettings(copy);
                    }
                    sharedProfile = own;
                }
                return own ? own : sharedProfile;
            }
            set { own = value; sharedProfile = value; }
        }

        internal PostProcessProfile profileRef => own ? own : sharedProfile;

        public static void DispatchVolumeSettingsChangedEvent() => settingsVersion++;

        private void OnEnable() { if (!live.Contains(this)) live.Add(this); }
        private void OnDisable() => live.Remove(this);
    }
}
