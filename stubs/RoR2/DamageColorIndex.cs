// Stand-in for RoR2 (absent here): the colours of damage numbers.
namespace RoR2
{
    public enum DamageColorIndex : byte { Default, Poison, Bleed, CritHeal, Heal, WeakPoint, Item, Fragile, SuperBleed, Void, Sniper, DeathMark, Count }
}
