// Stand-in for RoR2 (absent here): LayerIndex, the game's physics layers by name with their masks.
using UnityEngine;

namespace RoR2
{
    public partial struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => new LayerMask { value = intVal >= 0 ? 1 << intVal : 0 };
        private LayerIndex(int layer) { intVal = layer; }
        /// <summary>
        /// The layer numbers are fixed here, unlike the game, which looks each layer up by its name
        /// with LayerMask.NameToLayer.
        /// </summary>
        public static readonly LayerIndex ui = new LayerIndex(5);
        public static readonly LayerIndex fakeActor = new LayerIndex(6);
        public static readonly LayerIndex noCollision = new LayerIndex(7);
        public static readonly LayerIndex pickups = new LayerIndex(8);
        public static readonly LayerIndex collideWithCharacterHullOnly = new LayerIndex(9);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(12);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex background = new LayerIndex(16);
        public static readonly LayerIndex ragdoll = new LayerIndex(17);
        public static readonly LayerIndex postProcess = new LayerIndex(20);
        public static LayerIndex GetAppropriateFakeLayerForTeam(TeamIndex teamIndex) => teamIndex == TeamIndex.Player ? fakeActor : noCollision;
    }
}
