// Stand-in for RoR2 (absent here): SceneCatalog, the registered SceneDefs and the most recent scene.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public static partial class SceneCatalog
    {
        private static readonly List<SceneDef> sceneDefs = new List<SceneDef>();
        public static ResourceAvailability availability;
        public static SceneDef mostRecentSceneDef { get; private set; }
        public static event Action<SceneDef> onMostRecentSceneDefChanged;
        public static IReadOnlyList<SceneDef> allSceneDefs => sceneDefs;
        public static int sceneDefCount => sceneDefs.Count;

        public static void StandInAdd(IEnumerable<SceneDef> defs)
        {
            foreach (SceneDef def in defs)
            {
                if (!def || sceneDefs.Contains(def)) continue;
                def.sceneDefIndex = (SceneIndex)sceneDefs.Count;
                sceneDefs.Add(def);
            }
            availability.MakeAvailable();
        }

        public static void StandInSetMostRecent(SceneDef def)
        {
            if (def && def.sceneDefIndex == SceneIndex.Invalid) StandInAdd(new[] { def });
            mostRecentSceneDef = def;
            onMostRecentSceneDefChanged?.Invoke(def);
        }

        public static SceneDef GetSceneDef(SceneIndex sceneIndex) => (int)sceneIndex >= 0 && (int)sceneIndex < sceneDefs.Count ? sceneDefs[(int)sceneIndex] : null;
        public static SceneDef GetSceneDefFromSceneName(string sceneName) => sceneDefs.Find(def => def.cachedName == sceneName || def.baseSceneName == sceneName);
        public static SceneIndex FindSceneIndex(string sceneName) { SceneDef def = GetSceneDefFromSceneName(sceneName); return def ? def.sceneDefIndex : SceneIndex.Invalid; }
        public static string GetSceneName(SceneIndex sceneIndex) { SceneDef def = GetSceneDef(sceneIndex); return def ? def.cachedName : null; }
    }
}
