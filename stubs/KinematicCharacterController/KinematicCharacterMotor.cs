// Stand-in for KinematicCharacterController (absent here): KinematicCharacterMotor, the capsule mover under CharacterMotor (position and grounding state only).
using UnityEngine;

namespace KinematicCharacterController
{
    public partial class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        public float CapsuleRadius = 0.5f;
        public float CapsuleHeight = 2f;
        public Vector3 BaseVelocity;
        public float mustUnground;
        public Vector3 TransientPosition => transform.position;
        public Vector3 InitialSimulationPosition { get; private set; }
        public bool MustUnground() => mustUnground > 0f;

        /// <summary>
        /// bypassInterpolation is ignored here: InitialSimulationPosition is always reset, unlike
        /// KinematicCharacterMotor, which resets it only when that flag is true.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            transform.position = position;
            InitialSimulationPosition = position;
        }

        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true) => transform.rotation = rotation;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true) { SetPosition(position); SetRotation(rotation); }
        public void ForceUnground(float time = 0.1f) => mustUnground = Mathf.Max(mustUnground, time);
        public bool movementCollisionsSolvingActive { get; private set; } = true;
        public bool groundSolvingActive { get; private set; } = true;
        public int CollidableLayers { get; private set; }
        public void SetMovementCollisionsSolvingActivation(bool movementCollisionsSolvingActive) => this.movementCollisionsSolvingActive = movementCollisionsSolvingActive;
        public void SetGroundSolvingActivation(bool stabilitySolvingActive) => groundSolvingActive = stabilitySolvingActive;
        /// <summary>
        /// The mask is every layer but the body's own, whereas KinematicCharacterMotor builds it
        /// from the physics layer collision matrix.
        /// </summary>
        public void RebuildCollidableLayers() => CollidableLayers = ~(1 << gameObject.layer);

        private void Awake() { if (!Capsule) Capsule = GetComponent<CapsuleCollider>(); if (Capsule) { CapsuleRadius = Capsule.radius; CapsuleHeight = Capsule.height; } }
        private void FixedUpdate() { if (mustUnground > 0f) mustUnground -= Time.fixedDeltaTime; }
    }
}
