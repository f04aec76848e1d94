// Stand-in for RoR2 (absent here): FootstepHandler, plays a footstep sound (and dust) when the model's animation signals a step.
using UnityEngine;

namespace RoR2
{
    public partial class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString;
        public string sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
        public Transform modelTransformOverride;
        public int footstepCount;

        public void Footstep(string childName)
        {
            footstepCount++;
            var body = GetComponentInParent<CharacterBody>();
            string sound = body && body.isSprinting && !string.IsNullOrEmpty(sprintFootstepOverrideString) ? sprintFootstepOverrideString : baseFootstepString;
            Util.PlaySound(sound, gameObject);
            if (enableFootstepDust && footstepDustPrefab) EffectManager.SimpleEffect(footstepDustPrefab, transform.position, Quaternion.identity, false);
        }
    }
}
