// Stand-in for RoR2 (absent here): SceneIndex, a SceneDef's place in the SceneCatalog.
namespace RoR2
{
    public enum SceneIndex { Invalid = -1 }
}
