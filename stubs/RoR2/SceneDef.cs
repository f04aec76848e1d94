// Stand-in for RoR2 (absent here): SceneDef, the description of a scene (names, type, stage order).
using UnityEngine;

namespace RoR2
{
    public partial class SceneDef : ScriptableObject
    {
        public SceneIndex sceneDefIndex = SceneIndex.Invalid;
        public string baseSceneNameOverride;
        public string nameToken;
        public string subtitleToken;
        public SceneType sceneType = SceneType.Stage;
        public int stageOrder;
        public bool isOfflineScene;
        public bool shouldIncludeInLogbook;
        public bool isFinalStage;
        public string cachedName => name;
        public string baseSceneName => string.IsNullOrEmpty(baseSceneNameOverride) ? cachedName : baseSceneNameOverride;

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
