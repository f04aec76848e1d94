// Stand-in for RoR2 (absent here): the RoR2.Hologram namespace that src/ imports; nothing here shows a hologram.
namespace RoR2.Hologram
{
    public partial interface IHologramContentProvider
    {
    }
}
