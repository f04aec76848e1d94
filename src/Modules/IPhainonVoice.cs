namespace PhainonMod.Modules
{
    /// <summary>
    /// A body's voice, as PhainonVoice sees it. It keeps PhainonVoice free of BaseVoiceoverLib, which is a soft
    /// dependency: only the component that implements it touches the library.
    /// </summary>
    public interface IPhainonVoice
    {
        void PlaySkill(VoiceCue cue);

        /// <summary>SERVER: the body opened a chest; red for a Tier3 chest.</summary>
        void OnChestOpenedServer(bool red);
    }
}
