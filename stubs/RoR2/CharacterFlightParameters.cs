// Stand-in for RoR2 (absent here): what makes a character motor fly.
namespace RoR2
{
    public partial struct CharacterFlightParameters
    {
        public int channeledFlightGranterCount;
        public bool CheckShouldUseFlight() => channeledFlightGranterCount > 0;
    }
}
