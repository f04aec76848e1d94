// Stand-in for RoR2 (absent here): HurtBox, a collider that takes hits for a HealthComponent; live ones are listed for searches.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public partial class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }

        private static readonly List<HurtBox> all = new List<HurtBox>();
        private static readonly List<HurtBox> bullseyes = new List<HurtBox>();
        private static readonly List<HurtBox> priorityTargets = new List<HurtBox>();
        public static readonly ReadOnlyCollection<HurtBox> readOnlyHurtBoxesList = new ReadOnlyCollection<HurtBox>(all);
        public static readonly ReadOnlyCollection<HurtBox> readOnlyPriorityTargetsList = new ReadOnlyCollection<HurtBox>(priorityTargets);

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public bool isSniperTarget;
        public bool isPriorityTarget;
        public bool isIgnoredByFriendlyProjectiles;
        public DamageModifier damageModifier;
        public short indexInGroup = -1;

        public Collider collider => GetComponent<Collider>();
        private TeamIndex explicitTeam = TeamIndex.None;
        public TeamIndex teamIndex
        {
            get => explicitTeam != TeamIndex.None ? explicitTeam : healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
            set => explicitTeam = value;
        }
        public Vector3 center { get { var c = collider; return c ? c.bounds.center : transform.position; } }
        public float volume { get { var c = collider; return c ? c.bounds.size.x * c.bounds.size.y * c.bounds.size.z : 0f; } }

        private void OnEnable()
        {
            all.Add(this);
            if (isBullseye) bullseyes.Add(this);
            if (isPriorityTarget) priorityTargets.Add(this);
        }

        private void OnDisable()
        {
            all.Remove(this);
            bullseyes.Remove(this);
            priorityTargets.Remove(this);
        }

        public static GameObject FindEntityObject(HurtBox hurtBox) => hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : null;
    }
}
