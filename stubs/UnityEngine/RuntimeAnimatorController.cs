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

        // Stand-in: declares a layer (by name) and returns its index.
        public int AddLayer(string layerName)
        {
            layers.Add(new Layer { name = layerName });
            return layers.Count - 1;
        }

        // Stand-in: declares a state on a layer; its length is the clip of the same name's, else 1 s.
        public void AddState(int layerIndex, string stateName)
        {
            if (!layers[layerIndex].states.Contains(stateName)) layers[layerIndex].states.Add(stateName);
        }

        // Stand-in: declares a parameter.
        public void AddParameter(string parameterName, AnimatorControllerParameterType type)
        {
            parameterList.RemoveAll(p => p.name == parameterName);
            parameterList.Add(new AnimatorControllerParameter { name = parameterName, type = type });
        }

        internal float StateLength(string stateName)
        {
            foreach (AnimationClip clip in animationClips)
                if (clip && clip.name == stateName && clip.length > 0f) return clip.length;
            return 1f;
        }
    }
}
