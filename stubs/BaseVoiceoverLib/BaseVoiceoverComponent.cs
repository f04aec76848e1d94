// Stand-in for BaseVoiceoverLib (absent here): a body's voice component with spawn delay, line cooldown and the overridable voice events.
using RoR2;
using UnityEngine;

namespace BaseVoiceoverLib
{
    public partial class BaseVoiceoverComponent : MonoBehaviour
    {
        /// <summary>
        /// Counts a spawn delay down each physics step and calls PlaySpawn when it runs out,
        /// setting a flag so it fires once; a separate cooldown gates CanPlayVoiceline, and
        /// subclasses override the empty hooks.
        /// </summary>
        public static float DefaultSpawnVoicelineDelay = 3f;

        protected CharacterBody body;
        protected HealthComponent healthComponent;
        protected float spawnVoicelineDelay;
        protected bool playedSpawnVoiceline;
        protected float voiceCooldown;

        protected virtual void Awake()
        {
            body = GetComponent<CharacterBody>();
            healthComponent = GetComponent<HealthComponent>();
        }

        protected virtual void Start() => SetSpawnVoicelineDelay();

        protected virtual void SetSpawnVoicelineDelay()
        {
            spawnVoicelineDelay = DefaultSpawnVoicelineDelay;
            voiceCooldown = 0f;
        }

        protected virtual void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (voiceCooldown > 0f) voiceCooldown -= dt;
            if (!playedSpawnVoiceline)
            {
                spawnVoicelineDelay -= dt;
                if (spawnVoicelineDelay <= 0f)
                {
                    playedSpawnVoiceline = true;
                    PlaySpawn();
                }
            }
            FixedUpdateHealth();
        }

        protected virtual void FixedUpdateHealth() { }

        protected virtual void OnDestroy() { }

        public virtual bool ComponentEnableVoicelines() => true;

        public virtual void PlaySpawn() { }

        public virtual void PlayDeath() { }

        public bool CanPlayVoiceline() => voiceCooldown <= 0f && ComponentEnableVoicelines();

        public void SetVoiceCooldown(float cooldown) => voiceCooldown = cooldown;
    }
}
