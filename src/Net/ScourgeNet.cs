/*
 * Pairs a client's Scourge request for Bloodthorn Ferry with the cast the server saw for the same
 * body. A client calls RequestGrant, which sends a BloodthornScourgeMessage. The server's
 * OnReceived then calls GrantRemote, which looks in openCasts for a waiting cast. OpenCast looks
 * in early for a waiting request. On the server or host, RequestGrant skips the pairing and grants
 * at once. Grant applies the heal and adds Scourge and Scepter Charge, but only for a Khaslana
 * body whose master is not exiting.
 */
using System.Collections.Generic;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Net
{
    // Bloodthorn Ferry's Scourge grant. A client's request is only honoured when it pairs up with a cast
    // the server itself saw for that body: whichever of the two arrives first waits, the cast for
    // CastWindow seconds and the request for EarlyWindow seconds.
    internal static class ScourgeNet
    {
        private const float EarlyWindow = 1f;
        private const float CastWindow = 3f;

        internal static void Register()
        {
            NetworkingAPI.RegisterMessageType<BloodthornScourgeMessage>();
        }

        // The server's own cast, by its body. Whichever of the cast and the request arrives first is the
        // one that waits; a second request with no cast between them is ignored.
        internal static void OpenCast(CharacterBody body)
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            // Pruning first keeps an expired entry from pairing: a request at 0 s is dropped
            // before a cast at 1.5 s, so that cast opens and waits instead.
            Prune();
            if (early.TryGetValue(body, out Pending pending))
            {
                early.Remove(body);
                Grant(body, pending.amount, pending.charge);
                return;
            }
            // A repeated cast for the same body overwrites the time and restarts its CastWindow.
            openCasts[body] = Time.time;
        }

        internal static void GrantRemote(CharacterBody body, int amount, bool charge)
        {
            // Caps what a client can ask for: a request for 5 is granted as 2.
            amount = Mathf.Clamp(amount, 0, 2);
            Prune();
            // Remove consumes the open cast, so one cast pays out at most one request.
            if (openCasts.Remove(body))
            {
                Grant(body, amount, charge);
                return;
            }
            if (early.ContainsKey(body))
            {
                Log.Warning("BloodthornScourgeMessage: second request for " + body.name +
                    " with no cast; ignored.");
                return;
            }
            early[body] = new Pending { time = Time.time, amount = amount, charge = charge };
        }

        private static void Prune()
        {
            float now = Time.time;
            List<CharacterBody> stale = null;
            foreach (KeyValuePair<CharacterBody, float> entry in openCasts)
            {
                // Covers both destroyed bodies and expired casts; with a strict greater-than, a
                // cast exactly CastWindow old is still kept.
                if (!entry.Key || now - entry.Value > CastWindow)
                {
                    (stale ?? (stale = new List<CharacterBody>())).Add(entry.Key);
                }
            }
            if (stale != null)
            {
                foreach (CharacterBody body in stale)
                {
                    openCasts.Remove(body);
                }
                // Emptied so the same list can collect stale requests below.
                stale.Clear();
            }
            foreach (KeyValuePair<CharacterBody, Pending> entry in early)
            {
                if (!entry.Key || now - entry.Value.time > EarlyWindow)
                {
                    (stale ?? (stale = new List<CharacterBody>())).Add(entry.Key);
                }
            }
            if (stale != null)
            {
                foreach (CharacterBody body in stale)
                {
                    if (body)
                    {
                        Log.Warning("BloodthornScourgeMessage: request for " + body.name +
                            " never matched a Bloodthorn cast on the server; dropped (no Scourge, heal or" +
                            " Charge).");
                    }
                    early.Remove(body);
                }
            }
        }

        // Grants directly on the server; a client sends the request to the server.
        internal static void RequestGrant(CharacterBody body, int amount, bool charge)
        {
            // Nothing is sent when there is neither Scourge nor Charge to give.
            if (!body || (amount <= 0 && !charge))
            {
                return;
            }
            // The server saw the cast itself, so no pairing is needed.
            if (NetworkServer.active)
            {
                Grant(body, amount, charge);
                return;
            }
            new BloodthornScourgeMessage
            {
                // Clamped only to fit the byte: 300 goes out as 255, and GrantRemote then cuts it
                // to 2.
                bodyId = body.netId,
                amount = (byte)Mathf.Clamp(amount, 0, byte.MaxValue),
                charge = charge
            }.Send(NetworkDestination.Server);
        }

        internal static void Grant(CharacterBody body, int amount, bool charge)
        {
            CharacterMaster master = body ? body.master : null;
            // Also called directly by RequestGrant on the server, so these checks cover both
            // routes.
            if (!NetworkServer.active || !master || !PhainonContent.IsKhaslana(body) ||
                PhainonMasterState.IsExiting(master))
            {
                return;
            }
            // Runs on every accepted grant, including one that carries only Charge and no Scourge.
            KhaslanaBodyBehaviour.HealOnHit(body);
            if (amount > 0)
            {
                PhainonMasterState.AddScourge(master, amount);
            }
            if (charge)
            {
                PhainonMasterState.GainScepterCharge(master, "Bloodthorn Ferry", 1);
            }
        }

        /// <summary>
        /// Keyed by body reference; destroyed bodies are dropped by Prune.
        /// </summary>
        private static readonly Dictionary<CharacterBody, float> openCasts = new Dictionary<CharacterBody, float>();
        private static readonly Dictionary<CharacterBody, Pending> early = new Dictionary<CharacterBody, Pending>();

        private struct Pending
        {
            public float time;
            public int amount;
            public bool charge;
        }
    }

    internal struct BloodthornScourgeMessage : INetMessage
    {
        internal NetworkInstanceId bodyId;
        internal byte amount;
        internal bool charge;

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(bodyId);
            writer.Write(amount);
            writer.Write(charge);
        }

        public void Deserialize(NetworkReader reader)
        {
            bodyId = reader.ReadNetworkId();
            amount = reader.ReadByte();
            charge = reader.ReadBoolean();
        }

        public void OnReceived()
        {
            // Only the server grants; the message does nothing on a client.
            if (!NetworkServer.active)
            {
                return;
            }
            GameObject bodyObject = NetworkServer.FindLocalObject(bodyId);
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            // An unknown id is logged and stores no pending request.
            if (!body)
            {
                Log.Warning($"BloodthornScourgeMessage: body {bodyId} not found.");
                return;
            }
            ScourgeNet.GrantRemote(body, amount, charge);
        }
    }
}
