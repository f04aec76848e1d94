// Stand-in for RoR2 (absent here): DotController, damage-over-time stacks on a victim that tick damage each interval.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class DotController : MonoBehaviour
    {
        public enum DotIndex { None = -1, Bleed, Burn, Helfire, PercentBurn, Poison, Blight, SuperBleed, StrongerBurn, Fracture, Count }

        public class DotStack
        {
            public DotIndex dotIndex;
            public GameObject attackerObject;
            public float timer;
            public float damage;
        }

        private static readonly Dictionary<GameObject, DotController> controllers = new Dictionary<GameObject, DotController>();
        /// <summary>
        /// Every dot type ticks on this one 0.25-second interval in this stub, while in RoR2 each
        /// dot's DotDef sets its own interval.
        /// </summary>
        public const float tickInterval = 0.25f;
        public GameObject victimObject;
        public readonly List<DotStack> dotStackList = new List<DotStack>();
        private float tickTimer;

        public static DotController FindDotController(GameObject victimObject)
            => victimObject && controllers.TryGetValue(victimObject, out var c) && c ? c : null;

        public static void InflictDot(ref InflictDotInfo inflictDotInfo)
        {
            if (!inflictDotInfo.victimObject || inflictDotInfo.dotIndex == DotIndex.None) return;
            if (Items.ImmuneToDebuffBehavior.OverrideDot(inflictDotInfo)) return;
            var controller = FindDotController(inflictDotInfo.victimObject);
            if (!controller)
            {
                controller = inflictDotInfo.victimObject.AddComponent<DotController>();
                controller.victimObject = inflictDotInfo.victimObject;
                controllers[inflictDotInfo.victimObject] = controller;
            }
            var attackerBody = inflictDotInfo.attackerObject ? inflictDotInfo.attackerObject.GetComponent<CharacterBody>() : null;
            // Without a total damage, every dot type ticks for 20% of the attacker's damage here,
            // while RoR2 takes the coefficient from each dot's DotDef.
            float perTick = inflictDotInfo.totalDamage > 0f && inflictDotInfo.duration > 0f
                ? inflictDotInfo.totalDamage * tickInterval / inflictDotInfo.duration
                : (attackerBody ? attackerBody.damage : 1f) * 0.2f * Mathf.Max(inflictDotInfo.damageMultiplier, 1f);
            controller.dotStackList.Add(new DotStack { dotIndex = inflictDotInfo.dotIndex, attackerObject = inflictDotInfo.attackerObject, timer = inflictDotInfo.duration, damage = perTick });
        }

        public bool HasDotActive(DotIndex dotIndex) => dotStackList.Exists(s => s.dotIndex == dotIndex);

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            tickTimer -= dt;
            bool tick = tickTimer <= 0f;
            if (tick) tickTimer += tickInterval;
            var health = victimObject ? victimObject.GetComponent<HealthComponent>() : null;
            for (int i = dotStackList.Count - 1; i >= 0; i--)
            {
                var stack = dotStackList[i];
                stack.timer -= dt;
                // Every tick is coloured as bleed in this stub, whatever the dot, while RoR2 takes
                // the colour from the dot's DotDef.
                if (tick && health && health.alive)
                    health.TakeDamage(new DamageInfo
                    {
                        attacker = stack.attackerObject, damage = stack.damage, position = health.transform.position, procCoefficient = 0f,
                        damageType = DamageType.DoT, dotIndex = stack.dotIndex, damageColorIndex = DamageColorIndex.Bleed,
                    });
                if (stack.timer <= 0f) dotStackList.RemoveAt(i);
            }
            if (dotStackList.Count == 0) Destroy(this);
        }

        private void OnDestroy()
        {
            if (victimObject && controllers.TryGetValue(victimObject, out var c) && c == this) controllers.Remove(victimObject);
        }
    }
}
