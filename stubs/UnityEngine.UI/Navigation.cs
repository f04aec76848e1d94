// Stand-in for Unity (absent here): Navigation settings.
namespace UnityEngine.UI
{
    public partial struct Navigation
    {
        [System.Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
    }
}
