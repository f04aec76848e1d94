// Stand-in for RoR2 (absent here): GenericCharacterDeath, the state a body enters when it dies.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public partial class GenericCharacterDeath : BaseState
    {
        public static GameObject voidDeathEffect;
        public static float bodyPreservationDuration = 4f;

        public Transform cachedModelTransform;
        public bool isBrittle;
        public bool isVoidDeath;

        public override void OnEnter() => On.EntityStates.GenericCharacterDeath.Chain_OnEnter(s => s.OnEnterBody())(this);

        private void OnEnterBody()
        {
            base.OnEnter();
            cachedModelTransform = GetModelTransform();
            isVoidDeath = healthComponent && (healthComponent.killingDamageType.damageType & DamageType.VoidDeath) != 0;
            isBrittle = characterBody && characterBody.inventory && characterBody.inventory.GetItemCount(RoR2Content.Items.LunarDagger) > 0;
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (characterBody) characterBody.isSprinting = false;
            PlayDeathSound();
            if (isVoidDeath)
            {
                if (voidDeathEffect && characterBody)
                    EffectManager.SpawnEffect(voidDeathEffect, new EffectData { origin = characterBody.corePosition }, false);
                DestroyModel();
            }
            else PlayDeathAnimation();
        }

        // The body's death sound at the model (or the body), unless it died a void death.
        protected virtual void PlayDeathSound()
        {
            if (isVoidDeath) return;
            SfxLocator sfx = GetComponent<SfxLocator>();
            if (!sfx || string.IsNullOrEmpty(sfx.deathSound)) return;
            Transform at = cachedModelTransform ? cachedModelTransform : transform;
            Util.PlaySound(sfx.deathSound, at.gameObject);
        }

        protected virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            int layer = animator.GetLayerIndex("Body");
            if (layer >= 0) animator.CrossFadeInFixedTime("Death", crossfadeDuration, layer);
        }

        public void DestroyModel()
        {
            if (cachedModelTransform)
            {
                Destroy(cachedModelTransform.gameObject);
                cachedModelTransform = null;
            }
        }

        public virtual bool shouldAutoDestroy => true;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && shouldAutoDestroy && fixedAge >= bodyPreservationDuration)
                Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
