// Stand-in for RoR2 (absent here): what lets gravity act on a character motor.
namespace RoR2
{
    public partial struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount;
        public int antiGravityNeutralizerCount;
        public int channeledAntiGravityGranterCount;
        public bool CheckShouldUseGravity() => antiGravityNeutralizerCount > 0 || (environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0);
    }
}
