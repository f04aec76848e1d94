// Stand-in for RoR2 (absent here): InfiniteTowerRun, the Simulacrum game mode (a Run kind).
namespace RoR2
{
    public partial class InfiniteTowerRun : Run { }
}
