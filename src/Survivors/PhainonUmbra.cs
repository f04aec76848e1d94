using PhainonMod.Content;
using PhainonMod.Modules;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace PhainonMod.Survivors
{
    /// <summary>
    /// The AI master that drives Phainon's body when the game spawns him as a monster (his Umbra:
    /// Artifact of Vengeance, Shrine of Death copies). A clone of Merc's monster master, pointed at
    /// PhainonBody, with skill drivers written for Phainon's own kit. Umbras stay in Phainon's form:
    /// masters copied from a player drop his counter items (UmbraHooks), and AI masters are refused
    /// them (PhainonMasterState), so they never reach 12 Coreflame.
    /// </summary>
    internal static class PhainonUmbra
    {
        internal const string MasterName = "PhainonMonsterMaster";
        internal const string MercMasterKey = "RoR2/Base/Merc/MercMonsterMaster.prefab";
        internal const string MercMasterLegacyPath = "Prefabs/CharacterMasters/MercMonsterMaster";

        internal static GameObject masterPrefab;

        internal static void CreateMaster()
        {
            GameObject body = PhainonContent.bodyPrefab;
            GameObject source = Asset.Load<GameObject>(MercMasterKey, MercMasterLegacyPath);
            if (!body || !source)
            {
                Log.Error($"Umbra: no master made ({(body ? "" : "no PhainonBody; ")}{(source ? "" : "source master '" + MercMasterKey + "' not found")}); "
                          + "the game has no AI for Phainon.");
                return;
            }
            masterPrefab = PrefabAPI.InstantiateClone(source, MasterName, true);
            CharacterMaster master = masterPrefab.GetComponent<CharacterMaster>();
            master.bodyPrefab = body;

            // Merc's drivers are keyed to Merc's skills; they go, and Phainon's take their place in
            // priority order (BaseAI picks the first driver whose conditions hold).
            foreach (AISkillDriver old in masterPrefab.GetComponents<AISkillDriver>())
            {
                Object.DestroyImmediate(old);
            }

            // The special blasts the locked target and everything around it.
            AISkillDriver special = AddDriver("BeginningOfTheEnd", SkillSlot.Special, 0f, Mathf.Max(10f, Config.beginningOfTheEndRadius.Value * 0.5f));
            special.activationRequiresAimConfirmation = true;

            // Let There Be Light is only castable with the target within its range.
            AddDriver("LetThereBeLight", SkillSlot.Secondary, 0f, Mathf.Max(3f, Config.letThereBeLightMaxRange.Value));

            // Slash at sword's reach.
            AISkillDriver slash = AddDriver("Slash", SkillSlot.Primary, 0f, 6f);
            slash.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Stride closes the gap when the target is far.
            AISkillDriver stride = AddDriver("StrideToDeliverance", SkillSlot.Utility, 15f, 60f);
            stride.shouldSprint = true;

            // Otherwise run at the target.
            AISkillDriver chase = AddDriver("Chase", SkillSlot.None, 0f, float.PositiveInfinity);
            chase.requireSkillReady = false;
            chase.shouldSprint = true;

            Prefabs.masterPrefabs.Add(masterPrefab);
            Log.Info($"Umbra: {MasterName} from {source.name}, body {body.name}, "
                     + $"{masterPrefab.GetComponents<AISkillDriver>().Length} skill drivers.");
        }

        private static AISkillDriver AddDriver(string name, SkillSlot slot, float minDistance, float maxDistance)
        {
            AISkillDriver driver = masterPrefab.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.requireSkillReady = slot != SkillSlot.None;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.selectionRequiresTargetLoS = slot != SkillSlot.None;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            driver.moveInputScale = 1f;
            driver.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            return driver;
        }
    }
}
