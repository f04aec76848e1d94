// Stand-in for Unity (absent here): SceneManager, the one active scene and the scene-change events.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        static Scene s_Active = new Scene { m_Handle = 1, m_Name = "" };
        public static Scene GetActiveScene() => s_Active;
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }
}
