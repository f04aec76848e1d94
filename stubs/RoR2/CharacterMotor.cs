// Stand-in for RoR2 (absent here): CharacterMotor, moves its body each fixed step by velocity, walking input, gravity and root motion, and lands on the ground.
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterMotor : MonoBehaviour, ICharacterGravityParameterProvider, ICharacterFlightParameterProvider
    {
        public struct HitGroundInfo
        {
            public Vector3 velocity;
            public Vector3 position;
            public bool isValidForEffect;
            public bool ownerOnGround;
            public override string ToString() => $"velocity={velocity} position={position}";
        }

        public struct MovementHitInfo
        {
            public Vector3 velocity;
        }

        public delegate void HitGroundDelegate(ref HitGroundInfo hitGroundInfo);

        public event HitGroundDelegate onHitGroundAuthority;
        public event HitGroundDelegate onHitGroundServer;

        public static float StandInFallbackGroundHeight = 0f;

        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        public float mass = 100f;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public bool muteWalkMotion;
        public int jumpCount;
        public bool netIsGrounded;
        public float lastGroundedTime = float.NegativeInfinity;
        private CharacterGravityParameters _gravityParameters;
        private CharacterFlightParameters _flightParameters;
        public KinematicCharacterMotor Motor { get; private set; }
        public CharacterBody body { get; private set; }
        public CapsuleCollider capsuleCollider { get; private set; }

        public CharacterGravityParameters gravityParameters { get => _gravityParameters; set => _gravityParameters = value; }
        public CharacterFlightParameters flightParameters { get => _flightParameters; set => _flightParameters = value; }
        public bool useGravity => _gravityParameters.CheckShouldUseGravity();
        public bool isFlying => _flightParameters.CheckShouldUseFlight();
        public bool isGrounded { get => netIsGrounded; private set => netIsGrounded = value; }
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);
        public float walkSpeed => body ? body.moveSpeed : 7f;
        public float acceleration => body ? body.acceleration : 80f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            Motor = GetComponent<KinematicCharacterMotor>();
            capsuleCollider = GetComponent<CapsuleCollider>();
        }

        private float HalfHeight()
        {
            if (capsuleCollider) return capsuleCollider.height * 0.5f * transform.lossyScale.y;
            return Motor ? Motor.CapsuleHeight * 0.5f : 1f;
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f) return;
            if (isGrounded && force.y < mass * 0.5f && !alwaysApply) force.y = 0f;
            else if (force.y > 0f && Motor) Motor.ForceUnground();
            velocity += force / mass;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        public void AddDisplacement(Vector3 displacement) => rootMotion += displacement;

        public void DisplaceTo(Vector3 position)
        {
            rootMotion = Vector3.zero;
            if (Motor) Motor.SetPosition(position, true); else transform.position = position;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (dt <= 0f) return;
            bool flying = isFlying;
            float control = isGrounded || flying ? 1f : (disableAirControlUntilCollision ? 0f : airControl);
            if (!muteWalkMotion)
            {
                Vector3 target = moveDirection * walkSpeed;
                Vector3 current = flying ? velocity : new Vector3(velocity.x, 0f, velocity.z);
                if (!flying) target.y = 0f;
                Vector3 next = Vector3.MoveTowards(current, target, acceleration * control * dt);
                velocity = flying ? next : new Vector3(next.x, velocity.y, next.z);
            }
            if (!flying && useGravity && !isGrounded) velocity.y += Physics.gravity.y * dt;

            Vector3 position = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;

            bool ungroundLock = Motor && (Motor.MustUnground() || !Motor.groundSolvingActive);
            float half = HalfHeight();
            // The stub finds the ground with one downward raycast on the world layer and uses
            // StandInFallbackGroundHeight when that misses, then snaps the position itself; in the
            // game, the motor gets its grounding from the kinematic character controller's own
            // ground probing.
            float groundY = GroundHeightBelow(position, half);
            bool wasGrounded = isGrounded;
            if (!ungroundLock && velocity.y <= 0f && position.y - half <= groundY + 0.05f && !flying)
            {
                position.y = groundY + half;
                Vector3 impact = velocity;
                velocity.y = 0f;
                isGrounded = true;
                lastGroundedTime = Time.fixedTime;
                if (!wasGrounded)
                {
                    jumpCount = 0;
                    disableAirControlUntilCollision = false;
                    var info = new HitGroundInfo { velocity = impact, position = position + Vector3.down * half, isValidForEffect = true, ownerOnGround = true };
                    onHitGroundAuthority?.Invoke(ref info);
                    if (NetworkServer.active)
                    {
                        onHitGroundServer?.Invoke(ref info);
                        if (body) GlobalEventManager.EnsureInstance().OnCharacterHitGroundServer(body, info);
                    }
                }
            }
            else isGrounded = false;

            if (Motor) { Motor.SetPosition(position, true); Motor.BaseVelocity = velocity; }
            else transform.position = position;
        }

        private float GroundHeightBelow(Vector3 position, float half)
        {
            float reach = half + Mathf.Max(0.5f, -velocity.y * Time.fixedDeltaTime + 0.1f);
            if (Physics.Raycast(position + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, reach + 0.1f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point.y;
            return StandInFallbackGroundHeight;
        }
    }
}
