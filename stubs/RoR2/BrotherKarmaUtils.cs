// Stand-in for RoR2 (absent here): BrotherKarmaUtils, whether a body is the final boss (Mithrix, "BrotherBody").
namespace RoR2
{
    public static partial class BrotherKarmaUtils
    {
        public static bool IsBrotherStrict(CharacterBody body)
            => body && (body.name.StartsWith("BrotherBody") || body.name.StartsWith("BrotherHurtBody"));
    }
}
