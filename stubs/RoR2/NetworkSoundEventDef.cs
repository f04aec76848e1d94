// Stand-in for RoR2 (absent here): NetworkSoundEventDef, a sound event that the server can ask every client to play (name, Wwise id, catalog index).
using UnityEngine;

namespace RoR2
{
    public partial class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public uint akId;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }
}
