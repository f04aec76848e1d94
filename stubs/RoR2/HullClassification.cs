// Stand-in for RoR2 (absent here): HullClassification, a character's navigation size class.
namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen, Count }
}
