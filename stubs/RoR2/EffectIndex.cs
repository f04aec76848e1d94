// Stand-in for RoR2 (absent here): the index of an effect in EffectCatalog.
namespace RoR2
{
    public enum EffectIndex { Invalid = -1 }
}
