// Stand-in for RoR2 (absent here): CameraModePlayerBasic as src/ names it unqualified (CameraModes.CameraModePlayerBasic) from outside RoR2; the player camera mode the rigs use is this class, so both names match it.
namespace CameraModes
{
    public partial class CameraModePlayerBasic : RoR2.CameraModes.CameraModePlayerBasic
    {
    }
}
