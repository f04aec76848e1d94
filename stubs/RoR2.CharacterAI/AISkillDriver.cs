// Stand-in for RoR2 (absent here): AISkillDriver, one rule of a monster's AI: when (skill, distance, health, sight) it applies, and how it moves, aims and presses.
using UnityEngine;

namespace RoR2.CharacterAI
{
    public partial class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }
        public enum ButtonPressType { Hold, Abstain, TapContinuous }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        public float minUserHealthFraction = float.NegativeInfinity;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity;
        public float maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresTargetNonFlier;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType = TargetType.CurrentEnemy;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public float moveInputScale = 1f;
        public AimType aimType = AimType.AtCurrentEnemy;
        public bool shouldSprint;
        public ButtonPressType buttonPressType = ButtonPressType.Hold;
        public float driverUpdateTimerOverride = -1f;
        public int timesSelected;

        public float minDistanceSqr => minDistance * minDistance;
        public float maxDistanceSqr => maxDistance * maxDistance;
    }
}
