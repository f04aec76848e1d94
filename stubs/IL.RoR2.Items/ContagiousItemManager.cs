// Stand-in for the generated IL hook events of RoR2.Items.ContagiousItemManager (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2.Items
{
    public static partial class ContagiousItemManager
    {
        public static event ILContext.Manipulator OnInventoryChangedGlobal { add => ILContext.StandInRun("RoR2.Items.ContagiousItemManager", "OnInventoryChangedGlobal", value); remove { } }
        public static event ILContext.Manipulator StepInventoryInfection { add => ILContext.StandInRun("RoR2.Items.ContagiousItemManager", "StepInventoryInfection", value); remove { } }
        public static event ILContext.Manipulator TryQueueReplacement { add => ILContext.StandInRun("RoR2.Items.ContagiousItemManager", "TryQueueReplacement", value); remove { } }
    }
}
