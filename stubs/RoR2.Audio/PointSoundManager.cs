// Stand-in for RoR2 (absent here): PointSoundManager, playing a sound at a world position (on a short-lived emitter object).
using UnityEngine;

namespace RoR2.Audio
{
    public static partial class PointSoundManager
    {
        public static uint EmitSoundLocal(string eventName, Vector3 position) => EmitSoundLocal(NetworkSoundEventCatalog.WwiseId(eventName), position);

        public static uint EmitSoundLocal(uint akId, Vector3 position)
        {
            if (akId == 0u) return 0u;
            var emitter = new GameObject("SoundEmitter");
            emitter.transform.position = position;
            uint playingId = AkSoundEngine.PostEvent(akId, emitter);
            Object.Destroy(emitter, 5f);
            return playingId;
        }
    }
}
