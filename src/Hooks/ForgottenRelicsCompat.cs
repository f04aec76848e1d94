/*
 * Keeps the Phainon body from gaining or holding the tar item of another plugin by installing up
 * to four separate guards when the game loads. Each guard sits in its own try block, so one that
 * fails leaves the others in place. Setup resolves types and item definitions by reflection into
 * static fields, and the hook handlers read those fields. The interactability filter and the Begin
 * detour act before the shrine runs, and the orb detour acts before its arrival logic. The
 * inventory handler removes controllers first and items second, and hatchBusy keeps it from
 * re-entering on its own changes.
 */
using System;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using MonoMod.RuntimeDetour;
using PhainonMod.Content;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Soft compatibility with Forgotten Relics: Phainon never keeps its Essence of Tar.
    /// The Shrine of Tar is not available to him and its Begin is skipped for him,
    /// a TarEssenceOrb that reaches him does nothing, and if the item lands on him
    /// anyway, FRCSharp.EssenceOfTarController is disabled and removed from his
    /// master and both items (the Essence and its hidden marker) are cleared from
    /// the inventory. Everything is found by name; nothing is referenced by type.
    /// </summary>
    internal static class ForgottenRelicsCompat
    {
        /// <summary>
        /// This GUID is looked up among the chainloader's loaded plugins, and that plugin's
        /// assembly is the first place FindType searches.
        /// </summary>
        internal const string PluginGuid = "PlasmaCore.ForgottenRelics";

        /// <summary>
        /// These names are resolved by reflection at load. If one no longer matches, its block logs
        /// a warning or an error and stays off instead of throwing out of Setup.
        /// </summary>
        private const string ShrineTypeName = "FRCSharp.ShrineOfTarComponent";
        private const string ShrineBeginName = "Begin";
        private const string OrbTypeName = "TarEssenceOrb";
        private const string OrbArrivalName = "OnArrival";
        private const string ControllerTypeName = "FRCSharp.EssenceOfTarController";
        private const string ContentTypeName = "FRCSharp.VF2ContentPackProvider";
        private const string EssenceFieldName = "essenceOfTarDef";
        private const string MarkerFieldName = "tarCorruptionHiddenDef";
        private const string BodyStartFieldName = "onBodyStart";

        /// <summary>
        /// This is set only after the type passes the Component check, and the interactability
        /// filter treats null as the block being off.
        /// </summary>
        private static Type shrineType;
        private static Type controllerType;
        /// <summary>
        /// Both are read from static fields of the content provider, and the hatch counts and
        /// clears them by their itemIndex.
        /// </summary>
        private static ItemDef essenceDef;
        private static ItemDef markerDef;
        /// <summary>
        /// This is CharacterMaster's onBodyStart delegate field, read so a controller's
        /// subscriptions can be found. It is null when the field is missing or has another type,
        /// and then Unsubscribe does nothing.
        /// </summary>
        private static System.Reflection.FieldInfo bodyStartField;
        /// <summary>
        /// The detours are held in static fields, and nothing in this class disposes them.
        /// </summary>
        private static Hook beginHook;
        private static Hook arrivalHook;
        /// <summary>
        /// This is a re-entrancy flag. Clearing items inside the inventory handler can raise the
        /// same event again, and the flag makes those nested calls return at once.
        /// </summary>
        private static bool hatchBusy;

        internal static void Init()
        {
            // Setup is deferred to onLoad so that the item catalog has assigned indices by the
            // time ReadItemDef checks itemIndex.
            RoR2Application.onLoad += SafeSetup;
        }

        private static void SafeSetup()
        {
            try
            {
                // Setup is a separate NoInlining method, so a failure to resolve a type it uses is
                // raised as an exception caught here rather than when SafeSetup is compiled.
                Hooks.ForgottenRelicsCompat.Setup();
            }
            catch (Exception e)
            {
                // This catches failures outside the inner try blocks, such as the plugin lookup,
                // and any block already installed stays installed.
                Log.Warning("ForgottenRelicsCompat: setup failed (" + e.GetType().Name + ": " + e.Message
                            + "); what was not installed is off.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Setup()
        {
            // The Unity bool conversion on Instance makes a destroyed plugin object count as not
            // installed.
            if (!Chainloader.PluginInfos.TryGetValue(PluginGuid, out var info) || !info.Instance)
            {
                Log.Info("ForgottenRelicsCompat: Forgotten Relics not installed.");
                return;
            }

            var asm = info.Instance.GetType().Assembly;
            var version = info.Metadata.Version.ToString();

            // Shrine of Tar -> block interactability.
            try
            {
                var st = FindType(asm, ShrineTypeName);
                // The filter passes this type to GetComponentInParent and GetComponentInChildren,
                // so it must derive from Component.
                if (!typeof(Component).IsAssignableFrom(st))
                {
                    throw new InvalidOperationException(ShrineTypeName + " is not a Component");
                }
                shrineType = st;
                SubscribeShrineBlock();
                Log.Info("ForgottenRelicsCompat: Forgotten Relics " + version + ": the Shrine of Tar is unavailable to Phainon.");
            }
            catch (Exception e)
            {
                // The field is nulled so the interactability filter treats the block as off.
                shrineType = null;
                Log.Warning("ForgottenRelicsCompat: Forgotten Relics " + version + ": " + ShrineTypeName
                            + " not found (" + e.GetType().Name + ": " + e.Message + "); the shrine stays available to Phainon.");
            }

            // Shrine of Tar -> skip Begin when an interactor still gets through.
            try
            {
                // This reuses the type found above, or searches again if the first block failed.
                // For example, a type rejected only by the Component check can still get its Begin
                // detour.
                var ss = shrineType ?? FindType(asm, ShrineTypeName);
                // The lookup matches only an instance method declared on the shrine type itself
                // with a single Interactor parameter, so an inherited Begin leaves this block off.
                // The detour delegate types self as MonoBehaviour because the shrine type is only
                // known at runtime.
                beginHook = new Hook(
                    (ss.GetMethod(ShrineBeginName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null,
                        new Type[] { typeof(Interactor) }, null) ?? throw new MissingMethodException(ShrineTypeName, ShrineBeginName)),
                    new Action<Action<MonoBehaviour, Interactor>, MonoBehaviour, Interactor>(OnShrineBegin));
                Log.Info("ForgottenRelicsCompat: " + ShrineTypeName + "." + ShrineBeginName + " hooked (skipped for a Phainon interactor).");
            }
            catch (Exception e)
            {
                Log.Warning("ForgottenRelicsCompat: " + ShrineTypeName + "." + ShrineBeginName + " not hooked (" + e.GetType().Name + ": " + e.Message + ").");
            }

            // Tar orb reaching him -> does nothing on arrival.
            try
            {
                // The type is looked up by its bare name, with no namespace prefix, and the Orb
                // check is needed because the handler receives self as an Orb.
                var ot = FindType(asm, OrbTypeName);
                if (!typeof(Orb).IsAssignableFrom(ot))
                {
                    throw new InvalidOperationException(OrbTypeName + " is not an Orb");
                }
                // This hooks the parameterless OnArrival declared on the orb type itself. The
                // handler reads target from the Orb base class only.
                arrivalHook = new Hook(
                    (ot.GetMethod(OrbArrivalName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null,
                        Type.EmptyTypes, null) ?? throw new MissingMethodException(OrbTypeName, OrbArrivalName)),
                    new Action<Action<Orb>, Orb>(OnOrbArrival));
                Log.Info("ForgottenRelicsCompat: " + OrbTypeName + "." + OrbArrivalName + " hooked (skipped for a Phainon target).");
            }
            catch (Exception e)
            {
                Log.Warning("ForgottenRelicsCompat: " + OrbTypeName + "." + OrbArrivalName + " not hooked (" + e.GetType().Name + ": " + e.Message + ").");
            }

            // Item on him anyway -> the escape hatch.
            try
            {
                var ct = FindType(asm, ControllerTypeName);
                // The hatch casts each controller to Behaviour so it can disable it before
                // destroying it.
                if (!typeof(Behaviour).IsAssignableFrom(ct))
                {
                    throw new InvalidOperationException(ControllerTypeName + " is not a Behaviour");
                }
                var vc = FindType(asm, ContentTypeName);
                // Both fields must be static and hold a registered ItemDef, otherwise ReadItemDef
                // throws and the whole hatch stays off.
                var essence = ReadItemDef(vc, EssenceFieldName);
                var marker = ReadItemDef(vc, MarkerFieldName);
                bodyStartField = typeof(CharacterMaster).GetField(BodyStartFieldName,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // A field of any other delegate type is dropped, because Unsubscribe reads and
                // removes its entries as Action<CharacterBody>.
                if (bodyStartField != null && bodyStartField.FieldType != typeof(Action<CharacterBody>))
                {
                    bodyStartField = null;
                }
                // A missing field does not turn the hatch off. Only the unsubscribing is lost, so
                // a removal can repeat at each spawn.
                if (bodyStartField == null)
                {
                    Log.Warning("ForgottenRelicsCompat: CharacterMaster." + BodyStartFieldName
                                + " field not found; a removed Essence of Tar comes back at Phainon's next spawn and is removed again.");
                }
                // The fields are assigned only after every lookup has succeeded and just before
                // subscribing, so the handler never sees a partial set.
                controllerType = ct;
                essenceDef = essence;
                markerDef = marker;
                SubscribeHatch();
                Log.Info("ForgottenRelicsCompat: escape hatch on: " + essence.name + " and " + marker.name
                         + " never stay on Phainon (" + ControllerTypeName + " removed first).");
            }
            catch (Exception e)
            {
                // These are reset for a failure that comes after they were assigned, so no
                // leftover values remain once the hatch is off.
                controllerType = null;
                essenceDef = null;
                markerDef = null;
                Log.Error("ForgottenRelicsCompat: Forgotten Relics " + version + ": Essence of Tar"
                          + "'s members not found (" + e.GetType().Name + ": " + e.Message + "); the escape hatch is off (the shrine block is not).");
            }
        }

        /// <summary>
        /// Keeping the subscription out of line means the On hook types are touched only when this
        /// method actually runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SubscribeShrineBlock()
        {
            On.RoR2.PurchaseInteraction.GetInteractability += OnPurchaseGetInteractability;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SubscribeHatch()
        {
            CharacterBody.onBodyInventoryChangedGlobal += OnBodyInventoryChanged;
        }

        /// <summary>
        /// The preferred assembly is tried first, then each loaded assembly in order, skipping any
        /// whose GetType throws. The first match wins, and if nothing matches a TypeLoadException
        /// is thrown for the caller's try block.
        /// </summary>
        private static Type FindType(System.Reflection.Assembly preferred, string fullName)
        {
            var t = preferred.GetType(fullName, false);
            if (t != null)
            {
                return t;
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type found;
                try
                {
                    found = asm.GetType(fullName, false);
                }
                catch (Exception)
                {
                    found = null;
                }
                if (found != null)
                {
                    return found;
                }
            }
            throw new TypeLoadException(fullName + " not found");
        }

        private static ItemDef ReadItemDef(Type content, string fieldName)
        {
            var field = content.GetField(fieldName,
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                        ?? throw new MissingFieldException(ContentTypeName, fieldName);
            // A null value, a destroyed object, a value that is not an ItemDef, or an ItemDef
            // whose itemIndex is None all throw, so the hatch never keeps an unregistered
            // definition.
            if (!(field.GetValue(null) is ItemDef def) || !def || def.itemIndex == ItemIndex.None)
            {
                throw new InvalidOperationException(ContentTypeName + "." + fieldName + " is not a registered ItemDef");
            }
            return def;
        }

        // ----- shrine block -----

        private static bool IsPhainon(GameObject bodyObject, out CharacterBody body)
        {
            // A missing or destroyed bodyObject gives a null body, which is then passed to
            // IsPhainonBody unchanged.
            body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return PhainonContent.IsPhainonBody(body);
        }

        private static Interactability OnPurchaseGetInteractability(On.RoR2.PurchaseInteraction.orig_GetInteractability orig,
            PurchaseInteraction self, Interactor activator)
        {
            // The original runs first, and only an Available result is narrowed. Any other result
            // passes through untouched.
            var result = orig(self, activator);
            if (result != Interactability.Available
                || shrineType == null
                || !activator
                || !IsPhainon(activator.gameObject, out _))
            {
                return result;
            }
            // The shrine component may sit on a parent or a child of the PurchaseInteraction, so
            // both directions are searched. Unity's bool conversion of the result decides the
            // outcome.
            var isShrine = self.GetComponentInParent(shrineType) || self.GetComponentInChildren(shrineType);
            // Only Phainon gets ConditionsNotMet, and a purchase with no shrine component nearby
            // keeps the original result.
            return isShrine ? Interactability.ConditionsNotMet : result;
        }

        private static void OnShrineBegin(Action<MonoBehaviour, Interactor> orig, MonoBehaviour self, Interactor interactor)
        {
            // A null or destroyed interactor falls through to the original Begin.
            if (interactor && IsPhainon(interactor.gameObject, out var body))
            {
                Log.Info("ForgottenRelicsCompat: " + body.name + " reached the Shrine of Tar; skipped (Phainon).");
                return;
            }
            orig(self, interactor);
        }

        private static void OnOrbArrival(Action<Orb> orig, Orb self)
        {
            // If any link in self, target, healthComponent or body is missing, the target is null
            // and the original OnArrival runs.
            var target = self != null && self.target && self.target.healthComponent ? self.target.healthComponent.body : null;
            if (PhainonContent.IsPhainonBody(target))
            {
                Log.Info("ForgottenRelicsCompat: a Tar Essence orb reached " + target.name + "; skipped (no item, no damage, no controller).");
                return;
            }
            orig(self);
        }

        // ----- escape hatch -----

        private static void OnBodyInventoryChanged(CharacterBody body)
        {
            // The busy flag is checked first, so the nested calls raised by the clearing below
            // return at once. Inventory changes are made on the server only.
            if (hatchBusy || !NetworkServer.active || !PhainonContent.IsPhainonBody(body))
            {
                return;
            }
            var master = body.master;
            if (!master)
            {
                return;
            }
            var inv = master.inventory;
            // The counts are taken before clearing, so the log line can report what was removed.
            var essenceCount = inv ? inv.GetItemCountTotal(essenceDef) : 0;
            var markerCount = inv ? inv.GetItemCountTotal(markerDef) : 0;
            // The handler exits only when there are no items of either kind and no controller. A
            // controller alone still triggers the cleanup.
            if (essenceCount <= 0 && markerCount <= 0 && !master.GetComponent(controllerType))
            {
                return;
            }
            hatchBusy = true;
            try
            {
                // Unity's Destroy takes effect later in the frame, so every controller is disabled
                // first to stop its callbacks straight away.
                var controllers = master.GetComponents(controllerType);
                foreach (var c in controllers)
                {
                    ((Behaviour)c).enabled = false;
                }
                var unsubscribed = 0;
                foreach (var c in controllers)
                {
                    // Removing the controller's onBodyStart handlers keeps it from granting the
                    // item again at his next spawn.
                    unsubscribed += Unsubscribe(master, c);
                    UnityEngine.Object.Destroy(c);
                }
                if (inv)
                {
                    // The items are cleared only after the controllers are disabled and queued for
                    // destruction.
                    ClearItem(inv, essenceDef.itemIndex);
                    ClearItem(inv, markerDef.itemIndex);
                }
                Log.Info("ForgottenRelicsCompat: " + master.name + " (Phainon): removed " + controllers.Length + " " + ControllerTypeName
                         + " (" + unsubscribed + " spawn re-grant(s) unsubscribed), "
                         + essenceDef.name + " x" + essenceCount + ", "
                         + markerDef.name + " x" + markerCount + ".");
                // A second read checks the result. Any leftover is only logged, and the next
                // inventory change runs the hatch again.
                if (inv && (inv.GetItemCountTotal(essenceDef) > 0 || inv.GetItemCountTotal(markerDef) > 0))
                {
                    Log.Warning("ForgottenRelicsCompat: " + master.name + " still holds " + essenceDef.name + " x" + inv.GetItemCountTotal(essenceDef)
                                + ", " + markerDef.name + " x" + inv.GetItemCountTotal(markerDef) + ".");
                }
            }
            catch (Exception e)
            {
                Log.Warning("ForgottenRelicsCompat: escape hatch on " + master.name + " failed (" + e.GetType().Name + ": " + e.Message + ").");
            }
            finally
            {
                // The flag is cleared in finally so that an exception cannot leave the hatch
                // blocked.
                hatchBusy = false;
            }
        }

        /// <summary>
        /// Removes every onBodyStart entry whose target is this controller and returns how many
        /// were removed. It returns 0 when the field is unknown, empty or unreadable.
        /// </summary>
        private static int Unsubscribe(CharacterMaster master, Component controller)
        {
            if (bodyStartField == null)
            {
                return 0;
            }
            try
            {
                if (!(bodyStartField.GetValue(master) is Action<CharacterBody> list))
                {
                    return 0;
                }
                var removed = 0;
                // GetInvocationList returns a snapshot, so removing entries from the event inside
                // the loop does not change the array being iterated.
                foreach (var d in list.GetInvocationList())
                {
                    if (ReferenceEquals(d.Target, controller))
                    {
                        master.onBodyStart -= (Action<CharacterBody>)d;
                        removed++;
                    }
                }
                return removed;
            }
            catch (Exception e)
            {
                Log.Warning("ForgottenRelicsCompat: unsubscribing " + ControllerTypeName + " from " + master.name + "." + BodyStartFieldName
                            + " failed (" + e.GetType().Name + ": " + e.Message + "); the item comes back at his next spawn and is removed again.");
                return 0;
            }
        }

        // Clears the item from each kind of stack it can sit in.
        private static void ClearItem(Inventory inventory, ItemIndex index)
        {
            // Each kind of stack is checked and cleared separately. The channeled stack is removed
            // by its full count, for example 3 channeled copies lead to RemoveItemChanneled(index,
            // 3).
            if (inventory.GetItemCountPermanent(index) > 0)
            {
                inventory.ResetItemPermanent(index);
            }
            if (inventory.GetItemCountTemp(index) > 0)
            {
                inventory.ResetItemTemp(index);
            }
            var channeled = inventory.GetItemCountChanneled(index);
            if (channeled > 0)
            {
                inventory.RemoveItemChanneled(index, channeled);
            }
            if (inventory.GetItemCountRented(index) > 0)
            {
                inventory.ResetItemRented(index);
            }
        }
    }
}
