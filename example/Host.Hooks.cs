// The start's commands for the plug-in's hooks on the game's methods: hits the player deals, buffs, damage over time, deaths.
using System;
using System.Globalization;
using RoR2;
using UnityEngine;

namespace PhainonExample
{
    public sealed partial class Host
    {
        // hit <amount> [proc] [bleed]: the player hits the target, as an attack does (TakeDamage, then the on-hit events).
        void Command_hit(string[] words)
        {
            CharacterBody target = Target ? Target.GetBody() : null;
            if (!target) { Console.WriteLine("no target"); return; }
            var info = new DamageInfo
            {
                damage = float.Parse(words[1], CultureInfo.InvariantCulture), attacker = Body.gameObject, inflictor = Body.gameObject,
                position = target.corePosition, procCoefficient = words.Length > 2 ? Number(words[2]) : 1f,
                damageType = words.Length > 3 && words[3] == "bleed" ? DamageType.BleedOnHit : DamageType.Generic,
            };
            target.healthComponent.TakeDamage(info);
            GlobalEventManager gem = GlobalEventManager.EnsureInstance();
            gem.OnHitEnemy(info, target.gameObject);
            gem.OnHitAll(info, target.gameObject);
            var dots = DotController.FindDotController(target.gameObject);
            Console.WriteLine($"hit {info.damage}: target health {target.healthComponent.health:0.#}/{target.healthComponent.fullHealth:0.#}, "
                + $"proc coefficient {info.procCoefficient:0.##}, bleed {(dots && dots.HasDotActive(DotController.DotIndex.Bleed) ? "on" : "off")}");
        }

        // buff <name> [count] [target]: sets a buff's stacks on the player (or the target) and prints what it holds then.
        void Command_buff(string[] words)
        {
            BuffIndex index = BuffCatalog.FindBuffIndex(words[1]);
            if (index == BuffIndex.None) { Console.WriteLine("no buff " + words[1]); return; }
            CharacterBody body = words.Length > 3 && words[3] == "target" ? Target.GetBody() : Body;
            body.SetBuffCount(index, words.Length > 2 ? (int)Number(words[2]) : 1);
            body.RecalculateStats();
            Console.WriteLine($"buff {words[1]} on {body.name}: now {body.GetBuffCount(index)}; attack speed {body.attackSpeed:0.##} armor {body.armor:0.#} move {body.moveSpeed:0.##}");
        }

        // dot: the target inflicts a bleed on the player.
        void Command_dot(string[] words)
        {
            var info = new InflictDotInfo { victimObject = Body.gameObject, attackerObject = Target.GetBodyObject(), dotIndex = DotController.DotIndex.Bleed, duration = 3f, damageMultiplier = 1f };
            DotController.InflictDot(ref info);
            var dots = DotController.FindDotController(Body.gameObject);
            Console.WriteLine($"dot: player bleed {(dots && dots.HasDotActive(DotController.DotIndex.Bleed) ? "on" : "off")}");
        }

        // kill <suicide|truekill|zero>: the player dies by Suicide, by its master's TrueKill, or by a direct health write of 0.
        void Command_kill(string[] words)
        {
            CharacterBody body = Body;
            switch (words.Length > 1 ? words[1] : "suicide")
            {
                case "truekill": Player.TrueKill(); break;
                case "zero": body.healthComponent.Networkhealth = 0f; Tick(1); break;
                default: body.healthComponent.Suicide(); break;
            }
            Console.WriteLine($"kill: {body.name} {(body && body.healthComponent.alive ? "alive" : "dead")}, health {(body ? body.healthComponent.health : 0f):0.#}");
        }

        // minion [body]: summons a minion (a monster body, LemurianBody by default) owned by the player, beside him.
        void Command_minion(string[] words)
        {
            string bodyName = words.Length > 1 ? words[1] : "LemurianBody";
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!bodyPrefab && StandInPrefabs.TryBuild("Prefabs/CharacterBodies/" + bodyName, typeof(GameObject), out UnityEngine.Object built))
                bodyPrefab = built as GameObject;
            CharacterMaster minion = new MasterSummon
            {
                masterPrefab = MasterCatalog.StandInMasterPrefabFor(bodyPrefab, bodyName), position = Body.transform.position + Vector3.right * 3f,
                rotation = Quaternion.identity, summonerBodyObject = Body.gameObject, ignoreTeamMemberLimit = true,
            }.Perform();
            Console.WriteLine(minion ? $"minion {minion.name} summoned, owner {(minion.minionOwnership.ownerMaster ? minion.minionOwnership.ownerMaster.name : "none")}" : "minion: summon refused");
        }
    }
}
