// Stand-in for RoR2 (absent here): a pickup with its temporary/rental state.
namespace RoR2
{
    public partial struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public float decayValue;
        public bool isRental;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; decayValue = 0f; isRental = false; }
        public bool isTempItem => decayValue > 0f;
        public bool isValid => pickupIndex.isValid;
        public static readonly UniquePickup none = new UniquePickup(PickupIndex.none);
    }
}
