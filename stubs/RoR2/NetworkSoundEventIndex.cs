// Stand-in for RoR2 (absent here): NetworkSoundEventIndex, a NetworkSoundEventDef's place in the NetworkSoundEventCatalog.
namespace RoR2
{
    public enum NetworkSoundEventIndex { Invalid = -1 }
}
