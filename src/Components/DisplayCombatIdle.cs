/*
 * Every 0.2 seconds it finds the first Animator under this object and, once the controller is
 * initialized, sets its inCombat bool to true whenever it reads false.
 */
using UnityEngine;

namespace PhainonMod.Components
{
    // Keeps the display's inCombat bool set so it stays in its combat idle.
    public class DisplayCombatIdle : MonoBehaviour
    {
        private static readonly int ParamHash = Animator.StringToHash("inCombat");
        private const float Interval = 0.2f;

        private Animator animator;
        private Animator checkedAnimator;
        private bool hasParam;
        private float timer;

        private void OnEnable() => timer = 0f;

        private void Update()
        {
            // OnEnable zeroes the countdown, so the first frame after enabling does the work at
            // once.
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            timer = Interval;

            if (!animator)
            {
                animator = GetComponentInChildren<Animator>();
                if (!animator) return;
            }
            if (!animator.runtimeAnimatorController || !animator.isInitialized) return;
            // Parameters are scanned once per Animator instance; without a bool inCombat, hasParam
            // stays false and SetBool is never called.
            if (animator != checkedAnimator)
            {
                checkedAnimator = animator;
                hasParam = false;
                foreach (var p in animator.parameters)
                {
                    if (p.nameHash == ParamHash && p.type == AnimatorControllerParameterType.Bool) { hasParam = true; break; }
                }
            }
            if (hasParam && !animator.GetBool(ParamHash)) animator.SetBool(ParamHash, true);
        }
    }
}
