/*
 * A client calls Request, which sends a HealthResyncMessage to the server. On the server,
 * OnReceived calls OnRequest and then Answer, and the answer goes out as a HealthResyncAnswer to
 * every client, not just the one that asked. Each client that still has the body then passes the
 * result to DeathBackstop.OnServerAnswer. The server and the host never send a request, so only a
 * remote client's reading starts this exchange.
 */
using System.Collections.Generic;
using PhainonMod.Content;
using PhainonMod.Hooks;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Net
{
    // A client whose copy of Phainon's health reads 0 or less asks the server to send it again. The server
    // marks the HealthComponent dirty so the next snapshot carries the current health, and answers whether
    // the body is still alive, so the client's death backstop can act on the server's reading.
    internal static class HealthResyncNet
    {
        private const uint HealthDirtyBit = 1 << 0;
        private const float LogInterval = 5f;

        private const bool devAnswerDead = false;

        internal static void Register()
        {
            NetworkingAPI.RegisterMessageType<HealthResyncMessage>();
            NetworkingAPI.RegisterMessageType<HealthResyncAnswer>();
        }

        internal static void Request(CharacterBody body)
        {
            // The server's copy of health is the one that decides, so only a pure client asks.
            if (NetworkServer.active || !NetworkClient.active || !body)
            {
                return;
            }
            new HealthResyncMessage { bodyId = body.netId }.Send(R2API.Networking.NetworkDestination.Server);
        }

        internal static void OnRequest(NetworkInstanceId bodyId)
        {
            Answer(bodyId);
        }

        private static void Answer(NetworkInstanceId bodyId)
        {
            GameObject bodyObject = NetworkServer.FindLocalObject(bodyId);
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            HealthComponent health = body ? body.healthComponent : null;
            // An object that exists but is not Phainon, or has no HealthComponent, gets no answer;
            // an id that finds no object at all is answered dead.
            if (bodyObject && (!PhainonContent.IsPhainonBody(body) || !health))
            {
                return;
            }
            // Taken before the dirty bit is set and sent as the verdict; a missing HealthComponent
            // counts as dead.
            bool alive = health && health.wasAlive;
            if (health)
            {
                health.SetDirtyBit(HealthDirtyBit);
            }
            // Dead answers are always logged, and a living body at most once per LogInterval:
            // requests at 0 s, 2 s and 6 s log at 0 s and 6 s.
            if (!lastLog.TryGetValue(bodyId, out float last) || Time.fixedTime - last >= LogInterval || !alive)
            {
                lastLog[bodyId] = Time.fixedTime;
                Log.Info("HealthResync: " + (body ? body.name : $"body {bodyId}") + " " +
                    (health
                        ? $"health {health.health:0.#} sent again, answered {(alive ? "alive" : "dead")}"
                        : "is gone, answered dead") +
                    " (a client's copy read 0 or less).");
            }
            // Broadcast, so every client holding this body gets the verdict.
            new HealthResyncAnswer { bodyId = bodyId, alive = alive }.Send(R2API.Networking.NetworkDestination.Clients);
        }

        // Per body: when it was last logged, so a living body is logged at most once per LogInterval.
        private static readonly Dictionary<NetworkInstanceId, float> lastLog =
            new Dictionary<NetworkInstanceId, float>();
    }

    internal struct HealthResyncMessage : INetMessage
    {
        internal NetworkInstanceId bodyId;

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(bodyId);
        }

        public void Deserialize(NetworkReader reader)
        {
            bodyId = reader.ReadNetworkId();
        }

        public void OnReceived()
        {
            // Only the server handles a request; a client that receives one ignores it.
            if (NetworkServer.active)
            {
                HealthResyncNet.OnRequest(bodyId);
            }
        }
    }

    internal struct HealthResyncAnswer : INetMessage
    {
        internal NetworkInstanceId bodyId;
        internal bool alive;

        public void Serialize(NetworkWriter writer)
        {
            // The write order of id then flag must match the read order in Deserialize.
            writer.Write(bodyId);
            writer.Write(alive);
        }

        public void Deserialize(NetworkReader reader)
        {
            bodyId = reader.ReadNetworkId();
            alive = reader.ReadBoolean();
        }

        public void OnReceived()
        {
            // The host already holds the server's health, so the answer is meant only for remote
            // clients.
            if (NetworkServer.active)
            {
                return;
            }
            GameObject bodyObject = ClientScene.FindLocalObject(bodyId);
            // Nothing is done if the body is already gone on this client.
            if (!bodyObject)
            {
                return;
            }
            HealthComponent health = bodyObject.GetComponent<HealthComponent>();
            if (health)
            {
                DeathBackstop.OnServerAnswer(health, alive);
            }
        }
    }
}
