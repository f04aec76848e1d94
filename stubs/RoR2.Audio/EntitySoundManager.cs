// Stand-in for RoR2 (absent here): EntitySoundManager, the server's request to play a network sound event on an object (posted through AkSoundEngine).
using UnityEngine;

namespace RoR2.Audio
{
    public static partial class EntitySoundManager
    {
        public static uint EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, GameObject gameObject)
            => EmitSoundLocal(NetworkSoundEventCatalog.GetAkIdFromNetworkSoundEventIndex(networkSoundEventIndex), gameObject);

        public static uint EmitSoundServer(uint akId, GameObject gameObject) => EmitSoundLocal(akId, gameObject);

        public static uint EmitSoundLocal(uint akId, GameObject gameObject)
            => akId == 0u || !gameObject ? 0u : AkSoundEngine.PostEvent(akId, gameObject);
    }
}
