// Stand-in for RoR2 (absent here): LayerIndex, the game's physics layers by name with their masks.
using UnityEngine;

namespace RoR2
{
    public partial struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => new LayerMask { value = intVal >= 0 ? 1 << intVal : 0 };
        public LayerMask collisionMask => mask;
        private LayerIndex(int layer) { intVal = layer; }

        public static readonly LayerIndex invalidLayer = new LayerIndex(-1);
        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex transparentFX = new LayerIndex(1);
        public static readonly LayerIndex ignoreRaycast = new LayerIndex(2);
        public static readonly LayerIndex water = new LayerIndex(4);
        public static readonly LayerIndex ui = new LayerIndex(5);
        public static readonly LayerIndex fakeActor = new LayerIndex(6);
        public static readonly LayerIndex noCollision = new LayerIndex(7);
        public static readonly LayerIndex pickups = new LayerIndex(8);
        public static readonly LayerIndex collideWithCharacterHullOnly = new LayerIndex(9);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(12);
        public static readonly LayerIndex debris = new LayerIndex(13);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex manualRender = new LayerIndex(15);
        public static readonly LayerIndex background = new LayerIndex(16);
        public static readonly LayerIndex ragdoll = new LayerIndex(17);
        public static readonly LayerIndex noDraw = new LayerIndex(18);
        public static readonly LayerIndex prefabBrush = new LayerIndex(19);
        public static readonly LayerIndex postProcess = new LayerIndex(20);
        public static readonly LayerIndex uiWorldSpace = new LayerIndex(21);
        public static readonly LayerIndex playerBody = new LayerIndex(22);
        public static readonly LayerIndex enemyBody = new LayerIndex(23);
        public static readonly LayerIndex triggerZone = new LayerIndex(24);
        public static readonly LayerIndex projectileWorldOnly = new LayerIndex(25);

        public static LayerIndex GetAppropriateLayerForTeam(TeamIndex teamIndex) => teamIndex == TeamIndex.Player ? playerBody : enemyBody;
        public static LayerIndex GetAppropriateFakeLayerForTeam(TeamIndex teamIndex) => teamIndex == TeamIndex.Player ? fakeActor : noCollision;
    }
}
