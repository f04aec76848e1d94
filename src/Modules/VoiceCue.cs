namespace PhainonMod.Modules
{
    /// <summary>The skill moments that have a voice line (PhainonVoice.Skill).</summary>
    public enum VoiceCue
    {
        LetThereBeLight,
        BeginningOfTheEnd,
        Transform,
        Bloodthorn,
        Soulscorch,
        Stardeath,
        FinalHit,
        BraceTaunt,
        BraceHit,
    }
}
