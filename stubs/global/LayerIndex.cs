// Stand-in for RoR2 (absent here): a global-namespace LayerIndex that forwards to RoR2.LayerIndex (src/ names the layers both with and without the RoR2 namespace).
public static partial class LayerIndex
{
    public static RoR2.LayerIndex world => RoR2.LayerIndex.world;
    public static RoR2.LayerIndex entityPrecise => RoR2.LayerIndex.entityPrecise;
    public static RoR2.LayerIndex projectile => RoR2.LayerIndex.projectile;
    public static RoR2.LayerIndex postProcess => RoR2.LayerIndex.postProcess;
    public static RoR2.LayerIndex collideWithCharacterHullOnly => RoR2.LayerIndex.collideWithCharacterHullOnly;
    public static RoR2.LayerIndex defaultLayer => RoR2.LayerIndex.defaultLayer;
    public static RoR2.LayerIndex debris => RoR2.LayerIndex.debris;
    public static RoR2.LayerIndex pickups => RoR2.LayerIndex.pickups;
    public static RoR2.LayerIndex fakeActor => RoR2.LayerIndex.fakeActor;
    public static RoR2.LayerIndex noCollision => RoR2.LayerIndex.noCollision;
    public static RoR2.LayerIndex ragdoll => RoR2.LayerIndex.ragdoll;
    public static RoR2.LayerIndex GetAppropriateLayerForTeam(RoR2.TeamIndex teamIndex) => RoR2.LayerIndex.GetAppropriateLayerForTeam(teamIndex);
    public static RoR2.LayerIndex GetAppropriateFakeLayerForTeam(RoR2.TeamIndex teamIndex) => RoR2.LayerIndex.GetAppropriateFakeLayerForTeam(teamIndex);
}
