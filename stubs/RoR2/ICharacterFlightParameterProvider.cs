// Stand-in for RoR2 (absent here): a component that holds flight parameters.
namespace RoR2
{
    public partial interface ICharacterFlightParameterProvider
    {
        CharacterFlightParameters flightParameters { get; set; }
        bool isFlying { get; }
    }
}
