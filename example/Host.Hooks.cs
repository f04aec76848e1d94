// The start's commands for the plug-in's hooks on the game's methods: hits the player deals, buffs, damage over time, deaths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using RoR2.Stats;
using RoR2.UI;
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

        // ritual [gold]: the player holds the N'tormat in a ritual circle at his feet, whose Kill state runs; then the trip's stage
        // exit (its machine transitioning out of the scene) turns his gold (1000) into XP over a 30 s step; prints the sacrifice,
        // how long the gold-to-XP step ran, the gold left and the team's XP.
        void Command_ritual(string[] words)
        {
            Player.money = words.Length > 1 ? (uint)Number(words[1]) : 1000u;
            Player.inventory.SetKeyItemIndex(DLC4Content.KeyItems.CursedBook.keyItemIndex);
            var circle = new GameObject("RitualCircle");
            circle.transform.position = Body.footPosition;
            circle.AddComponent<VerticalTubeZone>().radius = 3f;
            var kill = new EntityStates.CursedBook.RitualCircle.Kill();
            circle.AddComponent<EntityStateMachine>().SetState(kill);
            Console.WriteLine($"ritual: sacrifice {(kill.sacrificeSucceeded ? "went through" : "failed")}, {Body.name} {(Body.healthComponent.alive ? "alive" : "dead")}");
            var exit = new GameObject("SceneExit");
            exit.transform.position = Body.footPosition;
            exit.AddComponent<EntityStateMachine>().SetState(new EntityStates.CursedBook.Spells.TransitioningOutOfScene());
            var controller = exit.AddComponent<SceneExitController>();
            controller.extractExpDuration = 30f;
            ulong xp = TeamManager.instance.GetTeamExperience(TeamIndex.Player);
            controller.Begin();
            int frames = 0;
            while (controller.exitState != SceneExitController.ExitState.TeleportOut && frames < 60 * 40) { Tick(1); frames++; }
            Console.WriteLine($"ritual exit: gold-to-XP ran {frames / 60f:0.0} s, gold left {Player.money}, team XP +{TeamManager.instance.GetTeamExperience(TeamIndex.Player) - xp}");
            Player.inventory.SetKeyItemIndex(KeyItemIndex.None);
            UnityEngine.Object.Destroy(exit);
            UnityEngine.Object.Destroy(circle);
            Tick(1);
        }

        // spawn <ground|air> [height]: the player is lifted that high (50 m) over the stage's ground (a world-layer slab) and a combat
        // director spawns a Lemurian near him as it does (a ground or an air card, placement Approximate within 30 m); prints where.
        void Command_spawn(string[] words)
        {
            bool air = words.Length > 1 && words[1] == "air";
            var ground = new GameObject("StandInGround") { layer = LayerIndex.world.intVal };
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            ground.transform.position = Vector3.down * 0.5f;
            Body.transform.position = new Vector3(Body.transform.position.x, words.Length > 2 ? Number(words[2]) : 50f, Body.transform.position.z);
            Tick(1);
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab("LemurianBody");
            if (!bodyPrefab && StandInPrefabs.TryBuild("Prefabs/CharacterBodies/LemurianBody", typeof(GameObject), out UnityEngine.Object built))
                bodyPrefab = built as GameObject;
            var card = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            card.prefab = MasterCatalog.StandInMasterPrefabFor(bodyPrefab, "LemurianBody");
            card.nodeGraphType = air ? RoR2.Navigation.MapNodeGroup.GraphType.Air : RoR2.Navigation.MapNodeGroup.GraphType.Ground;
            var director = new GameObject("StandInDirector").AddComponent<CombatDirector>();
            CharacterMaster spawned = null;
            director.onSpawnedServer += instance => spawned = instance.GetComponent<CharacterMaster>();
            bool ok = director.Spawn(new CombatDirector.SpawnArgs
            {
                spawnCard = card, spawnTarget = Body.transform,
                placementRule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, spawnOnTarget = Body.transform, maxDistance = 30f },
            });
            CharacterBody body = spawned ? spawned.GetBody() : null;
            Console.WriteLine($"spawn ({card.nodeGraphType}) near {Body.name} at height {Body.footPosition.y:0.#} ({(Body.characterMotor.isGrounded ? "grounded" : "airborne")}): " +
                (ok ? $"{(body ? body.name : "a master")} at y {(body ? body.transform.position.y : 0f):0.#}" : "failed"));
            UnityEngine.Object.Destroy(director.gameObject);
            UnityEngine.Object.Destroy(ground);
        }

        static DroneDef standInDrone;

        // Drone1Body is a scrappable white drone in the drone catalog, as in the game's.
        static DroneDef StandInDrone()
        {
            if (!standInDrone)
            {
                StandInPrefabs.TryBuild("Prefabs/CharacterBodies/Drone1Body", typeof(GameObject), out UnityEngine.Object built);
                standInDrone = ScriptableObject.CreateInstance<DroneDef>();
                standInDrone.bodyPrefab = built as GameObject;
                standInDrone.masterPrefab = MasterCatalog.StandInMasterPrefabFor(standInDrone.bodyPrefab, "Drone1Body");
                standInDrone.nameToken = "DRONE_GUNNER_BODY_NAME";
                DroneCatalog.StandInAdd(new[] { standInDrone });
            }
            return standInDrone;
        }

        int Minions(bool withBody = false) => CharacterMaster.readOnlyInstancesList.Count(m => m && m.minionOwnership && m.minionOwnership.ownerMaster == Player && (!withBody || m.GetBody()));

        // scrap [option]: a drone scrapper beside the player lists his drones in its picker (through his interactor), and he picks
        // that option (the last); prints the options, the scrap's tier and count, and how many minions he still has.
        void Command_scrap(string[] words)
        {
            StandInDrone();
            var scrapperObject = new GameObject("DroneScrapper");
            scrapperObject.transform.position = Body.transform.position + Vector3.forward * 3f;
            scrapperObject.AddComponent<EntityStateMachine>();
            var picker = scrapperObject.AddComponent<DroneScrapperPickerController>();
            var scrapper = scrapperObject.AddComponent<DroneScrapperController>();
            scrapper.AssignDronesFromInteractor(Body.GetComponent<Interactor>());
            foreach (DroneScrapperPickerController.Option option in picker.options)
            {
                GameObject drone = UnityEngine.Networking.NetworkServer.FindLocalObject(option.networkID);
                Console.WriteLine($"scrap option: {(drone ? drone.name : "gone")}, drone {option.droneIndex}, upgrades {option.droneUpgradeCount}");
            }
            int before = Minions();
            picker.SubmitChoice(words.Length > 1 ? (int)Number(words[1]) : picker.options.Length - 1);
            Tick(1);
            Console.WriteLine($"scrap: {picker.options.Length} option(s); scrapped {scrapper.lastScrappedTier} x{scrapper.lastScrapDropCount}; minions {before} -> {Minions()}");
            UnityEngine.Object.Destroy(scrapperObject);
        }

        // summon <drone|vendor|egg>: beside the player a drone for sale (a summoning purchase), the drone vendor's terminal, or a
        // Lemurian egg (a pickup picker), which he uses through his interactor, offering the egg his first item; prints what it
        // offered him and how many of his minions have a body before and after.
        void Command_summon(string[] words)
        {
            var station = new GameObject(words[1]);
            station.transform.position = Body.transform.position + Vector3.forward * 2f;
            switch (words[1])
            {
                case "drone":
                    var summon = station.AddComponent<SummonMasterBehavior>();
                    summon.masterPrefab = MasterPrefab("Drone1Body");
                    station.AddComponent<PurchaseInteraction>().onPurchase.AddListener(summon.OpenSummon);
                    break;
                case "vendor":
                    var vendor = station.AddComponent<DroneVendorTerminalBehavior>();
                    vendor.droneIndex = StandInDrone().droneIndex;
                    station.AddComponent<PurchaseInteraction>().onPurchase.AddListener(vendor.DispatchDrone);
                    break;
                default:
                    var egg = station.AddComponent<RoR2.CharacterAI.LemurianEggController>();
                    egg.masterPrefab = MasterPrefab("LemurianBody");
                    station.AddComponent<PickupPickerController>().onPickupSelected.AddListener(egg.OfferItem);
                    break;
            }
            Tick(1);
            Interactor interactor = Body.GetComponent<Interactor>();
            Interactability offer = station.GetComponent<IInteractable>().GetInteractability(interactor);
            int before = Minions(true);
            interactor.AttemptInteraction(station);
            var picker = station.GetComponent<PickupPickerController>();
            string offered = "";
            if (picker && picker.interactor)
            {
                // As the egg does: it takes the picker's user and lists his items, and he picks the first; with none, nothing is offered.
                station.GetComponent<RoR2.CharacterAI.LemurianEggController>().AssignPotentialInteractor(picker.interactor);
                ItemDef item = ItemCatalog.allItemDefs.FirstOrDefault(d => !d.hidden && Player.inventory.GetItemCountPermanent(d) > 0);
                picker.SetOptionsServer(item ? new[] { new PickupPickerController.Option { pickup = new UniquePickup(PickupCatalog.FindPickupIndex(item.itemIndex)), available = true } } : new PickupPickerController.Option[0]);
                if (item) picker.SubmitChoice(0);
                else offered = "; no item to offer";
            }
            Tick(1);
            Console.WriteLine($"summon {words[1]}: {offer} to {Body.name}{offered}; minions with a body {before} -> {Minions(true)}");
            if (station) UnityEngine.Object.Destroy(station);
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
            CharacterMaster minion = new MasterSummon
            {
                masterPrefab = MasterPrefab(words.Length > 1 ? words[1] : "LemurianBody"), position = Body.transform.position + Vector3.right * 3f,
                rotation = Quaternion.identity, summonerBodyObject = Body.gameObject, ignoreTeamMemberLimit = true,
            }.Perform();
            Console.WriteLine(minion ? $"minion {minion.name} summoned, owner {(minion.minionOwnership.ownerMaster ? minion.minionOwnership.ownerMaster.name : "none")}" : "minion: summon refused");
        }

        // The master prefab of a body (a catalog body, or a plain game body built by name).
        static GameObject MasterPrefab(string bodyName)
        {
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!bodyPrefab && StandInPrefabs.TryBuild("Prefabs/CharacterBodies/" + bodyName, typeof(GameObject), out UnityEngine.Object built))
                bodyPrefab = built as GameObject;
            return MasterCatalog.StandInMasterPrefabFor(bodyPrefab, bodyName);
        }

        // items: prints the HUD's item bar (each icon's item, count, disabled flag, overlay sprite and image colour) and the player's item count per tier.
        void Command_items(string[] words)
        {
            HUD hud = Hud;
            if (!hud || !hud.itemInventoryDisplay) { Console.WriteLine("no HUD item bar"); return; }
            hud.itemInventoryDisplay.OnInventoryChanged();
            Tick(1);
            foreach (ItemIcon icon in hud.itemInventoryDisplay.itemIcons)
                Console.WriteLine($"icon {ItemCatalog.GetItemDef(icon.itemIndex).name} x{icon.itemCount}{(icon._isItemDisabled ? " disabled" : "")}, "
                    + $"overlay {(icon.disabledImage.enabled && icon.disabledImage.sprite ? icon.disabledImage.sprite.name : "none")}, image colour {icon.image.color}");
            Console.WriteLine("tier counts: " + string.Join(", ", new[] { ItemTier.Tier1, ItemTier.Tier2, ItemTier.Tier3 }.Select(t => $"{t} {Player.inventory.GetTotalItemCountOfTier(t)}")));
        }

        // facing: prints where the player's body faces (its CharacterDirection) and where he aims.
        void Command_facing(string[] words)
        {
            Vector3 forward = Body.characterDirection.forward;
            Console.WriteLine($"facing ({forward.x:0.##}, {forward.z:0.##}), aim ({Body.inputBank.aimDirection.x:0.##}, {Body.inputBank.aimDirection.z:0.##})");
        }

        // escape [zone|void|champ]: a run-ending kill: the escape sequence runs out and kills every character, or the escape ship's zone
        // leaves and kills the stragglers outside it, or a zone void-kills every player outside it, or a Champ Rush fails.
        void Command_escape(string[] words)
        {
            CharacterBody body = Body;
            var killer = new GameObject("RunEndKill");
            killer.transform.position = body.transform.position + Vector3.forward * 100f;
            switch (words.Length > 1 ? words[1] : "")
            {
                case "zone": killer.AddComponent<EscapeSequenceExtractionZone>().KillAllStragglers(); break;
                case "void": killer.AddComponent<MultiBodyTrigger>().KillAllOutsideWithVoidDeath(); break;
                case "champ": killer.AddComponent<EntityStateMachine>().SetState(new EntityStates.Missions.ChampRush.FailChampRush()); break;
                default: killer.AddComponent<EscapeSequenceController>().KillAllCharacters(); break;
            }
            UnityEngine.Object.Destroy(killer);
            Tick(1);
            Console.WriteLine($"escape: {body.name} {(body && body.healthComponent.alive ? "alive" : "dead")}");
        }

        // numbers: prints the damage numbers shown since the last `numbers` (each hit's amount and the colour DamageColor gave it).
        void Command_numbers(string[] words)
        {
            var shown = DamageNumberManager.instance.standInShown;
            Console.WriteLine("damage numbers: " + (shown.Count > 0 ? string.Join(", ", shown.Select(n => $"{n.amount:0.#} #{ColorUtility.ToHtmlStringRGB(n.color)}")) : "none"));
            shown.Clear();
        }

        // umbra: takes a shadow copy's data from the player's master (as the game's MasterCopySpawnCard does) and prints the items it would carry.
        void Command_umbra(string[] words)
        {
            MasterCopySpawnCard card = MasterCopySpawnCard.FromMaster(Player, true, true);
            var items = new List<string>();
            for (int i = 0; i < card.srcItemStacks.Length; i++)
                if (card.srcItemStacks[i] > 0) items.Add($"{ItemCatalog.GetItemDef((ItemIndex)i).name} x{card.srcItemStacks[i]}");
            Console.WriteLine("umbra copy items: " + (items.Count > 0 ? string.Join(", ", items) : "none"));
        }

        // stun [seconds]: forces a stun (2 s) straight onto the player's Body machine, as other mods' crowd control does; prints the machine's state after a frame.
        void Command_stun(string[] words)
        {
            EntityStateMachine.FindByCustomName(Body.gameObject, "Body").SetNextState(new EntityStates.StunState { duration = words.Length > 1 ? Number(words[1]) : 2f });
            Tick(1);
            Console.WriteLine($"stun: Body machine {EntityStateMachine.FindByCustomName(Body.gameObject, "Body").state?.GetType().Name}");
        }

        // fire [speed]: the target fires a plain straight projectile (20 m/s) at the player; prints its speed after its first frame (its Start).
        void Command_fire(string[] words)
        {
            var prefab = new GameObject("StandInBolt");
            prefab.AddComponent<TeamFilter>();
            prefab.AddComponent<Rigidbody>().useGravity = false;
            prefab.AddComponent<ProjectileController>();
            prefab.AddComponent<ProjectileSimple>().desiredForwardSpeed = words.Length > 1 ? Number(words[1]) : 20f;
            StandIn.MarkAsset(prefab);
            CharacterBody shooter = Target.GetBody();
            Vector3 from = shooter.corePosition;
            GameObject bolt = ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab, position = from, rotation = Util.QuaternionSafeLookRotation(Body.corePosition - from), owner = shooter.gameObject, damage = 1f,
            });
            ProjectileSimple simple = bolt.GetComponent<ProjectileSimple>();
            Tick(1);
            Console.WriteLine($"fire: {shooter.name}'s projectile speed {simple.desiredForwardSpeed:0.#}{(bolt ? "" : " (it hit something)")}");
        }

        // outro <win|loss> [wins]: the run ends (won or not) with the player's profile at that many Phainon wins (0, put back to 0 after); prints the outro line's token and its arguments.
        void Command_outro(string[] words)
        {
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            ulong wins = words.Length > 2 ? ulong.Parse(words[2], CultureInfo.InvariantCulture) : 0;
            user.userProfile.statSheet.SetStatValue(PerBodyStatDef.totalWins.FindStatName("PhainonBody"), wins);
            var ending = ScriptableObject.CreateInstance<GameEndingDef>();
            ending.isWin = words.Length < 2 || words[1] != "loss";
            GameOverController gameOver = GameOverController.StandInCreate(Run.instance, ending);
            var screen = new GameObject("GameEndReportPanel");
            screen.AddComponent<MPEventSystem>().localUser = user;
            var line = new GameObject("FlavorText");
            line.transform.SetParent(screen.transform, false);
            line.AddComponent<MPEventSystemLocator>();
            var text = line.AddComponent<LanguageTextMeshController>();
            line.AddComponent<OutroFlavorTextController>().languageTextMeshController = text;
            Tick(1);
            Console.WriteLine($"outro: {text.token} ({string.Join(", ", text.formatArgs)})");
            user.userProfile.statSheet.SetStatValue(PerBodyStatDef.totalWins.FindStatName("PhainonBody"), 0);
            UnityEngine.Object.Destroy(screen);
            UnityEngine.Object.Destroy(gameOver.gameObject);
            Tick(1);
        }

        // fin [juggles]: the player's hit of 100 on the target, juggled that many times (3) by Breaching Fin, through the game's Breaching Fin damage step.
        void Command_fin(string[] words)
        {
            CharacterBody target = Target.GetBody();
            target.SetBuffCount(DLC2Content.Buffs.KnockUpHitEnemiesJuggleCount.buffIndex, words.Length > 1 ? (int)Number(words[1]) : 3);
            var info = new DamageInfo { damage = 100f, attacker = Body.gameObject };
            KnockbackFinUtil.ModifyDamageInfo(ref info, Body, target);
            Console.WriteLine($"fin: damage 100 -> {info.damage:0.#}");
        }

        // reap: the target does a Harvester's Reap (its Body machine enters ReapState) and hits everything around it; prints the player's health after.
        void Command_reap(string[] words)
        {
            EntityStateMachine.FindByCustomName(Target.GetBodyObject(), "Body").SetNextState(new EntityStates.Reaper.ReapState());
            Tick(90);
            Console.WriteLine($"reap: player health {Body.healthComponent.health:0.#}/{Body.healthComponent.fullHealth:0.#}");
        }

        // devotion: every minion of the player becomes a Devotion lemurian (if not yet) and the Devotion evolution pass runs; prints each one's level.
        void Command_devotion(string[] words)
        {
            var devotion = DevotionInventoryController.GetOrCreateDevotionInventoryController(Body.GetComponent<Interactor>());
            foreach (CharacterMaster minion in CharacterMaster.readOnlyInstancesList.Where(m => m && m.minionOwnership.ownerMaster == Player).ToList())
            {
                DevotedLemurianController lemurian = minion.GetComponent<DevotedLemurianController>() ?? minion.gameObject.AddComponent<DevotedLemurianController>();
                lemurian._devotionInventoryController = devotion;
            }
            devotion.UpdateAllMinions(true);
            foreach (DevotedLemurianController lemurian in CharacterMaster.readOnlyInstancesList.Select(m => m ? m.GetComponent<DevotedLemurianController>() : null).Where(l => l && l._devotionInventoryController == devotion))
                Console.WriteLine($"devotion: {lemurian.name} evolution level {lemurian.DevotedEvolutionLevel}{(lemurian.LemurianBody ? "" : " (no body)")}");
        }
    }
}
