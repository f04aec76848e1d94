// Stand-in for the generated IL hook events of RoR2.ChampRushMissionController (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2
{
    public static partial class ChampRushMissionController
    {
        public static event ILContext.Manipulator ReaperExtractSoul { add => ILContext.StandInRun("RoR2.ChampRushMissionController", "ReaperExtractSoul", value); remove { } }
    }
}
