// Stand-in for Unity (absent here): Scene, a handle to a loaded scene.
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal int m_Handle;
        internal string m_Name;
        public string name => m_Name;
        /// <summary>
        /// Unity reports the scene's real asset path; this stub builds it from the name.
        /// </summary>
        public string path => m_Name == null ? null : "Assets/Scenes/" + m_Name + ".unity";
        public int handle => m_Handle;
        public bool IsValid() => m_Handle != 0;
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }
}
