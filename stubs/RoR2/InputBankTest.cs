// Stand-in for RoR2 (absent here): InputBankTest, a body's current input (buttons, aim and move direction) as the player or AI sets it.
using UnityEngine;

namespace RoR2
{
    public partial class InputBankTest : MonoBehaviour
    {
        public partial struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool hasPressBeenClaimed;
            internal int pushFrame;
            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
                pushFrame = Time.frameCount;
            }

            // A button not pushed during this frame has had its frame: its edge ends.
            internal void Settle()
            {
                if (pushFrame != Time.frameCount) wasDown = down;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState interact;
        public ButtonState jump;
        public ButtonState sprint;
        public ButtonState activateEquipment;
        public ButtonState ping;
        public Vector3 moveVector;
        private Vector3 _aimDirection = Vector3.forward;
        public Vector3 aimOriginOverride;
        public bool usesAimOriginOverride;
        private CharacterBody characterBody;

        public Vector3 aimDirection
        {
            get => _aimDirection;
            set => _aimDirection = value.sqrMagnitude > 0f ? value.normalized : Vector3.forward;
        }

        public Vector3 aimOrigin
        {
            get
            {
                if (usesAimOriginOverride) return aimOriginOverride;
                if (!characterBody) characterBody = GetComponent<CharacterBody>();
                return characterBody ? characterBody.aimOrigin : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        // Edges last one frame: a push made before a frame shows in that frame's FixedUpdate, a push made during a
        // frame's Update shows in the next frame's FixedUpdate; then LateUpdate settles the button.
        private void LateUpdate()
        {
            skill1.Settle(); skill2.Settle(); skill3.Settle(); skill4.Settle(); interact.Settle(); jump.Settle();
            sprint.Settle(); activateEquipment.Settle(); ping.Settle();
        }
    }
}
