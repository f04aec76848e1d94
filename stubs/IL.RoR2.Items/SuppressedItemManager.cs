// Stand-in for the generated IL hook events of RoR2.Items.SuppressedItemManager (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2.Items
{
    public static partial class SuppressedItemManager
    {
        public static event ILContext.Manipulator OnInventoryChangedGlobal { add => ILContext.StandInRun("RoR2.Items.SuppressedItemManager", "OnInventoryChangedGlobal", value); remove { } }
    }
}
