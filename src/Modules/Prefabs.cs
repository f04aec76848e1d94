/*
 * Helpers for building survivor prefabs by cloning game bodies and adding parts to them. Cloned
 * bodies and survivor defs are appended to static lists that outlive each call, so anything
 * reading those lists must run after the builders. The hitbox helpers turn world-unit sizes into
 * local scale by dividing by the inherited scale. The blade variant appends to an existing group,
 * so several blades can share one HitBoxGroup. AddStateMachine both adds a machine and splices it
 * into the body's NetworkStateMachine array.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Hologram;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhainonMod.Modules
{
    internal static class Prefabs
    {
        // clone-and-modify: our bodies are vanilla bodies with altered parameters, not new rigs
        internal static GameObject CloneVanillaBody(string addressableKey, string legacyPath, string newName)
        {
            var source = Asset.Load<GameObject>(addressableKey, legacyPath);
            // A missing source throws instead of returning null, so a bad key stops setup at the
            // clone instead of failing later on a null body.
            if (!source) throw new InvalidOperationException($"Cannot clone {newName}: source body '{addressableKey}' not found.");
            // The clone is registered for networking and recorded in bodyPrefabs. CloneDisplay
            // below does neither.
            var body = PrefabAPI.InstantiateClone(source, newName, registerNetwork: true);
            bodyPrefabs.Add(body);
            return body;
        }

        internal static GameObject CloneDisplay(string addressableKey, string legacyPath, string newName)
        {
            var source = Asset.Load<GameObject>(addressableKey, legacyPath);
            if (!source) throw new InvalidOperationException($"Cannot clone {newName}: source display '{addressableKey}' not found.");
            return PrefabAPI.InstantiateClone(source, newName, registerNetwork: false);
        }

        internal static List<SurvivorDef> survivorDefinitions = new();

        internal static SurvivorDef RegisterNewSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color color,
            float sortPosition, UnlockableDef unlockableDef = null)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = color;
            // Replace removes every occurrence of "Body", so "PhainonBody" becomes "Phainon".
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            // These tokens are fixed, so every survivor registered here shares the same name,
            // description and ending texts.
            survivorDef.displayNameToken = "PHAINON_BODY_NAME";
            survivorDef.descriptionToken = "PHAINON_BODY_DESCRIPTION";
            survivorDef.outroFlavorToken = "PHAINON_BODY_OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = "PHAINON_BODY_OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;
            survivorDefinitions.Add(survivorDef);
            return survivorDef;
        }

        internal static List<GameObject> masterPrefabs = new();
        internal static List<GameObject> bodyPrefabs = new();
        internal static List<GameObject> networkedObjectPrefabs = new();

        /// <summary>
        /// Adds a HitBoxGroup with a single axis-aligned HitBox to the model; position and size are in world units.
        /// </summary>
        internal static HitBoxGroup AddHitboxGroup(Transform modelTransform, string groupName, Vector3 localPos, Vector3 size)
        {
            // lossyScale folds in every parent's scale. Dividing by it keeps the box at the
            // requested world size: a model at scale 2 asked for size 4 gets local scale 2.
            var scale = modelTransform.lossyScale;
            var go = new GameObject("Hitbox" + groupName) { layer = LayerIndex.projectile.intVal };
            var transform = go.transform;
            transform.SetParent(modelTransform, false);
            transform.localPosition = Divide(localPos, scale);
            transform.localRotation = Quaternion.identity;
            transform.localScale = Divide(size, scale);
            var hitBox = go.AddComponent<HitBox>();

            // Each call adds one more HitBoxGroup component to the model, holding only this one
            // box.
            var group = modelTransform.gameObject.AddComponent<HitBoxGroup>();
            group.groupName = groupName;
            group.hitBoxes = new[] { hitBox };
            return group;
        }

        /// <summary>
        /// Looks up the blade's base and tip entries in the locator and adds a blade hitbox between them.
        /// </summary>
        internal static HitBox AddBladeHitbox(HitBoxGroup group, ChildLocator locator,
                                              string baseEntry, string tipEntry,
                                              string name,
                                              Vector3 size)
        {
            var bladeBase = locator ? locator.FindChild(baseEntry) : null;
            var bladeTip = locator ? locator.FindChild(tipEntry) : null;
            return AddBladeHitbox(group, bladeBase, bladeTip, name, size);
        }

        /// <summary>
        /// Adds a HitBox to the group, parented to the blade base, halfway to the tip and aimed along the blade.
        /// Its local scale is divided by the inherited scale so that the box has the given size in world units.
        /// </summary>
        internal static HitBox AddBladeHitbox(HitBoxGroup group,
                                              Transform bladeBase, Transform bladeTip,
                                              string name,
                                              Vector3 size)
        {
            if (!group || !bladeBase || !bladeTip) return null;

            var aim = bladeTip.position - bladeBase.position;
            // Base and tip closer than 0.001 units give no usable direction, so no hitbox is made.
            if (aim.sqrMagnitude < 1e-6f) return null;

            var go = new GameObject(name) { layer = LayerIndex.projectile.intVal };
            var transform = go.transform;
            transform.SetParent(bladeBase, false);
            transform.localRotation = Quaternion.LookRotation(bladeBase.InverseTransformDirection(aim.normalized),
                                                              bladeBase.InverseTransformDirection(Vector3.up));
            // This is the midpoint of base and tip, converted into the base's local space. Base at
            // the origin and tip at (0, 0, 2) put the box centre at (0, 0, 1) in world space.
            transform.localPosition = bladeBase.InverseTransformPoint(bladeBase.position + aim * 0.5f);
            // Resetting to one first makes lossyScale report only the scale inherited from the
            // blade base and its parents, which the next line then divides out. An inherited scale
            // of 0.5 turns size 1 into local scale 2.
            transform.localScale = Vector3.one;
            transform.localScale = Divide(size, transform.lossyScale);
            var hitBox = go.AddComponent<HitBox>();

            // A null array counts as empty. The array is copied one larger with the new box
            // written last, so earlier boxes keep their order.
            var oldBoxes = group.hitBoxes ?? Array.Empty<HitBox>();
            Array.Resize(ref oldBoxes, oldBoxes.Length + 1);
            oldBoxes[oldBoxes.Length - 1] = hitBox;
            group.hitBoxes = oldBoxes;
            return hitBox;
        }

        /// <summary>
        /// Find-first-depth-first by name (Unity's Transform.Find only searches direct children).
        /// </summary>
        internal static Transform FindDeep(Transform root, string name)
        {
            if (!root) return null;
            // The search includes root itself and inactive children and returns the first name
            // match, so with duplicate names only one is ever found.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        /// <summary>
        /// Adds an EntityStateMachine and registers it with the body's NetworkStateMachine. A machine left out of
        /// NetworkStateMachine.stateMachines is not networked.
        /// </summary>
        internal static EntityStateMachine AddStateMachine(GameObject body, string customName, Type initialState, Type mainState)
        {
            var stateMachine = body.AddComponent<EntityStateMachine>();
            stateMachine.customName = customName;
            stateMachine.initialStateType = new SerializableEntityStateType(initialState);
            stateMachine.mainStateType = new SerializableEntityStateType(mainState);

            var network = body.GetComponent<NetworkStateMachine>();
            if (network)
            {
                // Grown by one with the new machine written last; a null array is treated as
                // empty.
                var oldMachines = network.stateMachines ?? Array.Empty<EntityStateMachine>();
                Array.Resize(ref oldMachines, oldMachines.Length + 1);
                oldMachines[oldMachines.Length - 1] = stateMachine;
                network.stateMachines = oldMachines;
            }
            else
            {
                // The machine is still added and returned in this case; only the error is logged.
                Log.Error($"{body.name} has no NetworkStateMachine; state machine '{customName}' will not be networked.");
            }

            return stateMachine;
        }

        /// <summary>
        /// A zero scale component is left undivided instead of dividing by zero, so (4, 4, 4) over
        /// (2, 0, 2) gives (2, 4, 2).
        /// </summary>
        private static Vector3 Divide(Vector3 a, Vector3 b) =>
            new(b.x != 0 ? a.x / b.x : a.x, b.y != 0 ? a.y / b.y : a.y, b.z != 0 ? a.z / b.z : a.z);
    }
}
