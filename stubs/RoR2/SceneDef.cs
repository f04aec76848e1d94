// Stand-in for RoR2 (absent here): SceneDef, the description of a scene (names, type, stage order).
using UnityEngine;

namespace RoR2
{
    public partial class SceneDef : ScriptableObject
    {
        public SceneIndex sceneDefIndex = SceneIndex.Invalid;
        public string nameToken;
        public SceneType sceneType = SceneType.Stage;
        public int stageOrder;
        public string cachedName => name;

        public static SceneDef StandInCreate(string sceneName, int stageOrder, SceneType sceneType = SceneType.Stage)
        {
            var def = CreateInstance<SceneDef>();
            def.name = sceneName;
            def.nameToken = "MAP_" + sceneName.ToUpperInvariant() + "_TITLE";
            def.stageOrder = stageOrder;
            def.sceneType = sceneType;
            return def;
        }
    }
}
