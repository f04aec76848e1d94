// Stand-in for RoR2 (absent here): SceneType, what kind of scene a SceneDef describes.
namespace RoR2
{
    public enum SceneType { Invalid = -1, Menu, Stage, Cutscene, Intermission, UntitledScene }
}
