using RoR2;
using UnityEngine;
namespace PhainonMod.Components
{
    // Mirrors the body's out-of-combat state onto the model animator, but only when the animator
    // actually declares the parameter, so models without it see no behaviour change and no spam.
    public class CombatAnimatorParam : MonoBehaviour
    {
        internal const string ParamName = "inCombat";
        /// <summary>
        /// The animator is polled every 0.2 s, not every frame.
        /// </summary>
        private const float Interval = 0.2f;
        private static readonly int ParamHash = Animator.StringToHash(ParamName);
        private CharacterBody body;
        private ModelLocator modelLocator;
        private Animator checkedAnimator;
        private bool checkedHasParam;
        private float timer;
        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            modelLocator = GetComponent<ModelLocator>();
        }
        private void Update()
        {
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            timer = Interval;
            var animator = modelLocator ? modelLocator.modelAnimator : null;
            if (!animator || !body) return;
            // The parameter check is cached per animator instance and repeated only when the
            // model's animator changes.
            if (animator != checkedAnimator)
            {
                if (!animator.runtimeAnimatorController) return; // not built yet, check again later
                checkedAnimator = animator;
                checkedHasParam = HasBool(animator);
            }
            // inCombat is the inverse of outOfCombat.
            if (checkedHasParam) animator.SetBool(ParamHash, !body.outOfCombat);
        }
        private static bool HasBool(Animator animator)
        {
            var parameters = animator.parameters;
            for (var i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                // Only a bool with that name counts; a float or trigger of the same name is
                // ignored.
                if (parameter.nameHash == ParamHash && parameter.type == AnimatorControllerParameterType.Bool)
                    return true;
            }
            return false;
        }
    }
}
