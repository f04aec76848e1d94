// Stand-in for Unity (absent here): RuntimeAnimatorController holding its clips and, for the stand-in, the layers, states and parameters that an Animator plays over (none until added).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object
    {
        internal sealed class Layer
        {
            internal string name;
            internal readonly List<string> states = new List<string>();
        }

        internal readonly List<Layer> layers = new List<Layer>();
        internal readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();

        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];

        internal float StateLength(string stateName)
        {
            foreach (AnimationClip clip in animationClips)
                if (clip && clip.name == stateName && clip.length > 0f) return clip.length;
            return 1f;
        }
    }
}
