/*
 * Gives the RigClothWeight base the child name "KhaslanaRig" and its fade-out, fade-in and
 * forced-weight values, read from static fields that all instances share.
 */
namespace PhainonMod.Components
{
    public class KhaslanaClothWeight : RigClothWeight
    {
        protected override string RigChildName => "KhaslanaRig";
        protected override float FadeOutTime => fadeOutTime;
        protected override float FadeInTime => fadeInTime;
        protected override float ForcedWeight => forcedWeight;

        public static float fadeOutTime = 0.1f;
        public static float fadeInTime = 0.3f;
        internal static float forcedWeight = -1f;
    }
}
