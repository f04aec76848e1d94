// Stand-in for RoR2 (absent here): DamageNumberManager, which shows a number for each damage dealt in the colour DamageColor gives its index; it keeps what it showed.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class DamageNumberManager : MonoBehaviour
    {
        private static DamageNumberManager current;
        public static DamageNumberManager instance => current ? current : (current = new GameObject("DamageNumberManager").AddComponent<DamageNumberManager>());
        public readonly List<(float amount, Color color)> standInShown = new List<(float amount, Color color)>();

        public void SpawnDamageNumber(float amount, Vector3 position, bool crit, TeamIndex teamIndex, DamageColorIndex damageColorIndex)
            => standInShown.Add((amount, DamageColor.FindColor(damageColorIndex)));
    }
}
