// The network side of the start: the player's body owned by a remote client, and commands run on that client's side.
using System;
using System.Linq;
using RoR2;
using UnityEngine.Networking;

namespace PhainonExample
{
    public sealed partial class Host
    {
        static NetworkConnection remoteClient;

        // The remote client's connection to this host (it joins on first use).
        public static NetworkConnection RemoteClient => remoteClient ??= NetworkServer.StandInConnect();

        // owner <host|client>: who has authority over the player's body, the host or a remote client.
        void Command_owner(string[] words)
        {
            NetworkIdentity identity = Body.GetComponent<NetworkIdentity>();
            if (words.Length > 1 && words[1].Equals("client", StringComparison.OrdinalIgnoreCase)) identity.AssignClientAuthority(RemoteClient);
            else identity.RemoveClientAuthority(identity.clientAuthorityOwner);
            Console.WriteLine($"owner of {Body.name}: {(identity.clientAuthorityOwner != null ? "remote client " + identity.clientAuthorityOwner.connectionId : "host")}");
        }

        // client <command...>: runs the command on the remote client's side (no server there; messages reach the server).
        void Command_client(string[] words)
        {
            NetworkServer.StandInAs(RemoteClient, () => Execute(string.Join(" ", words.Skip(1))));
        }

        // relay <machine> <state>: the owning client's copy of one of the body's state machines enters a state, and the
        // game's NetworkStateMachine relays it with its payload to the server's copy (one copy of each object here).
        void Command_relay(string[] words)
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(Body.gameObject, words[1]);
            Type type = typeof(PhainonMod.PhainonPlugin).Assembly.GetTypes().First(t => t.Name == words[2]);
            NetworkServer.StandInAs(RemoteClient, () => machine.SetState(EntityStateCatalog.InstantiateState(type)));
            machine.StandInRelay();
            Tick(1);
            Console.WriteLine($"relayed {type.Name} to the server's {machine.customName} machine");
        }

        // stale <health> [frames]: the remote client's copy of the player's health reads that much for frames (1);
        // the server's own health is kept.
        void Command_stale(string[] words)
        {
            HealthComponent health = Body.healthComponent;
            float server = health.health;
            int frames = words.Length > 2 ? (int)Number(words[2]) : 1;
            NetworkServer.StandInAs(RemoteClient, () => { health.Networkhealth = Number(words[1]); Tick(frames); });
            health.Networkhealth = server;
            Console.WriteLine($"client's copy of {Body.name}'s health read {words[1]} for {frames} frame(s); server health {server:0.#}");
        }

        // sounds: each sound event posted so far (by name, or by Wwise id: a network sound event's), with its count.
        void Command_sounds(string[] words)
        {
            var posted = AkSoundEngine.StandInPosted.GroupBy(p => p.eventId).Select(g =>
            {
                string name = g.Select(p => p.eventName).FirstOrDefault(n => n != null);
                NetworkSoundEventIndex index = NetworkSoundEventCatalog.FindNetworkSoundEventIndex(g.Key);
                int byId = g.Count(p => p.eventName == null);
                string network = index != NetworkSoundEventIndex.Invalid ? $", network event {(int)index}" : "";
                return $"{name ?? NetworkSoundEventCatalog.GetEventNameFromNetworkIndex(index) ?? "?"} (id {g.Key}{network}) x{g.Count()}{(byId > 0 ? $" ({byId} by id)" : "")}";
            }).OrderBy(s => s, StringComparer.Ordinal).ToList();
            Console.WriteLine("sounds: " + (posted.Count > 0 ? string.Join(", ", posted) : "none"));
        }
    }
}
