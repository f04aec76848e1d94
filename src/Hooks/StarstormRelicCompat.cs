/*
 * Binds to Starstorm 2's Relic of Force through reflection and two emitted delegates once the game
 * has loaded, then measures how much attack speed that relic removes from a given body. Init hooks
 * Setup onto game load. Setup resolves the types, field and method and stores the delegates and
 * types only after every check passes. AttackSpeedPenalty reads a body's modifier array and runs
 * each matching entry against a shared scratch argument object. A null getModifiers acts as the
 * off switch: Setup's failure path and AttackSpeedPenalty's catch both clear it, after which every
 * call returns 0.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using R2API;
using RoR2;
using UnityEngine;

namespace PhainonMod.Hooks
{
    // Starstorm 2's RelicOfForce+Behavior (com.TeamMoonstorm.Starstorm2) applies an attack-speed
    // penalty through MSU: MSU.MSUContentBehaviour holds the body's MSU.IBodyStatArgModifier
    // entries, whose ModifyStatArguments(StatHookEventArgs) lowers the attack-speed mult-add.
    // For a body we read MSUContentBehaviour._bodyStatArgModifiers and invoke only the entries of
    // exactly the RelicOfForce+Behavior type; their summed attack-speed mult-add below zero is the
    // penalty. The members are bound by reflection, so if any binding fails the penalty is left
    // uncancelled (with a warning).
    internal static class StarstormRelicCompat
    {
        internal const string PluginGuid = "com.TeamMoonstorm.Starstorm2";
        /// <summary>
        /// The '+' is reflection's separator for nested types, so Assembly.GetType finds Behavior
        /// declared inside RelicOfForce.
        /// </summary>
        private const string BehaviourTypeName = "SS2.Items.RelicOfForce+Behavior";
        private const string ModifierInterfaceName = "MSU.IBodyStatArgModifier";
        private const string ContentBehaviourTypeName = "MSU.MSUContentBehaviour";
        private const string ModifiersFieldName = "_bodyStatArgModifiers";
        private const string ModifyMethodName = "ModifyStatArguments";

        private static Type relicBehaviour;
        private static Type contentBehaviour;
        /// <summary>
        /// AttackSpeedPenalty checks only this field, relying on contentBehaviour, relicBehaviour
        /// and modify being set whenever it is non-null; Setup keeps that true by assigning all
        /// four together at the end.
        /// </summary>
        private static Func<Component, object[]> getModifiers;
        private static Action<object, RecalculateStatsAPI.StatHookEventArgs> modify;

        // Reused argument object the relic's modifier writes into.
        private static readonly RecalculateStatsAPI.StatHookEventArgs scratch = new RecalculateStatsAPI.StatHookEventArgs();

        internal static void Init()
        {
            RoR2Application.onLoad += Setup;
        }

        private static void Setup()
        {
            // !info.Instance uses Unity's bool conversion on the plugin object, so a missing or
            // destroyed instance is treated as not installed.
            if (!Chainloader.PluginInfos.TryGetValue(PluginGuid, out var info) || !info.Instance)
            {
                Log.Info("StarstormRelicCompat: Starstorm 2 not installed; no Relic of Force to cancel.");
                return;
            }

            try
            {
                var assembly = info.Instance.GetType().Assembly;
                // Passing true makes a missing type throw into the catch below instead of
                // returning null.
                var behaviour = assembly.GetType(BehaviourTypeName, true);
                var iface = behaviour.GetInterface(ModifierInterfaceName)
                            ?? throw new MissingMemberException(BehaviourTypeName, ModifierInterfaceName);
                // MSUContentBehaviour is looked up in the assembly that declares the interface,
                // not in Starstorm's own assembly.
                var content = iface.Assembly.GetType(ContentBehaviourTypeName, true);
                // The emitted getter takes a Component, and GetComponent(contentBehaviour) needs a
                // component type, so anything else is rejected here.
                if (!typeof(Component).IsAssignableFrom(content))
                    throw new InvalidOperationException("MSU.MSUContentBehaviour is not a Component");
                var modifiersField = content.GetField(ModifiersFieldName,
                                         BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                                     ?? throw new MissingFieldException(ContentBehaviourTypeName, ModifiersFieldName);
                // The getter hands the field back as object[], which works through array
                // covariance only for an array of a reference type. An IBodyStatArgModifier[]
                // passes, but a list or an array of another element type is refused.
                if (modifiersField.FieldType != iface.MakeArrayType())
                    throw new InvalidOperationException(
                        $"{ContentBehaviourTypeName}.{ModifiersFieldName} is {modifiersField.FieldType}");
                // Asking for the exact parameter list keeps GetMethod from matching an overload
                // with other arguments.
                var modifyMethod = behaviour.GetMethod(ModifyMethodName,
                                       BindingFlags.Instance | BindingFlags.Public, null,
                                       new[] { typeof(RecalculateStatsAPI.StatHookEventArgs) }, null)
                                   ?? throw new MissingMethodException(BehaviourTypeName, ModifyMethodName);
                getModifiers = EmitFieldGetter(content, modifiersField);
                modify = EmitInvoker(behaviour, modifyMethod);
                contentBehaviour = content;
                relicBehaviour = behaviour;
            }
            catch (Exception e)
            {
                // EmitInvoker can throw after getModifiers was already assigned, so both delegates
                // are cleared to keep the off switch consistent.
                getModifiers = null;
                modify = null;
                Log.Warning($"StarstormRelicCompat: Starstorm 2 {info.Metadata.Version} is installed but Relic of Force's members " +
                            $"were not found ({e.GetType().Name}: {e.Message}); its attack-speed penalty is not cancelled on Phainon.");
                return;
            }

            Log.Info($"StarstormRelicCompat: Starstorm 2 {info.Metadata.Version}: {BehaviourTypeName}.{ModifyMethodName} " +
                     $"found through {ContentBehaviourTypeName}.{ModifiersFieldName} ({contentBehaviour.Assembly.GetName().Name}); " +
                     "Relic of Force's attack-speed penalty is cancelled on Phainon (its cooldown penalty stays).");
        }

        private static Func<Component, object[]> EmitFieldGetter(Type content, FieldInfo field)
        {
            // Attaching the method to this module with skipVisibility true lets the IL read the
            // non-public field without access checks.
            var getter = new DynamicMethod("PhainonMod_GetBodyStatArgModifiers", typeof(object[]),
                new[] { typeof(Component) }, typeof(StarstormRelicCompat).Module, true);
            var il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, content);
            // Ldfld leaves the field's array reference on the stack, and that same reference is
            // returned.
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
            return (Func<Component, object[]>)getter.CreateDelegate(typeof(Func<Component, object[]>));
        }

        private static Action<object, RecalculateStatsAPI.StatHookEventArgs> EmitInvoker(Type behaviour, MethodInfo method)
        {
            var invoker = new DynamicMethod("PhainonMod_RelicOfForceModify", null,
                new[] { typeof(object), typeof(RecalculateStatsAPI.StatHookEventArgs) },
                typeof(StarstormRelicCompat).Module, true);
            var il = invoker.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, behaviour);
            il.Emit(OpCodes.Ldarg_1);
            // Callvirt dispatches virtually; because callers pass only objects of exactly
            // relicBehaviour's type, this runs Behavior's own implementation.
            il.Emit(OpCodes.Callvirt, method);
            il.Emit(OpCodes.Ret);
            return (Action<object, RecalculateStatsAPI.StatHookEventArgs>)invoker.CreateDelegate(
                typeof(Action<object, RecalculateStatsAPI.StatHookEventArgs>));
        }

        // Total attack-speed deficit (>= 0) Starstorm's relics impose on this body; 0 when it has
        // none or the bridge could not be set up.
        internal static float AttackSpeedPenalty(CharacterBody body)
        {
            // Bodies without an assigned index are skipped before any reflection work.
            if (getModifiers == null || body.bodyIndex == BodyIndex.None)
                return 0f;
            try
            {
                var content = body.GetComponent(contentBehaviour);
                // Unity's bool conversion treats a missing component as false, giving null and a
                // result of 0.
                var modifiers = content ? getModifiers(content) : null;
                if (modifiers == null)
                    return 0f;
                var deficit = 0f;
                for (var i = 0; i < modifiers.Length; i++)
                {
                    var modifier = modifiers[i];
                    if (modifier == null ||
                        modifier.GetType() != relicBehaviour) // exact type: do not pick up subclasses
                        continue;
                    // Resetting before each call isolates one modifier's contribution. For
                    // example, two relic entries writing -0.2 and -0.3 give a deficit of 0.5,
                    // while an entry writing +0.1 adds nothing.
                    scratch.attackSpeedMultAdd = 0f;
                    modify(modifier, scratch);
                    if (scratch.attackSpeedMultAdd < 0f)
                        deficit -= scratch.attackSpeedMultAdd;
                }
                return deficit;
            }
            catch (Exception e)
            {
                // Stop reading after any failure; the penalty stays uncancelled for the session.
                getModifiers = null;
                // The returned 0 makes this call behave as if the body had no relic.
                Log.Warning($"StarstormRelicCompat: reading Relic of Force failed ({e.GetType().Name}: {e.Message}); " +
                            "its attack-speed penalty is no longer cancelled on Phainon this session.");
                return 0f;
            }
        }
    }
}
