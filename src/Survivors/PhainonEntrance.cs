using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;

namespace PhainonMod.Survivors
{
    /// <summary>
    /// Phainon's stage-entrance wiring: no pod, the Body machine starts in PhainonMain
    /// and the Form machine carries PhainonStageEntrance. The vanilla wiring is kept
    /// and restored by the config switch.
    /// </summary>
    internal static class PhainonEntrance
    {
        /// <summary>
        /// These stay at their defaults when Create bails out early. The restore path then has no
        /// vanilla values to put back.
        /// </summary>
        internal static GameObject VanillaPod { get; private set; }
        internal static SerializableEntityStateType VanillaPreferredInitial { get; private set; }
        internal static SerializableEntityStateType VanillaBodyInitial { get; private set; }

        // First body of each master on each stage instance.
        private static readonly Dictionary<CharacterMaster, (Stage, GameObject)> firstBodies = new Dictionary<CharacterMaster, (Stage, GameObject)>();

        internal static void Create()
        {
            GameObject body = Content.PhainonContent.bodyPrefab;
            CharacterBody characterBody = body ? body.GetComponent<CharacterBody>() : null;
            EntityStateMachine bodyMachine = body ? EntityStateMachine.FindByCustomName(body, "Body") : null;
            EntityStateMachine form = body ? EntityStateMachine.FindByCustomName(body, "Form") : null;
            // If any piece is missing, nothing on the prefab is changed and no restore component
            // is added. The body keeps its vanilla arrival.
            if (!characterBody || !bodyMachine || !form)
            {
                Log.Error($"Entrance: body {(characterBody ? "ok" : "missing")}, Body machine {(bodyMachine ? "ok" : "missing")}, Form machine {(form ? "ok" : "missing")}: stage entrance not wired (vanilla arrival).");
                return;
            }
            // Capture the vanilla values before the lines below overwrite them. Otherwise the
            // config-off restore would put back the custom wiring.
            VanillaPod = characterBody.preferredPodPrefab;
            VanillaPreferredInitial = characterBody.preferredInitialStateType;
            VanillaBodyInitial = bodyMachine.initialStateType;
            characterBody.preferredPodPrefab = null;
            characterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(Uninitialized));
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(SkillStates.Phainon.PhainonMain));
            form.initialStateType = new SerializableEntityStateType(typeof(SkillStates.Phainon.PhainonStageEntrance));
            // Added to the prefab so every spawned body checks the setting in Awake. A toggle
            // therefore applies from the next spawn.
            body.AddComponent<PhainonEntranceArrival>();
            // Create must run only once. Each call adds another handler.
            CharacterBody.onBodyStartGlobal += OnBodyStartGlobal;
            Log.Info($"Entrance: wired (Form initial {nameof(SkillStates.Phainon.PhainonStageEntrance)}, Body initial {nameof(SkillStates.Phainon.PhainonMain)}, no pod); vanilla kept for config off: pod {(VanillaPod ? VanillaPod.name : "<none>")}, Body initial {(VanillaBodyInitial.stateType != null ? VanillaBodyInitial.stateType.Name : "<none>")}, preferred initial {(VanillaPreferredInitial.stateType != null ? VanillaPreferredInitial.stateType.Name : "<none>")}");
        }

        /// <summary>Is this the first Phainon body of the master on the current stage?</summary>
        internal static bool IsFirstBodyThisStage(CharacterMaster master, GameObject body, out string note)
        {
            Stage stage = Stage.instance;
            // Without a stage, master or body, the answer is always true and nothing is recorded.
            // Every such body gets the entrance.
            if (!master || !body || !stage)
            {
                note = "first body (no Stage instance on this peer; not recorded)";
                return true;
            }
            // Unity reports destroyed masters and stages as false. Pruning drops them, so old runs
            // and stages do not pile up.
            Prune();
            // A record from an earlier stage instance does not match. It falls through and is
            // overwritten, so the first body on each new stage counts again.
            if (firstBodies.TryGetValue(master, out (Stage stage, GameObject body) recorded) && recorded.stage == stage)
            {
                if (recorded.body == body)
                {
                    note = "first body of this master on this stage";
                    return true;
                }
                // A destroyed recorded body means a revive or respawn on the same stage. That body
                // gets no entrance either.
                note = recorded.body ? "this master already has another body on this stage: no entrance" : "this master already had a body on this stage (revive / respawn): no entrance";
                return false;
            }
            firstBodies[master] = (stage, body);
            note = "first body of this master on this stage";
            return true;
        }

        private static void OnBodyStartGlobal(CharacterBody body)
        {
            if (!Content.PhainonContent.IsPhainonBody(body) || !body.master) return;
            // Recorded at body start, so the first body is claimed even if nothing asks until
            // later. The answer itself is not needed here.
            IsFirstBodyThisStage(body.master, body.gameObject, out _);
        }

        private static void Prune()
        {
            List<CharacterMaster> gone = null;
            foreach (KeyValuePair<CharacterMaster, (Stage, GameObject)> pair in firstBodies)
            {
                // Collected first, because removing entries while enumerating the dictionary would
                // throw.
                if (!pair.Key || !pair.Value.Item1) (gone ?? (gone = new List<CharacterMaster>())).Add(pair.Key);
            }
            if (gone != null) foreach (CharacterMaster dead in gone) firstBodies.Remove(dead);
        }

        // Debug snapshot.
        internal static string Describe()
        {
            Prune();
            var parts = new List<string>();
            foreach (KeyValuePair<CharacterMaster, (Stage, GameObject)> pair in firstBodies)
            {
                // Keys are live after Prune, so reading the master's name is sound.
                parts.Add($"{pair.Key.name} -> {(pair.Value.Item2 ? pair.Value.Item2.name : "<gone>")}{(pair.Value.Item1 == Stage.instance ? "" : " (old stage)")}");
            }
            return parts.Count > 0 ? string.Join(", ", parts) : "empty";
        }
    }

    /// <summary>Restores the vanilla stage-entrance wiring at runtime when the config
    /// switch is off.</summary>
    public sealed class PhainonEntranceArrival : MonoBehaviour
    {
        private void Awake()
        {
            // A config entry that is not bound yet counts as enabled and keeps the custom
            // entrance.
            if (Modules.Config.stageEntrance == null || Modules.Config.stageEntrance.Value) return;
            var body = GetComponent<CharacterBody>();
            if (body)
            {
                body.preferredPodPrefab = PhainonEntrance.VanillaPod;
                body.preferredInitialStateType = PhainonEntrance.VanillaPreferredInitial;
            }
            var bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            // Restore the Body machine only when a vanilla initial state was captured. The default
            // struct holds no type.
            if (bodyMachine && PhainonEntrance.VanillaBodyInitial.stateType != null)
                bodyMachine.initialStateType = PhainonEntrance.VanillaBodyInitial;
            var form = EntityStateMachine.FindByCustomName(gameObject, "Form");
            // The Form machine starts straight in its main state, which skips
            // PhainonStageEntrance.
            if (form) form.initialStateType = form.mainStateType;
            Log.Info($"Entrance: {name}: Stage Entrance off: vanilla arrival (pod {(PhainonEntrance.VanillaPod ? PhainonEntrance.VanillaPod.name : "<none>")}, Body initial {(bodyMachine ? bodyMachine.initialStateType.stateType?.Name : "?")})");
        }
    }
}
