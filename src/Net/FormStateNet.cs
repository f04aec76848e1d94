/*
 * Lets the server push a body's "Form" state machine into a listed state, wherever that body's
 * authority sits. Enter turns the state type into its index in StateTable. If the server has
 * authority, it applies the state in place. Otherwise it sends an EnterFormStateMessage to the
 * owner's connection, or to all clients when no owner is found. The receiver looks up the body by
 * net id, checks the index, and applies the state only where it has effective authority. Register
 * must have run before any message is sent or received.
 */
using System;
using EntityStates;
using PhainonMod.Content;
using PhainonMod.Hooks;
using PhainonMod.SkillStates.Khaslana;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Net
{
    // enters a FORM machine state from the server: the server has no authority over a client body, so a server
    // SetInterruptState on it would be dropped. The server sends the owner a message instead, and the owner's
    // machine takes the interrupt exactly like an owner-side press.

    internal static class FormStateNet
    {
        // append-only ids: only ever ADD new entries at the end of the table
        private static readonly Type[] StateTable =
        {
            typeof(KhaslanaSpawn),      // 0
            typeof(KhaslanaFinalHitWait) // 1
        };

        /// <summary>
        /// The one priority passed with every form interrupt; SetInterruptState leaves a current
        /// state running if that state cannot be interrupted at this priority.
        /// </summary>
        private const InterruptPriority FormInterruptPriority = (InterruptPriority)9;

        internal static void Register()
        {
            NetworkingAPI.RegisterMessageType<EnterFormStateMessage>();
        }

        internal static void Enter(CharacterBody body, Type stateType)
        {
            // Only the server routes form states; clients and a missing or destroyed body return
            // at once.
            if (!NetworkServer.active || !body)
                return;

            // The table index is the id sent over the wire, e.g. KhaslanaFinalHitWait gives 1; a
            // type not in the table gives -1 and is refused.
            int index = Array.IndexOf(StateTable, stateType);
            if (index < 0)
            {
                Log.Error("FormStateNet: " + (stateType?.Name ?? "null") + " is not in the state table.");
                return;
            }

            // Where the server itself holds authority over the body, no message is needed and the
            // state is set directly.
            if (Util.HasEffectiveAuthority(body.gameObject))
            {
                Log.Info("FormStateNet: " + body.name + " -> " + stateType.Name
                    + " (server is authority, direct).");
                SetFormState(body.gameObject, index);
                return;
            }

            // Only the net id and the table index travel; the receiver resolves both on its side.
            EnterFormStateMessage message = new EnterFormStateMessage
            {
                bodyId = body.netId,
                stateId = (byte)index
            };
            // the body's client authority owner, else the player's own connection
            NetworkConnection target = FindOwnerConnection(body);
            if (target != null)
            {
                Log.Info($"FormStateNet: {body.name} -> {stateType.Name} (message to owner connection "
                    + $"{target.connectionId}).");
                message.Send(target);
                return;
            }

            Log.Warning("FormStateNet: " + body.name + " -> " + stateType.Name
                + ": no owner connection found, broadcasting to clients.");
            // The broadcast reaches every client, but OnReceived drops it on each machine without
            // authority over the body.
            message.Send(NetworkDestination.Clients);
        }

        private static NetworkConnection FindOwnerConnection(CharacterBody body)
        {
            // Prefers the body's cached networkIdentity and falls back to GetComponent.
            NetworkIdentity identity = body.networkIdentity ? body.networkIdentity : body.GetComponent<NetworkIdentity>();
            if (identity && identity.clientAuthorityOwner != null)
                return identity.clientAuthorityOwner;

            // Otherwise walks body, master, player controller, network user; any missing link
            // yields null, which makes Enter broadcast.
            CharacterMaster master = body.master;
            PlayerCharacterMasterController player = master ? master.playerCharacterMasterController : null;
            NetworkUser user = player ? player.networkUser : null;
            return user ? user.connectionToClient : null;
        }

        internal static void SetFormState(GameObject bodyObject, int stateId)
        {
            // The machine is found by its custom name; a body without one logs an error and
            // nothing changes.
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(bodyObject, "Form");
            if (!machine)
            {
                Log.Error("FormStateNet: " + bodyObject.name + " has no 'Form' machine.");
                return;
            }
            // stateId indexes StateTable unchecked, so callers pass an index Enter found or
            // IsValidStateId accepted; a null instance is skipped.
            EntityState state = EntityStateCatalog.InstantiateState(StateTable[stateId]);
            if (state != null)
                machine.SetInterruptState(state, FormInterruptPriority);
        }

        /// <summary>
        /// Valid ids run from 0 to Length - 1, currently 0 or 1; ids from the network are checked
        /// here first.
        /// </summary>
        internal static bool IsValidStateId(int stateId)
        {
            return stateId >= 0 && stateId < StateTable.Length;
        }
    }

    /// <summary>
    /// Serialize and Deserialize must keep the same field order: net id first, then the one-byte
    /// state id.
    /// </summary>
    internal struct EnterFormStateMessage : INetMessage
    {
        internal NetworkInstanceId bodyId;
        internal byte stateId;

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(bodyId);
            writer.Write(stateId);
        }

        public void Deserialize(NetworkReader reader)
        {
            bodyId = reader.ReadNetworkId();
            stateId = reader.ReadByte();
        }

        public void OnReceived()
        {
            // the server uses NetworkServer.FindLocalObject, clients use their own registry.
            GameObject bodyObject = NetworkServer.active
                ? NetworkServer.FindLocalObject(bodyId)
                : ClientScene.FindLocalObject(bodyId);
            // A body not spawned yet, or already destroyed, on the receiving side is logged and
            // the message dropped.
            if (!bodyObject)
            {
                Log.Warning($"EnterFormStateMessage: body {bodyId} not found.");
                return;
            }
            // Checked before SetFormState, which indexes the table without bounds checks.
            if (!FormStateNet.IsValidStateId(stateId))
            {
                Log.Warning($"EnterFormStateMessage: bad state id {stateId}.");
                return;
            }
            // only the body's authority applies the state, so a broadcast never interrupts another player's machine.
            if (!Util.HasEffectiveAuthority(bodyObject))
                return;
            Log.Info($"EnterFormStateMessage: {bodyObject.name} state {stateId} (received as owner).");
            FormStateNet.SetFormState(bodyObject, stateId);
        }
    }
}
