// Stand-in for RoR2 (absent here): CleanseSystem, removing debuffs, buffs, cooldowns, DoTs and stuns from a body.
using UnityEngine;

namespace RoR2
{
    public static partial class CleanseSystem
    {
        /// <summary>
        /// This stub ignores removeNearbyProjectiles; in the game, setting it also destroys enemy
        /// projectiles near the body.
        /// </summary>
        public static void CleanseBodyServer(CharacterBody characterBody, bool removeDebuffs, bool removeBuffs, bool removeCooldownBuffs,
            bool removeDots, bool removeStun, bool removeNearbyProjectiles)
        {
            if (!characterBody) return;
            foreach (var buffIndex in characterBody.activeBuffsList)
            {
                var def = BuffCatalog.GetBuffDef(buffIndex);
                if (!def || def == RoR2Content.Buffs.PermanentCurse) continue;
                bool remove = def.isCooldown ? removeCooldownBuffs : def.isDebuff ? removeDebuffs : removeBuffs;
                if (!remove) continue;
                characterBody.ClearTimedBuffs(buffIndex);
                characterBody.SetBuffCount(buffIndex, 0);
            }
            if (removeDots)
            {
                var dot = DotController.FindDotController(characterBody.gameObject);
                if (dot) dot.dotStackList.Clear();
            }
            if (removeStun)
            {
                var hurt = characterBody.GetComponent<SetStateOnHurt>();
                if (hurt) hurt.Cleanse();
            }
        }
    }
}
