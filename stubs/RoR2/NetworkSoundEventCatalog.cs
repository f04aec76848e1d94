// Stand-in for RoR2 (absent here): NetworkSoundEventCatalog, the registered network sound events, with their Wwise ids hashed from their names.
using System.Collections.Generic;

namespace RoR2
{
    public static partial class NetworkSoundEventCatalog
    {
        private static readonly List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();
        public static ResourceAvailability availability;

        public static void StandInAdd(IEnumerable<NetworkSoundEventDef> newDefs)
        {
            foreach (NetworkSoundEventDef def in newDefs)
            {
                if (!def || defs.Contains(def)) continue;
                def.index = (NetworkSoundEventIndex)defs.Count;
                def.akId = WwiseId(def.eventName);
                defs.Add(def);
            }
            availability.MakeAvailable();
        }

        public static uint WwiseId(string eventName)
        {
            if (string.IsNullOrEmpty(eventName)) return 0u;
            uint hash = 2166136261u;
            foreach (char c in eventName.ToLowerInvariant()) { hash *= 16777619u; hash ^= (byte)c; }
            return hash;
        }

        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index) => (int)index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
        public static NetworkSoundEventIndex FindNetworkSoundEventIndex(string eventName) { NetworkSoundEventDef def = defs.Find(d => d.eventName == eventName); return def ? def.index : NetworkSoundEventIndex.Invalid; }
        public static NetworkSoundEventIndex FindNetworkSoundEventIndex(uint akId) { NetworkSoundEventDef def = defs.Find(d => d.akId == akId); return def ? def.index : NetworkSoundEventIndex.Invalid; }
        public static uint GetAkIdFromNetworkSoundEventIndex(NetworkSoundEventIndex index) { NetworkSoundEventDef def = GetNetworkSoundEventDef(index); return def ? def.akId : 0u; }
        public static string GetEventNameFromNetworkIndex(NetworkSoundEventIndex index) { NetworkSoundEventDef def = GetNetworkSoundEventDef(index); return def ? def.eventName : null; }
    }
}
