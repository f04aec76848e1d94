/*
 * Init hooks R2API's GetStatMods at once and wraps MSU's GetStatCoefficients later, on
 * RoR2Application.onLoad. The MSU step runs only if the handler hook took, because BeforeModifier
 * and AfterModifier act only while InvokeHandler has set currentArgs and currentBody. These two
 * fields, together with depth and the snapshot stack, are shared state for the duration of a
 * Phainon handler call. Each wrapped call is compared against a snapshot taken just before it.
 * Undo restores any attack-speed argument that moved in the slowing direction and reports the
 * amounts to StatHooks.
 */
using PhainonMod.Content;
using RoR2;
using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Cecil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using R2API;
using UnityEngine;
using static R2API.RecalculateStatsAPI;

namespace PhainonMod.Hooks
{
    // Undoes attack-speed slows that other mods apply to Phainon through R2API's stat
    // arguments. Two wrapped hooks:
    //   1. R2API.RecalculateStatsAPI.GetStatMods: each stat handler's call is routed through
    //      InvokeHandler, which snapshots the attack-speed arguments and undoes any slow the
    //      handler added on Phainon;
    //   2. MSUContentBehaviour.GetStatCoefficients (when Moonstorm Shared Utils is installed):
    //      each IBodyStatArgModifier.ModifyStatArguments call is bracketed by BeforeModifier
    //      and AfterModifier, which do the same for every MSU modifier while a Phainon
    //      handler invocation is running.
    internal static class StatArgSlowHooks
    {
        /// <summary>
        /// MSU is looked up by this plugin GUID, and its type and member names are resolved by
        /// reflection in its assembly. If one of them is absent, SetupMsu logs a Warning and leaves
        /// GetStatCoefficients unhooked.
        /// </summary>
        private const string MsuGuid = "com.TeamMoonstorm.MSU";
        private const string ContentBehaviourTypeName = "MSU.MSUContentBehaviour";
        private const string ModifierInterfaceName = "MSU.IBodyStatArgModifier";
        private const string GetStatCoefficientsName = "GetStatCoefficients";
        private const string ModifyMethodName = "ModifyStatArguments";

        /// <summary>
        /// The hooks are held in static fields so they stay referenced after Init returns.
        /// </summary>
        private static ILHook handlersHook;
        private static ILHook modifiersHook;
        /// <summary>
        /// The IL callbacks set these flags only when exactly one target call was rewritten. The
        /// reason strings say why not, and are used only in the Warning logs.
        /// </summary>
        private static bool handlersWrapped;
        private static bool modifiersWrapped;
        private static string handlersReason;
        private static string modifiersReason;

        internal static void Init()
        {
            // The order matters: SetupMsu checks handlersWrapped, so the handler hook must be
            // attempted before onLoad fires.
            WrapHandlers();
            RoR2.RoR2Application.onLoad += SetupMsu;
        }

        private static string R2ApiVersion()
        {
            // The plugin's metadata version, else the assembly's own.
            return BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("com.bepis.r2api.recalculatestats", out BepInEx.PluginInfo info)
                ? info.Metadata.Version.ToString()
                : typeof(RecalculateStatsAPI).Assembly.GetName().Version.ToString();
        }

        private static void WrapHandlers()
        {
            string r2apiVersion = R2ApiVersion();
            try
            {
                // GetStatMods is non-public and is found by name. A null result sets
                // handlersReason and creates no hook.
                System.Reflection.MethodInfo target = typeof(RecalculateStatsAPI).GetMethod("GetStatMods", BindingFlags.NonPublic | BindingFlags.Static);
                // GetMethod without binding flags finds only public members. InvokeHandler must
                // therefore stay public static, which also lets the rewritten IL in R2API's
                // assembly call it.
                MethodInfo invoke = typeof(StatArgSlowHooks).GetMethod(nameof(InvokeHandler));
                if (target == null)
                {
                    handlersReason = "method not found";
                }
                else if (invoke == null)
                {
                    handlersReason = nameof(InvokeHandler) + " not found";
                }
                else
                {
                    // IL type names use '/' for the nesting separator.
                    string handlerType = typeof(StatHookEventHandler).FullName.Replace('+', '/');
                    // HookOrder.LastConfig asks MonoMod to order this manipulator after other
                    // hooks on the method. handlersWrapped is read right after the ILHook is
                    // built.
                    handlersHook = new ILHook(target, il =>
                    {
                        // The flag is reset at the start of every run, so a failed run cannot
                        // leave an earlier success standing.
                        handlersWrapped = false;
                        try
                        {
                            List<Mono.Cecil.Cil.Instruction> handlerCalls = new List<Mono.Cecil.Cil.Instruction>();
                            foreach (var instruction in il.Instrs)
                            {
                                MethodReference reference = IlCalls.Target(il, instruction);
                                if (IlCalls.Is(reference, handlerType, "Invoke"))
                                {
                                    handlerCalls.Add(instruction);
                                }
                            }
                            // Exactly one call site is required. With zero calls, or with several,
                            // the method body is left as it was and the count becomes the logged
                            // reason.
                            if (handlerCalls.Count != 1)
                            {
                                handlersReason = handlerCalls.Count + " StatHookEventHandler.Invoke calls, 1 expected";
                                return;
                            }

                            // handler.Invoke(body, args) becomes InvokeHandler(handler, body, args).
                            handlerCalls[0].OpCode = Mono.Cecil.Cil.OpCodes.Call;
                            // The stack already holds handler, body and args, in the order
                            // InvokeHandler takes them. So swapping the virtual Invoke for this
                            // static call turns the delegate into the first argument, with no
                            // other IL change.
                            handlerCalls[0].Operand = il.Import(invoke);
                            handlersWrapped = true;
                        }
                        catch (Exception e)
                        {
                            handlersWrapped = false;
                            handlersReason = e.GetType().Name + ": " + e.Message;
                        }
                    }, HookOrder.LastConfig);
                }
            }
            catch (Exception e)
            {
                // An exception thrown while building the hook, rather than inside the manipulator,
                // ends up here too.
                handlersWrapped = false;
                handlersReason = e.GetType().Name + ": " + e.Message;
            }

            if (handlersWrapped)
            {
                Log.Info("StatArgSlowHooks: R2API.RecalculateStats " + r2apiVersion + ": stat handlers wrapped; on Phainon each handler's attack-speed slow is undone (attackSpeedMultAdd, baseAttackSpeedAdd, levelAttackSpeedAdd, attackSpeedTotalMult, attackSpeedReductionMultAdd).");
            }
            else
            {
                Log.Warning("StatArgSlowHooks: R2API.RecalculateStats " + r2apiVersion + ": GetStatMods is not as expected (" + handlersReason + "); attack-speed slows other mods add through R2API's stat arguments are not ignored on Phainon.");
            }
        }

        // MSUContentBehaviour.GetStatCoefficients calls each modifier's
        //   ModifyStatArguments(args);
        // that single call is bracketed with BeforeModifier / AfterModifier.
        private static void SetupMsu()
        {
            // A plugin entry with no loaded Instance also counts as absent, because MSU's assembly
            // is taken from that instance below.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(MsuGuid, out BepInEx.PluginInfo info) || !info.Instance)
            {
                Log.Info("StatArgSlowHooks: Moonstorm Shared Utils not installed; nothing to wrap.");
                return;
            }

            string msuVersion = info.Metadata.Version.ToString();
            // Without the handler hook, currentArgs is never set, so the MSU bracket would always
            // return early.
            if (!handlersWrapped)
            {
                Log.Info("StatArgSlowHooks: MSU " + msuVersion + ": MSUContentBehaviour.GetStatCoefficients not wrapped, as R2API's stat handlers are not (see the Warning above).");
                return;
            }
            try
            {
                Assembly msu = info.Instance.GetType().Assembly;
                // throwOnError sends a missing type to the catch below, and its message becomes
                // modifiersReason.
                Type content = msu.GetType(ContentBehaviourTypeName, throwOnError: true);
                Type modifier = msu.GetType(ModifierInterfaceName, throwOnError: true);
                // The method is matched by its exact parameter list, a single StatHookEventArgs,
                // among instance methods of any visibility.
                MethodInfo target = content.GetMethod(GetStatCoefficientsName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(StatHookEventArgs) }, null) ?? throw new MissingMethodException(ContentBehaviourTypeName, GetStatCoefficientsName);
                MethodInfo modify = modifier.GetMethod(ModifyMethodName, new[] { typeof(StatHookEventArgs) }) ?? throw new MissingMethodException(ModifierInterfaceName, ModifyMethodName);
                // Like InvokeHandler, these must be public static, both for GetMethod to find them
                // and for MSU's IL to call them.
                MethodInfo before = typeof(StatArgSlowHooks).GetMethod(nameof(BeforeModifier)) ?? throw new MissingMethodException(nameof(StatArgSlowHooks), nameof(BeforeModifier));
                MethodInfo after = typeof(StatArgSlowHooks).GetMethod(nameof(AfterModifier)) ?? throw new MissingMethodException(nameof(StatArgSlowHooks), nameof(AfterModifier));

                string modifierType = modifier.FullName.Replace('+', '/');
                modifiersHook = new ILHook(target, il =>
                {
                    modifiersWrapped = false;
                    try
                    {
                        List<Mono.Cecil.Cil.Instruction> modifierCalls = new List<Mono.Cecil.Cil.Instruction>();
                        foreach (var instruction in il.Instrs)
                        {
                            MethodReference reference = IlCalls.Target(il, instruction);
                            // Only calls whose target is the interface's ModifyStatArguments
                            // count; calls on other types with the same method name are ignored.
                            if (IlCalls.Is(reference, modifierType, modify.Name))
                            {
                                modifierCalls.Add(instruction);
                            }
                        }
                        if (modifierCalls.Count != 1)
                        {
                            modifiersReason = modifierCalls.Count + " " + ModifyMethodName + " calls, 1 expected";
                            return;
                        }

                        ILCursor cursor = new ILCursor(il);
                        // BeforeModifier takes and returns nothing, so emitting it just ahead of
                        // the call, after the receiver and args are already loaded, leaves the
                        // stack as the call expects. AfterModifier likewise runs once the call has
                        // returned.
                        cursor.Goto(modifierCalls[0], MoveType.Before, false);
                        cursor.Emit(Mono.Cecil.Cil.OpCodes.Call, il.Import(before));
                        cursor.Goto(modifierCalls[0], MoveType.After, false);
                        cursor.Emit(Mono.Cecil.Cil.OpCodes.Call, il.Import(after));
                        modifiersWrapped = true;
                    }
                    catch (Exception e)
                    {
                        modifiersWrapped = false;
                        modifiersReason = e.GetType().Name + ": " + e.Message;
                    }
                }, HookOrder.LastConfig);
            }
            catch (Exception e)
            {
                modifiersWrapped = false;
                modifiersReason = e.GetType().Name + ": " + e.Message;
            }

            if (modifiersWrapped)
            {
                Log.Info("StatArgSlowHooks: MSU " + msuVersion + ": MSUContentBehaviour.GetStatCoefficients wrapped; on Phainon each MSU stat modifier's attack-speed slow is undone (Starstorm 2's Relic of Force among them; its cooldown penalty stays).");
            }
            else
            {
                Log.Warning("StatArgSlowHooks: MSU " + msuVersion + " is installed but MSUContentBehaviour.GetStatCoefficients is not as expected (" + modifiersReason + "); MSU items' attack-speed slows are undone only as the net of all MSU modifiers on Phainon.");
            }
        }

        // ---------------------------------------------------------------- bookkeeping

        // The arguments and body of the Phainon handler invocation in progress; a nested
        // invocation saves and restores the outer one.
        private static StatHookEventArgs currentArgs;
        private static CharacterBody currentBody;

        /// <summary>
        /// This replaces the single handler.Invoke in GetStatMods. A non-Phainon body outside any
        /// Phainon call goes straight through. A non-Phainon body inside a Phainon call runs with
        /// the current state cleared, and the state is restored afterwards. A Phainon body is
        /// snapshotted, run, and any slow it added is reverted.
        /// </summary>
        public static void InvokeHandler(StatHookEventHandler handler, CharacterBody body, StatHookEventArgs args)
        {
            bool phainon = PhainonContent.IsPhainonBody(body);
            // This is the fast path: nothing needs saving or restoring, so the shared state is not
            // touched.
            if (!phainon && currentArgs == null)
            {
                handler(body, args);
                return;
            }

            StatHookEventArgs outerArgs = currentArgs;
            CharacterBody outerBody = currentBody;
            // depth is saved too. If a handler throws between a BeforeModifier and its
            // AfterModifier, the open bracket therefore does not carry into the outer invocation.
            int outerDepth = depth;
            if (!phainon)
            {
                // Cleared so that MSU brackets return early for this body and never compare its
                // arguments against Phainon's.
                currentArgs = null;
                currentBody = null;
                try { handler(body, args); }
                finally
                {
                    currentArgs = outerArgs;
                    currentBody = outerBody;
                    depth = outerDepth;
                }
                return;
            }
            // The snapshot is taken before currentArgs is set, so the handler's whole effect is
            // measured against it, including any MSU modifiers run inside it.
            Snapshot before = Take(args);
            currentArgs = args;
            currentBody = body;
            try
            {
                handler(body, args);
            }
            finally
            {
                currentArgs = outerArgs;
                currentBody = outerBody;
                depth = outerDepth;
                // Undo runs in finally, after the outer state is restored, so a throwing handler
                // still has its slow reverted before the exception continues.
                Undo(body, args, before);
            }
        }

        private struct Snapshot
        {
            public float multAdd, baseAdd, levelAdd, totalMult, reduction;
        }

        // Any drop in the additive or multiplicative attack-speed arguments, and any growth of
        // the reduction, since the snapshot is reverted; what was undone is reported for the body.
        private static void Undo(CharacterBody body, StatHookEventArgs args, Snapshot before)
        {
            // Neutral values, 0 for the additive arguments and 1 for the multiplier, are reported
            // for any argument that was not reverted.
            float multAdd = 0f;
            float baseAdd = 0f;
            float levelAdd = 0f;
            float totalMult = 1f;
            float reduction = 0f;
            bool undone = false;
            // Example: multAdd goes from 0.5 to 0.2, so 0.3 is reported and the field is set back
            // to 0.5. A rise, for example to 0.8, is kept.
            if (args.attackSpeedMultAdd < before.multAdd)
            {
                multAdd = before.multAdd - args.attackSpeedMultAdd;
                args.attackSpeedMultAdd = before.multAdd;
                undone = true;
            }
            if (args.baseAttackSpeedAdd < before.baseAdd)
            {
                baseAdd = before.baseAdd - args.baseAttackSpeedAdd;
                args.baseAttackSpeedAdd = before.baseAdd;
                undone = true;
            }
            if (args.levelAttackSpeedAdd < before.levelAdd)
            {
                levelAdd = before.levelAdd - args.levelAttackSpeedAdd;
                args.levelAttackSpeedAdd = before.levelAdd;
                undone = true;
            }
            // Example: before 1.0 and after 0.5 gives a factor of 2 undone. A result of zero or
            // below is reported as infinity instead of dividing by it.
            if (args.attackSpeedTotalMult < before.totalMult)
            {
                totalMult = args.attackSpeedTotalMult > 0f
                    ? before.totalMult / args.attackSpeedTotalMult : float.PositiveInfinity;
                args.attackSpeedTotalMult = before.totalMult;
                undone = true;
            }
            // The reduction is inverted: here a growth is the slow, so only an increase is
            // reverted.
            if (args.attackSpeedReductionMultAdd > before.reduction)
            {
                reduction = args.attackSpeedReductionMultAdd - before.reduction;
                args.attackSpeedReductionMultAdd = before.reduction;
                undone = true;
            }
            if (undone && body) StatHooks.NoteArgSlowUndone(body, multAdd, baseAdd, levelAdd, totalMult, reduction);
        }

        // --------------------------------------------------------- MSU modifier nesting

        // Nested modifier calls are tracked on a fixed stack; levels beyond its capacity are
        // counted but not undone.
        private const int StackCapacity = 8;
        /// <summary>
        /// Stack slot n holds the snapshot for the modifier call at nesting level n.
        /// </summary>
        private static readonly Snapshot[] stack = new Snapshot[StackCapacity];
        private static int depth;

        public static void BeforeModifier()
        {
            if (currentArgs == null) return;
            // Example: at depth 8, a ninth nested call takes no snapshot but depth rises to 9. Its
            // AfterModifier brings depth back to 8, and since 8 is not below capacity, nothing is
            // undone for that level.
            if (depth < StackCapacity) stack[depth] = Take(currentArgs);
            depth++;
        }

        public static void AfterModifier()
        {
            // depth <= 0 skips an AfterModifier that has no matching BeforeModifier, such as after
            // InvokeHandler has restored depth.
            if (currentArgs == null || depth <= 0) return;
            depth--;
            // Each modifier is undone on its own, so one modifier's slow is reverted even when
            // another modifier's gain would have hidden it in the net. The handler-level Undo then
            // finds no remaining drop for the levels already handled.
            if (depth < StackCapacity) Undo(currentBody, currentArgs, stack[depth]);
        }

        /// <summary>
        /// Copies the five attack-speed arguments that Undo compares.
        /// </summary>
        private static Snapshot Take(StatHookEventArgs a) => new Snapshot
        {
            multAdd = a.attackSpeedMultAdd,
            baseAdd = a.baseAttackSpeedAdd,
            levelAdd = a.levelAttackSpeedAdd,
            totalMult = a.attackSpeedTotalMult,
            reduction = a.attackSpeedReductionMultAdd,
        };
    }
}
