// Stand-in for RoR2 (absent here): a plain orb that only travels toward a transform (the visual orbs the stand-in makes, e.g. a scrapped drone's).
using UnityEngine;

namespace RoR2.Orbs
{
    public partial class StandInTravelOrb : Orb
    {
        public Transform targetTransform;
    }
}
