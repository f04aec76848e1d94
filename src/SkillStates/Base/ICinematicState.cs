namespace PhainonMod.SkillStates.Base
{
    /// <summary>Marks the states that play a cinematic (CinematicHold.AnyCinematic looks for it).</summary>
    public interface ICinematicState
    {
    }
}
