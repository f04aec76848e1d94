// Stand-in for RoR2 (absent here): a component that holds gravity parameters.
namespace RoR2
{
    public partial interface ICharacterGravityParameterProvider
    {
        CharacterGravityParameters gravityParameters { get; set; }
    }
}
