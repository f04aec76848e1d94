using EntityStates;
using EntityStates.Commando;
using PhainonMod.Components;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// Phainon's death state, wired into the body's CharacterDeathBehavior by Wire().
    /// After the vanilla death actions: a ragdoll, a missing model or a brittle death stay
    /// vanilla; otherwise a death clip is played if the animator has one (corpse kept), and
    /// failing that the pose is frozen and the model dissolves through the teleport-out
    /// overlay, which destroys it at the end (no corpse).
    /// On the server, an unconfirmed death is logged and the body respawned at its foot position.
    /// </summary>
    public class PhainonDeath : DeathState
    {
        /// <summary>
        /// No-clip dissolve timing: a still frame of DissolveDelay, then the DissolveDuration fade.
        /// </summary>
        public static float DissolveDelay = 0.3f;

        /// <summary>
        /// The no-clip dissolve lasts 1.5 s in all: a 0.3 s still frame, then a 1.2 s fade.
        /// </summary>
        public static float DissolveDuration = 1.2f;

        /// <summary>
        /// Layers are tried in the order listed, and then states within each layer. The first state
        /// found is the one played.
        /// </summary>
        static readonly string[] DeathStates = { "Death", "Die" };
        static readonly string[] DeathLayers = { "FullBody, Override", "Body" };

        Animator frozen;

        // Server: unconfirmed-death handling.
        bool unconfirmedServer;
        bool respawned;
        Vector3 deathFootPosition;

        public override void OnEnter()
        {
            // Log before the vanilla death actions, while the master and its state are intact.
            if (Hooks.DeathBackstop.IsUnconfirmedDeath(characterBody))
            {
                unconfirmedServer = true;
                // The foot position is captured before the vanilla death actions run. The respawn
                // later uses this position.
                deathFootPosition = characterBody.footPosition;
                Hooks.DeathBackstop.LogUnconfirmedDeath(characterBody);
            }

            base.OnEnter();

            Transform model = cachedModelTransform;
            string who = characterBody ? characterBody.name : gameObject.name;

            if (!model)
            {
                Log.Info($"Death: {who}: no model left (void death / destroyModelOnDeath): vanilla");
                return;
            }

            // A ragdoll model keeps the vanilla death, so it is neither frozen nor dissolved.
            if (model.GetComponent<RagdollController>())
            {
                Log.Info($"Death: {who}: ragdoll (vanilla Commando death)");
                return;
            }

            if (isBrittle)
            {
                Log.Info($"Death: {who}: brittle (Shaped Glass): vanilla shatter");
                return;
            }

            Animator animator = GetModelAnimator();

            if (TryPlayDeathClip(animator, out string clip))
            {
                Log.Info($"Death: {who}: death clip {clip}; corpse kept");
                return;
            }

            // A corpse exists only where a death clip holds the last pose. Otherwise:
            CharacterModel characterModel = model.GetComponent<CharacterModel>();

            if (!characterModel)
            {
                Log.Warning($"Death: {who}: no CharacterModel on {model.name}: model destroyed");
                DestroyModel();
                return;
            }

            if (animator)
            {
                animator.speed = 0f; // pose frozen; Update() keeps it so
                frozen = animator;
            }

            // The game's own teleport-out overlay under the still frame.
            TemporaryOverlayInstance fade =
                TeleportOutController.AddTPOutEffect(characterModel, 0f, 1f, DissolveDuration, -DissolveDelay);

            if (fade != null)
            {
                // The overlay destroys the model object when it ends, not just its own component.
                fade.destroyComponentOnEnd = false;
                fade.destroyObjectOnEnd = true; // the model is destroyed when the overlay ends
                fade.destroyEffectPrefab =
                    Run.instance ? Run.instance.GetTeleportEffectPrefab(gameObject) : null;
                fade.destroyEffectChildString = "Chest";
                fade.transmit = false;              // effect-only component: keep it local
            }

            Log.Info($"Death: {who}: no ragdoll, no death clip: pose frozen, dissolve " +
                     $"{DissolveDelay:0.##} + {DissolveDuration:0.##} s, " +
                     $"then the model is destroyed (no corpse)" +
                     (fade == null ? " [overlay failed: destroying now]" : ""));

            // If the overlay failed, the model is destroyed immediately so that no frozen,
            // undissolved model stays behind.
            if (fade == null)
            {
                DestroyModel();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The respawn happens only once, 2 s after the death state begins, and only for a
            // death flagged as unconfirmed on entry.
            if (unconfirmedServer && !respawned && fixedAge >= 2f
                && characterBody)
            {
                respawned = true;
                Hooks.DeathBackstop.RespawnUnconfirmed(characterBody, deathFootPosition);
            }
        }

        public override void Update()
        {
            base.Update();
            // The speed is set back to zero every frame, so anything that restarts the animator
            // cannot unfreeze the pose.
            if (frozen && frozen.speed != 0f)
            {
                frozen.speed = 0f; // keep the pose frozen
            }
        }

        static bool TryPlayDeathClip(Animator animator, out string clip)
        {
            clip = null;

            if (!animator || !animator.runtimeAnimatorController)
            {
                return false;
            }

            foreach (string layer in DeathLayers)
            {
                // A layer missing from the controller returns -1 and is skipped.
                int layerIndex = animator.GetLayerIndex(layer);

                if (layerIndex < 0)
                {
                    continue;
                }

                foreach (string state in DeathStates)
                {
                    if (animator.HasState(layerIndex, Animator.StringToHash(state)))
                    {
                        animator.CrossFadeInFixedTime(state, 0.1f, layerIndex);
                        clip = layer + "/" + state;
                        return true;
                    }
                }
            }

            return false;
        }

        internal static void Wire()
        {
            GameObject body = Content.PhainonContent.bodyPrefab;
            CharacterDeathBehavior behavior = body ? body.GetComponent<CharacterDeathBehavior>() : null;

            if (!behavior)
            {
                Log.Error("Death: PhainonBody has no CharacterDeathBehavior: death state not changed");
                return;
            }

            // An unresolved state type is reported by its serialized type name.
            string before = behavior.deathState.stateType != null
                ? behavior.deathState.stateType.FullName
                : behavior.deathState.typeName;

            // This replaces the death state on the prefab itself, so every body spawned from it
            // afterwards uses PhainonDeath.
            behavior.deathState = new SerializableEntityStateType(typeof(PhainonDeath));
            Log.Info($"Death: deathState {before} -> PhainonDeath on machine '" +
                     (behavior.deathStateMachine ? behavior.deathStateMachine.customName : "<none>") +
                     $"' (no ragdoll and no death clip: frozen pose + {DissolveDelay + DissolveDuration:0.##} s " +
                     "dissolve, no corpse)");
        }
    }
}
