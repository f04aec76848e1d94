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
    }
}
