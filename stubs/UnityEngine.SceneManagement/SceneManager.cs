// Stand-in for Unity (absent here): SceneManager, the one active scene and the scene-change events.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        static Scene s_Active = new Scene { m_Handle = 1, m_Name = "" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => 1;
        public static Scene GetActiveScene() => s_Active;

        public static void StandInSetActiveScene(string sceneName)
        {
            var previous = s_Active;
            s_Active = new Scene { m_Handle = previous.m_Handle + 1, m_Name = sceneName };
            sceneUnloaded?.Invoke(previous);
            activeSceneChanged?.Invoke(previous, s_Active);
            sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
        }
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }
}
