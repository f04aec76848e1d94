// Stand-in for RoR2 (absent here): Run, the game in progress: stopwatch, difficulty, stage count, seeded RNGs, and the stand-in's run driver.
using System;
using System.Collections.Generic;
using RoR2.CharacterAI;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;

        public int stageClearCount;
        public int loopClearCount => stageClearCount / 5;
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public float difficultyCoefficient = 1f;
        public float compensatedDifficultyCoefficient = 1f;
        public float ambientLevel = 1f;
        public int ambientLevelFloor = 1;
        public bool isRunStopwatchPaused;
        public float fixedTime;
        public float time => fixedTime;
        public ulong seed;
        public Xoroshiro128Plus runRNG;
        public Xoroshiro128Plus nextStageRng;
        public Xoroshiro128Plus stageRng;
        public Xoroshiro128Plus treasureRng;
        public Xoroshiro128Plus bossRewardRng;
        public Xoroshiro128Plus spawnRng;
        public bool isGameOverServer { get; private set; }
        public SceneDef nextStageScene;
        private float runStopwatch;
        private readonly HashSet<ItemIndex> disabledItems = new HashSet<ItemIndex>();

        public int participatingPlayerCount => Math.Max(1, PlayerCharacterMasterController.instances.Count);

        private void Awake() => instance = this;
        private void OnDestroy()
        {
            if (instance != this) return;
            onRunDestroyGlobal?.Invoke(this);
            instance = null;
        }

        private void FixedUpdate()
        {
            fixedTime += Time.fixedDeltaTime;
            if (!isRunStopwatchPaused) runStopwatch += Time.fixedDeltaTime;
            RecalculateDifficultyCoefficent();
        }

        public float GetRunStopwatch() => runStopwatch;

        public float GetDifficultyScaling() => selectedDifficulty switch
        {
            DifficultyIndex.Easy => 1f,
            DifficultyIndex.Normal => 2f,
            _ => 3f
        };

        public void RecalculateDifficultyCoefficent()
        {
            float minutes = runStopwatch / 60f;
            int players = participatingPlayerCount;
            float playerFactor = 1f + 0.3f * (players - 1);
            float timeFactor = 0.0506f * GetDifficultyScaling() * Mathf.Pow(players, 0.2f);
            float stageFactor = Mathf.Pow(1.15f, stageClearCount);
            difficultyCoefficient = (playerFactor + timeFactor * minutes) * stageFactor;
            compensatedDifficultyCoefficient = difficultyCoefficient;
            ambientLevel = Mathf.Min((difficultyCoefficient - playerFactor) / 0.33f + 1f, 99f);
            ambientLevelFloor = Mathf.FloorToInt(ambientLevel);
        }

        public GameObject GetTeleportEffectPrefab(GameObject bodyObject) => LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/TeleportOutBoom");

        /// <summary>
        /// RoR2 starts runs through its pregame lobby and network session. Here this one call
        /// destroys any previous run's objects, makes the player's master and user, fires
        /// onRunStartGlobal and opens the first stage.
        /// </summary>
        public static CharacterMaster StandInBegin(SurvivorDef survivor)
        {
            if (instance)
            {
                // A new run starts from a clean scene: the last run's masters, bodies, stage and users are gone.
                foreach (var body in FindObjectsOfType<CharacterBody>()) DestroyImmediate(body.gameObject);
                foreach (var oldMaster in FindObjectsOfType<CharacterMaster>()) DestroyImmediate(oldMaster.gameObject);
                foreach (var user in FindObjectsOfType<NetworkUser>()) DestroyImmediate(user.gameObject);
                foreach (var stage in FindObjectsOfType<Stage>()) DestroyImmediate(stage.gameObject);
                foreach (var info in FindObjectsOfType<SceneInfo>()) DestroyImmediate(info.gameObject);
                foreach (var team in FindObjectsOfType<TeamManager>()) DestroyImmediate(team.gameObject);
                DestroyImmediate(instance.gameObject);
            }
            var run = new GameObject("Run").AddComponent<Run>();
            run.gameObject.AddComponent<RunCameraManager>();
            run.seed = (ulong)DateTime.UtcNow.Ticks ^ (ulong)Guid.NewGuid().GetHashCode();
            run.runRNG = new Xoroshiro128Plus(run.seed);
            run.nextStageRng = new Xoroshiro128Plus(run.runRNG.nextUlong);
            run.stageRng = new Xoroshiro128Plus(run.runRNG.nextUlong);
            run.treasureRng = new Xoroshiro128Plus(run.runRNG.nextUlong);
            run.bossRewardRng = new Xoroshiro128Plus(run.runRNG.nextUlong);
            run.spawnRng = new Xoroshiro128Plus(run.runRNG.nextUlong);

            CharacterMaster master = StandInCreatePlayer(survivor);
            onRunStartGlobal?.Invoke(run);
            // The first stage here is always golemplains as stage 1. RoR2 picks the first stage at
            // random from its starting stage group.
            run.StandInBeginStage(SceneDef.StandInCreate("golemplains", 1));
            return master;
        }

        private static CharacterMaster StandInCreatePlayer(SurvivorDef survivor)
        {
            LocalUser localUser = LocalUserManager.GetFirstLocalUser() ?? LocalUserManager.StandInSignIn(new UserProfile());
            var masterObject = new GameObject("PlayerMaster");
            masterObject.AddComponent<Inventory>();
            masterObject.AddComponent<MinionOwnership>();
            var controller = masterObject.AddComponent<PlayerCharacterMasterController>();
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = survivor ? survivor.bodyPrefab : null;
            DontDestroyOnLoad(masterObject);

            var networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            networkUser.userName = localUser.userProfile != null ? localUser.userProfile.name : "Player";
            networkUser.masterObject = masterObject;
            networkUser.localUser = localUser;
            controller.networkUser = networkUser;
            localUser.currentNetworkUser = networkUser;
            return master;
        }

        public void StandInBeginStage(SceneDef sceneDef)
        {
            SceneCatalog.StandInSetMostRecent(sceneDef);
            var sceneObject = new GameObject("SceneInfo");
            var info = sceneObject.AddComponent<SceneInfo>();
            info.sceneDef = sceneDef;
            // This stub has no baked node graphs, so each graph is a 21 by 21 grid of points 5
            // units apart, spanning -50 to 50 on x and z. Ground nodes sit at height 0 and air
            // nodes at height 10.
            info.groundNodes = StandInGrid(0f);
            info.airNodes = StandInGrid(10f);
            SceneInfo.StandInSetInstance(info);
            var stage = new GameObject("Stage").AddComponent<Stage>();
            stage.sceneDef = sceneDef;
            stage.StandInBegin();
        }

        private static NodeGraph StandInGrid(float height)
        {
            var positions = new List<Vector3>();
            for (int x = -10; x <= 10; x++)
                for (int z = -10; z <= 10; z++)
                    positions.Add(new Vector3(x * 5f, height, z * 5f));
            return NodeGraph.StandInCreate(positions);
        }

        public static CharacterMaster StandInSpawnMonster(string bodyName, Vector3 position)
        {
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!bodyPrefab && StandInPrefabs.TryBuild("Prefabs/CharacterBodies/" + bodyName, typeof(GameObject), out UnityEngine.Object built))
                bodyPrefab = built as GameObject;
            if (!bodyPrefab) return null;
            GameObject masterPrefab = MasterCatalog.StandInMasterPrefabFor(bodyPrefab, bodyName);
            return new MasterSummon
            {
                masterPrefab = masterPrefab,
                position = position,
                rotation = Quaternion.identity,
                teamIndexOverride = TeamIndex.Monster,
                ignoreTeamMemberLimit = true
            }.Perform();
        }

        public void StandInNextStage()
        {
            Stage stage = Stage.instance;
            if (stage) stage.StandInComplete();
            stageClearCount++;
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
                if (body) DestroyImmediate(body.gameObject);
            foreach (CharacterMaster master in new List<CharacterMaster>(CharacterMaster.readOnlyInstancesList))
                if (master && master.teamIndex != TeamIndex.Player) DestroyImmediate(master.gameObject);
            if (stage) DestroyImmediate(stage.gameObject);
            if (SceneInfo.instance) DestroyImmediate(SceneInfo.instance.gameObject);
            SceneDef previous = SceneCatalog.mostRecentSceneDef;
            // Unless nextStageScene was set, stages here follow a fixed five-stage cycle by clear
            // count: one clear gives goolake as stage 2, and five clears wrap to golemplains as
            // stage 1. RoR2 instead draws the next stage from the current stage's destinations
            // with nextStageRng, which this method does not use.
            SceneDef next = nextStageScene ? nextStageScene : SceneDef.StandInCreate(StandInStageName(stageClearCount), stageClearCount % 5 + 1);
            nextStageScene = null;
            StandInBeginStage(next);
            foreach (CharacterMaster master in new List<CharacterMaster>(CharacterMaster.readOnlyInstancesList))
            {
                if (!master || master.GetBody() || master.GetComponent<PlayerCharacterMasterController>() || master.teamIndex != TeamIndex.Player || !master.bodyPrefab) continue;
                CharacterMaster owner = master.minionOwnership ? master.minionOwnership.ownerMaster : null;
                CharacterBody ownerBody = owner ? owner.GetBody() : null;
                Vector3 near = ownerBody ? ownerBody.transform.position + new Vector3(runRNG.RangeFloat(-3f, 3f), 0f, runRNG.RangeFloat(-3f, 3f)) : Vector3.zero;
                master.Respawn(near, Quaternion.identity, false);
            }
        }

        private static string StandInStageName(int clearedCount) => (clearedCount % 5) switch
        {
            0 => "golemplains",
            1 => "goolake",
            2 => "frozenwall",
            3 => "shipgraveyard",
            _ => "skymeadow"
        };
    }
}
