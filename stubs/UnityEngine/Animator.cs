// Stand-in for Unity (absent here): Animator playing named states per layer of its controller (time advances with Time.time at its speed, and by Update), cross-fades, and a parameter store.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        [System.Serializable]
        private sealed class PlayingState
        {
            internal string name;
            internal int shortHash, fullHash;
            internal float length = 1f, time;
        }

        [System.Serializable]
        private sealed class LayerState
        {
            internal PlayingState current, next;
            internal float fadeDuration, fadeElapsed;
            internal float weight;
        }

        private RuntimeAnimatorController controller;
        private readonly List<LayerState> layerStates = new List<LayerState>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private float syncedAt = float.NaN;

        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => controller && isActiveAndEnabled;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                layerStates.Clear();
                floats.Clear(); ints.Clear(); bools.Clear();
                if (!value) return;
                for (int i = 0; i < value.layers.Count; i++) layerStates.Add(new LayerState { weight = i == 0 ? 1f : 0f });
                foreach (var p in value.parameterList)
                {
                    if (p.type == AnimatorControllerParameterType.Float) floats[p.nameHash] = p.defaultFloat;
                    else if (p.type == AnimatorControllerParameterType.Int) ints[p.nameHash] = p.defaultInt;
                    else bools[p.nameHash] = p.defaultBool;
                }
                for (int i = 0; i < value.layers.Count; i++)
                    if (value.layers[i].states.Count > 0) layerStates[i].current = MakeState(i, value.layers[i].states[0], 0f);
                syncedAt = Time.time;
            }
        }

        public int layerCount => controller ? controller.layers.Count : 0;
        public AnimatorControllerParameter[] parameters => controller ? controller.parameterList.ToArray() : new AnimatorControllerParameter[0];

        public string GetLayerName(int layerIndex) => controller.layers[layerIndex].name;
        public int GetLayerIndex(string layerName)
        {
            for (int i = 0; i < layerCount; i++) if (controller.layers[i].name == layerName) return i;
            return -1;
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        private string FindState(int layerIndex, int hash)
        {
            var layer = controller.layers[layerIndex];
            return layer.states.FirstOrDefault(s => StringToHash(s) == hash || StringToHash(layer.name + "." + s) == hash);
        }

        public bool HasState(int layerIndex, int stateID) => controller && layerIndex >= 0 && layerIndex < layerCount && FindState(layerIndex, stateID) != null;

        private PlayingState MakeState(int layerIndex, string stateName, float time)
        {
            string layerName = controller.layers[layerIndex].name;
            return new PlayingState
            {
                name = stateName,
                shortHash = StringToHash(stateName),
                fullHash = StringToHash(layerName + "." + stateName),
                length = controller.StateLength(stateName),
                time = time,
            };
        }

        // The layer a state plays on (-1: the first layer that declares it, else the base layer); -1 when there is none.
        private int ResolveLayer(string stateName, int layer)
        {
            if (layerCount == 0 || layer >= layerCount) return -1;
            if (layer >= 0) return layer;
            for (int i = 0; i < layerCount; i++) if (controller.layers[i].states.Contains(stateName)) return i;
            return 0;
        }

        // A hash names a declared state (short or full path); an undeclared hash plays as an unnamed state with that short hash.
        private PlayingState StateFor(int layerIndex, int stateNameHash, float time)
        {
            string stateName = FindState(layerIndex, stateNameHash);
            // A hash that no layer declares still becomes the playing state here, as an unnamed
            // state; Unity warns that the state could not be found and leaves the layer as it was.
            if (stateName != null) return MakeState(layerIndex, stateName, time);
            return new PlayingState { name = null, shortHash = stateNameHash, fullHash = stateNameHash, time = time };
        }

        private int LayerForHash(int stateNameHash, int layer)
        {
            if (layerCount == 0 || layer >= layerCount) return -1;
            if (layer >= 0) return layer;
            for (int i = 0; i < layerCount; i++) if (FindState(i, stateNameHash) != null) return i;
            return 0;
        }

        private void Begin(int layerIndex, PlayingState state, float fadeSeconds)
        {
            // The new state shows at once in the state info and in IsInTransition; Unity applies
            // Play and cross-fades on the animator's next update.
            Sync();
            var layer = layerStates[layerIndex];
            if (fadeSeconds > 0f && layer.current != null)
            {
                layer.next = state;
                layer.fadeDuration = fadeSeconds;
                layer.fadeElapsed = 0f;
            }
            else
            {
                layer.current = state;
                layer.next = null;
            }
        }

        private static float TimeFromNormalized(float normalizedTime, float length) => float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * length;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int index = ResolveLayer(stateName, layer);
            if (index < 0) return;
            // A name that no layer declares still plays here, on the base layer when no layer is
            // given; Unity warns and leaves the layer unchanged.
            var state = MakeState(index, stateName, 0f);
            state.time = TimeFromNormalized(normalizedTime, state.length);
            Begin(index, state, 0f);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int index = LayerForHash(stateNameHash, layer);
            if (index < 0) return;
            var state = StateFor(index, stateNameHash, 0f);
            state.time = TimeFromNormalized(normalizedTime, state.length);
            Begin(index, state, 0f);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            int index = ResolveLayer(stateName, layer);
            if (index < 0) return;
            Begin(index, MakeState(index, stateName, fixedTimeOffset), fixedTransitionDuration);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            int index = LayerForHash(stateHashName, layer);
            if (index < 0) return;
            Begin(index, StateFor(index, stateHashName, fixedTimeOffset), fixedTransitionDuration);
        }

        // Brings the layers up to Time.time (an animator advances while it is active and enabled).
        private void Sync()
        {
            float now = Time.time;
            if (!float.IsNaN(syncedAt) && now > syncedAt && isActiveAndEnabled) Advance((now - syncedAt) * speed);
            syncedAt = now;
        }

        public void Update(float deltaTime)
        {
            Sync();
            Advance(deltaTime * speed);
        }

        private void Advance(float seconds)
        {
            foreach (var layer in layerStates)
            {
                if (layer.current != null) layer.current.time += seconds;
                if (layer.next == null) continue;
                layer.next.time += seconds;
                layer.fadeElapsed += Mathf.Abs(seconds);
                if (layer.fadeElapsed >= layer.fadeDuration)
                {
                    layer.current = layer.next;
                    layer.next = null;
                }
            }
        }

        /// <summary>
        /// Speed and speedMultiplier are always 1 in this stub; Unity reports the state's own
        /// values.
        /// </summary>
        private AnimatorStateInfo Info(PlayingState state) => state == null ? default : new AnimatorStateInfo
        {
            shortNameHash = state.shortHash,
            fullPathHash = state.fullHash,
            length = state.length,
            normalizedTime = state.length > 0f ? state.time / state.length : 0f,
            speed = 1f,
            speedMultiplier = 1f,
        };

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { Sync(); return Info(layerStates[layerIndex].current); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { Sync(); return Info(layerStates[layerIndex].next); }
        public bool IsInTransition(int layerIndex) { Sync(); return layerStates[layerIndex].next != null; }

        /// <summary>
        /// Any name is stored here, declared or not; Unity warns that the parameter does not exist
        /// and sets nothing.
        /// </summary>
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        /// <summary>
        /// The damping arguments are ignored and the value is set at once; Unity moves the
        /// parameter toward the value over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out float value) ? value : 0f;
        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out int value) ? value : 0;
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out bool value) && value;
        /// <summary>
        /// The trigger stays set until ResetTrigger, since nothing here consumes it; in Unity a
        /// transition that fires on it resets it.
        /// </summary>
        public void SetTrigger(string name) => bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => bools[id] = true;
        public void ResetTrigger(string name) => bools[StringToHash(name)] = false;
        public void ResetTrigger(int id) => bools[id] = false;
    }
}
