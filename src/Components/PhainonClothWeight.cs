/*
 * Drives RigClothWeight for the PhainonRig child, wanting it only while the CharacterMotor reports
 * the body off the ground; the fade times and forced weight are static fields shared by every
 * instance.
 */
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    public class PhainonClothWeight : RigClothWeight
    {
        CharacterMotor motor;

        /// <summary>
        /// With no CharacterMotor this stays false, so Wanted is never true.
        /// </summary>
        public bool airborne => motor && !motor.isGrounded;

        protected override string RigChildName => "PhainonRig";
        protected override float FadeOutTime => fadeOutTime;
        protected override float FadeInTime => fadeInTime;
        protected override float ForcedWeight => forcedWeight;
        protected override float InitialWeight => 0f;
        protected override bool Wanted => airborne;

        protected override void Awake()
        {
            base.Awake();
            motor = GetComponent<CharacterMotor>();
        }

        public static float fadeOutTime = 0.25f;
        public static float fadeInTime = 0.1f;

        internal static float forcedWeight = -1f;
    }
}
