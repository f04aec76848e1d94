using KinematicCharacterController;
using PhainonMod.SkillStates.Base;
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// Fades the rig's cloth chains with the body's state: they fade out while a
    /// state machine is busy and fade back in once all are free. The chains are the
    /// DynamicBone components on the model child named by <see cref="RigChildName"/>.
    /// A jump of the rig larger than the teleport distance resets the chains.
    /// </summary>
    public abstract class RigClothWeight : MonoBehaviour
    {
        /// <summary>
        /// The distance is compared squared against 25, per frame.
        /// </summary>
        private const float TeleportDistance = 5f;

        /// <summary>
        /// Cloth weight driven directly by the owning state instead of the
        /// busy/free fade. Negative keeps the busy-driven fade.
        /// </summary>
        protected abstract float ForcedWeight { get; }

        protected virtual float InitialWeight => 1f;

        public float weight { get; private set; } = 1f;
        public bool busy { get; private set; }

        /// <summary>
        /// How many times a teleport of the rig reset the chains.
        /// </summary>
        public int teleportResets { get; private set; }

        /// <summary>
        /// Switches the cloth off at once; the next fade-in from zero resets the
        /// chains first.
        /// </summary>
        internal void SnapOff()
        {
            weight = 0f;
            // The chains are reset only when the next fade-in starts from zero weight.
            restartOnFadeIn = true;
            if (!ResolveChains()) return;
            foreach (var chain in chains)
            {
                if (chain) chain.SetWeight(0f);
            }
        }

        /// <summary>False keeps the cloth fading out even while nothing is busy.</summary>
        protected virtual bool Wanted => true;

        protected abstract string RigChildName { get; }
        protected abstract float FadeOutTime { get; }
        protected abstract float FadeInTime { get; }

        private ModelLocator modelLocator;
        private EntityStateMachine[] machines;
        private DynamicBone[] chains;
        private bool chainsResolved;
        private Vector3 lastRigPosition;
        private bool hasLastRigPosition;
        private bool restartOnFadeIn;

        protected virtual void Awake()
        {
            weight = InitialWeight;
            modelLocator = GetComponent<ModelLocator>();
            // A machine that is missing stays null and is skipped by the busy check.
            machines = new[]
            {
                EntityStateMachine.FindByCustomName(gameObject, "Body"),
                EntityStateMachine.FindByCustomName(gameObject, "Weapon"),
                EntityStateMachine.FindByCustomName(gameObject, "Form"),
            };
        }

        private void Update()
        {
            // Cloth teleport reset: a rig jump beyond the teleport distance in one
            // frame resets the chains instead of letting them trail behind.
            if (!ResolveChains() || !chains[0] || !chains[0].isActiveAndEnabled) return;
            var rigPosition = chains[0].transform.position;
            if (hasLastRigPosition)
            {
                var chainJump = rigPosition - lastRigPosition;
                if (chainJump.sqrMagnitude > TeleportDistance * TeleportDistance)
                {
                    foreach (var chain in chains)
                    {
                        if (chain) chain.ResetParticlesPosition();
                    }

                    teleportResets++;
                }
            }
            // Updated every frame, so a jump is measured across one frame only.
            lastRigPosition = rigPosition;
            hasLastRigPosition = true;

            busy = false;
            foreach (var machine in machines)
            {
                if (machine && !CinematicHold.IsFree(machine))
                {
                    busy = true;
                    break;
                }
            }

            // A non-negative forced weight replaces the fade and is clamped to 0..1. The busy
            // state is still computed.
            if (ForcedWeight >= 0f)
            {
                weight = Mathf.Clamp01(ForcedWeight);
            }
            else
            {
                var wanted = !busy && Wanted;
                // Resets only when the weight is fully at zero, not during a fade-out that was cut
                // short.
                if (wanted && restartOnFadeIn && weight <= 0f)
                {
                    restartOnFadeIn = false;
                    // Only on a fade-in that actually starts from off.
                    foreach (var chain in chains)
                    {
                        if (chain) chain.ResetParticlesPosition();
                    }
                }
                var fade = wanted ? FadeInTime : FadeOutTime;
                // For example, with a 0.5 s fade at 60 fps, each frame moves 1/30 and a full fade
                // takes 0.5 s. A zero or negative fade time snaps the weight at once.
                weight = fade > 0f
                    ? Mathf.MoveTowards(weight, wanted ? 1f : 0f, Time.deltaTime / fade)
                    : (wanted ? 1f : 0f);
            }

            foreach (var chain in chains)
            {
                if (chain) chain.SetWeight(weight);
            }
        }

        private bool ResolveChains()
        {
            if (!chainsResolved)
            {
                // Resolved once. A missing model or rig child leaves an empty array, which makes
                // every later call return false.
                chainsResolved = true;
                var modelTransform = modelLocator ? modelLocator.modelTransform : null;
                var rig = modelTransform ? modelTransform.Find(RigChildName) : null;
                chains = rig ? rig.GetComponents<DynamicBone>() : new DynamicBone[0];
            }

            return chains.Length > 0;
        }
    }
}
