namespace PhainonMod.Components
{
    /// <summary>The colour grade of a cinematic: gold for the transformation, red for the Final Hit.</summary>
    public enum CinematicLook
    {
        Gold,
        Red,
    }
}
