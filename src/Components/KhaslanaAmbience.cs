using PhainonMod.Modules;
using UnityEngine;

namespace PhainonMod.Components
{
    // Khaslana's ambience loop: played on the object when it is enabled (if the config allows), stopped with a fade when it is disabled.
    public class KhaslanaAmbience : MonoBehaviour
    {
        private uint playingId;

        const int FadeOutMs = 1000;

        internal uint PlayingId => playingId;

        void OnEnable()
        {
            // A nonzero id means the loop is already playing, so a second start is skipped.
            if (playingId != 0u || !Config.khaslanaAmbience.Value) return;
            playingId = PhainonSounds.Play("Play_Phainon_Ambience", gameObject);
            // An id of 0 means the sound did not start. It stays 0, so the next enable tries
            // again.
            if (playingId != 0u) Log.Info($"{name}: Khaslana ambience on (playing id {playingId})");
        }

        void OnDisable()
        {
            if (playingId == 0u) return;
            PhainonSounds.Stop(playingId, FadeOutMs);
            Log.Info($"{name}: Khaslana ambience off (playing id {playingId}, {FadeOutMs} ms fade)");
            playingId = 0u; // so the next enable starts it afresh
        }
    }
}
