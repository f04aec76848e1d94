/*
 * Builds a character's skill slots at runtime. CreateSkillFamilies can first strip the prefab's
 * existing GenericSkill components. It then adds one new GenericSkill per slot, each holding a
 * fresh, empty SkillFamily, and plugs them into the prefab's SkillLocator. CreateSkillDef copies a
 * SkillDefInfo into a new SkillDef, and AddSkillToFamily or SetSingleVariant places it into a
 * family. Every family and def made here is appended to the static skillFamilies and skillDefs
 * lists. CreateInfoSkillDef and CreateInfoRow add a display-only slot that is shown in character
 * select but hidden from the loadout.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhainonMod.Modules
{
    internal static class Skills
    {
        /// <summary>
        /// Entries are only ever appended, never removed, so building the same prefab twice leaves
        /// both sets of families in the list.
        /// </summary>
        internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static List<SkillDef> skillDefs = new List<SkillDef>();

        public static void CreateSkillFamilies(GameObject targetPrefab, bool destroyExisting = true)
        {
            // DestroyImmediate removes the old components at once, so they are gone before the new
            // slots are added; GetComponentsInChildren also reaches GenericSkills on child
            // objects.
            if (destroyExisting)
            {
                foreach (GenericSkill obj in targetPrefab.GetComponentsInChildren<GenericSkill>())
                {
                    UnityEngine.Object.DestroyImmediate(obj);
                }
            }
            // The prefab root must carry a SkillLocator, otherwise component is null and the
            // assignments below throw.
            SkillLocator component = targetPrefab.GetComponent<SkillLocator>();
            // Each slot's family is named prefab name + slot + "Family", so a prefab named "XBody"
            // gets "XBodyPrimaryFamily" and so on for the other three slots.
            component.primary = CreateGenericSkillWithSkillFamily(targetPrefab, "Primary", false);
            component.secondary = CreateGenericSkillWithSkillFamily(targetPrefab, "Secondary", false);
            component.utility = CreateGenericSkillWithSkillFamily(targetPrefab, "Utility", false);
            component.special = CreateGenericSkillWithSkillFamily(targetPrefab, "Special", false);
        }


        /// <summary>
        /// Adds the GenericSkill to the prefab root itself, whatever child the old components were
        /// on, and gives it a new family with no variants yet.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName, bool hidden = false)
        {
            GenericSkill genericSkill = targetPrefab.AddComponent<GenericSkill>();
            genericSkill.skillName = familyName;
            genericSkill.hideInCharacterSelect = hidden;
            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skillFamily.name = targetPrefab.name + familyName + "Family";
            // An empty array rather than null, so AddSkillToFamily can read Length and grow it
            // from zero.
            skillFamily.variants = new SkillFamily.Variant[0];
            // The backing field is set directly; CreateInfoRow later reads the same family back
            // through skillFamily.
            genericSkill._skillFamily = skillFamily;
            skillFamilies.Add(skillFamily);
            return genericSkill;
        }

        public static void AddSkillToFamily(SkillFamily skillFamily, SkillDef skillDef, UnlockableDef unlockableDef = null)
        {
            // Grows the array by one, keeping existing variants in place, and writes the new one
            // into the last slot; a family with 2 variants becomes 3, and the new one sits at
            // index 2.
            Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = Variant(skillDef, unlockableDef);
        }

        public static void SetSingleVariant(SkillFamily skillFamily, SkillDef skillDef, UnlockableDef unlockableDef = null)
        {
            // Replaces whatever variants the family had with exactly this one.
            skillFamily.variants = new[] { Variant(skillDef, unlockableDef) };
        }

        private static SkillFamily.Variant Variant(SkillDef skillDef, UnlockableDef unlockableDef)
        {
            // The viewable node is keyed by the skill's name token, so skillDef must be non-null
            // here.
            return new SkillFamily.Variant
            {
                skillDef = skillDef,
                unlockableDef = unlockableDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            };
        }

        public static SkillDef CreateSkillDef(SkillDefInfo info)
        {
            return CreateSkillDef<SkillDef>(info);
        }

        /// <summary>
        /// Generic so subclasses such as InfoSkillDef get the same field copy; both the Unity
        /// object name and skillName take info.skillName.
        /// </summary>
        public static T CreateSkillDef<T>(SkillDefInfo info) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.skillName = info.skillName;
            skillDef.name = info.skillName;
            skillDef.skillNameToken = info.skillNameToken;
            skillDef.skillDescriptionToken = info.skillDescriptionToken;
            skillDef.keywordTokens = info.keywordTokens;
            skillDef.icon = info.skillIcon;
            skillDef.activationState = info.activationState;
            skillDef.activationStateMachineName = info.activationStateMachineName;
            skillDef.interruptPriority = info.interruptPriority;
            skillDef.baseRechargeInterval = info.baseRechargeInterval;
            skillDef.baseMaxStock = info.baseMaxStock;
            skillDef.rechargeStock = info.rechargeStock;
            skillDef.requiredStock = info.requiredStock;
            skillDef.stockToConsume = info.stockToConsume;
            skillDef.isCombatSkill = info.isCombatSkill;
            skillDef.canceledFromSprinting = info.canceledFromSprinting;
            skillDef.forceSprintDuringState = info.forceSprintDuringState;
            skillDef.cancelSprintingOnActivation = info.cancelSprintingOnActivation;
            skillDef.beginSkillCooldownOnSkillEnd = info.beginSkillCooldownOnSkillEnd;
            skillDef.fullRestockOnAssign = info.fullRestockOnAssign;
            skillDef.resetCooldownTimerOnUse = info.resetCooldownTimerOnUse;
            skillDef.mustKeyPress = info.mustKeyPress;
            skillDef.dontAllowPastMaxStocks = info.dontAllowPastMaxStocks;

            // This is forced off regardless of the info passed in, because SkillDefInfo is not
            // consulted for it.
            skillDef.attackSpeedBuffsRestockSpeed = false;

            skillDefs.Add(skillDef);

            return skillDef;
        }

        /// <summary>
        /// Primary skills have no cooldown and need and consume no stock. With agile=true and
        /// keywords {"X"}, tokens become ["KEYWORD_AGILE", "X"] and sprinting is not cancelled on
        /// activation.
        /// </summary>
        public static SkillDef CreatePrimarySkillDef(string skillName, SerializableEntityStateType state, string nameToken, string descriptionToken, Sprite icon, string stateMachine = "Weapon", bool agile = false, params string[] keywords)
        {
            List<string> tokens = new List<string>();
            if (agile)
                tokens.Add("KEYWORD_AGILE");
            // A caller can pass null explicitly for the params array, so it is checked before
            // AddRange.
            if (keywords != null)
                tokens.AddRange(keywords);
            return CreateSkillDef(new SkillDefInfo
            {
                skillName = skillName,
                skillNameToken = nameToken,
                skillDescriptionToken = descriptionToken,
                skillIcon = icon,
                activationState = state,
                activationStateMachineName = stateMachine,
                interruptPriority = InterruptPriority.Any,
                baseRechargeInterval = 0f,
                requiredStock = 0,
                stockToConsume = 0,
                cancelSprintingOnActivation = !agile,
                keywordTokens = tokens.ToArray()
            });
        }

        /// <summary>
        /// A missing token, keyword list or icon falls back to the source skill's; source tests
        /// false when it is null or destroyed. With a max stock of 0 and a required stock of 1, the
        /// def never has enough stock to activate, and its activation state is empty.
        /// </summary>
        public static SkillDefs.InfoSkillDef CreateInfoSkillDef(string skillName, SkillDef source, string nameToken = null, string descriptionToken = null, Sprite icon = null, string[] keywordTokens = null)
        {
            SkillDefInfo info = new SkillDefInfo
            {
                skillName = skillName,
                skillNameToken = nameToken ?? (source ? source.skillNameToken : null),
                skillDescriptionToken = descriptionToken ?? (source ? source.skillDescriptionToken : null),
                keywordTokens = keywordTokens ?? (source && source.keywordTokens != null ? source.keywordTokens : new string[0]),
                skillIcon = icon ? icon : (source ? source.icon : null),
                activationState = new SerializableEntityStateType(),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Any,
                baseRechargeInterval = 0f,
                baseMaxStock = 0,
                rechargeStock = 0,
                requiredStock = 1,
                stockToConsume = 0,
                isCombatSkill = false,
                canceledFromSprinting = false,
                forceSprintDuringState = false,
                cancelSprintingOnActivation = false,
                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = true
            };
            return CreateSkillDef<SkillDefs.InfoSkillDef>(info);
        }

        public static GenericSkill CreateInfoRow(GameObject targetPrefab, string rowName, SkillDef infoDef)
        {
            GenericSkill row = CreateGenericSkillWithSkillFamily(targetPrefab, rowName, false);
            row.hideInCharacterSelect = false;

            // The row appears on the character select screen but not in the loadout editor, and it
            // is never assigned to a SkillLocator slot.
            row.hideInLoadoutSelect = true;

            SetSingleVariant(row.skillFamily, infoDef);
            return row;
        }
    }
}
