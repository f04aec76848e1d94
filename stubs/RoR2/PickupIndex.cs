// Stand-in for RoR2 (absent here): the index of a pickup in PickupCatalog.
namespace RoR2
{
    public partial struct PickupIndex
    {
        public int value;
        public PickupIndex(int value) { this.value = value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
        public bool isValid => value >= 0 && value < PickupCatalog.pickupCount;
        public ItemIndex itemIndex => PickupCatalog.GetPickupDef(this)?.itemIndex ?? ItemIndex.None;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override bool Equals(object obj) => obj is PickupIndex p && p.value == value;
        public override int GetHashCode() => value;
        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "None";
    }
}
