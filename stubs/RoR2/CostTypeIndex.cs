// Stand-in for RoR2 (absent here): CostTypeIndex, what a purchase costs (money, health, items, lunar coins...).
namespace RoR2
{
    public enum CostTypeIndex { None, Money, PercentHealth, LunarCoin, WhiteItem, GreenItem, RedItem, Equipment, VolatileBattery, LunarItemOrEquipment, BossItem, ArtifactShellKillerItem, TreasureCacheItem, TreasureCacheVoidItem, VoidCoin, SoulCost, Count }
}
