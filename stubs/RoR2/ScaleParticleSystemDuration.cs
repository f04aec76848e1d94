// Stand-in for RoR2 (absent here): ScaleParticleSystemDuration, which sets its particle systems' speed so they last newDuration instead of initialDuration.
using UnityEngine;

namespace RoR2
{
    public partial class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float initialDuration = 1f;
        public ParticleSystem[] particleSystems = new ParticleSystem[0];
        private float newDurationValue = 1f;

        public float newDuration
        {
            get => newDurationValue;
            set
            {
                newDurationValue = value;
                foreach (ParticleSystem system in particleSystems)
                {
                    if (!system) continue;
                    ParticleSystem.MainModule main = system.main;
                    main.simulationSpeed = value > 0f ? initialDuration / value : 1f;
                }
            }
        }
    }
}
