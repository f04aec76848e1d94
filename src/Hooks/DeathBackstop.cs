using System;
using System.Collections.Generic;
using EntityStates;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Core;
using PhainonMod.Net;
using PhainonMod.SkillStates.Base;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Hooks
{
    // Last guard before a player Phainon body dies.  On the server, a death that no death event
    // announced is refused while the body is protected (god mode or an active Khaslana); a
    // refused Khaslana death starts her exit.  On a client, the death is held while the body
    // looks protected and the server is asked for its health, until the server confirms the
    // death, the protection ends, or no answer comes within the limit.

    internal static class DeathBackstop
    {
        /// <summary>
        /// No-answer limit: 3 s plus twice the round-trip time, clamped to [3, 6] s. For example, a
        /// 0.4 s round trip gives 3.8 s, and a 2 s round trip gives 7 s, clamped to 6 s.
        /// </summary>
        private const float ClientNoAnswerBase = 3f;

        private const float ClientNoAnswerMax = 6f;

        /// <summary>
        /// While an episode stays open, health requests are re-sent at most this often.
        /// </summary>
        private const float ClientRequestInterval = 0.5f;

        // Refusals closer together than this belong to the same episode.
        private const float ClientEpisodeGap = 0.1f;

        // 3 s plus twice the ping, clamped to [3, 6] s.
        internal static float ClientNoAnswerLimit()
        {
            NetworkConnection connection = ClientScene.readyConnection;
            // With no ready connection the ping counts as 0, so the limit is the 3 s base.
            float ping = connection != null ? RttManager.GetConnectionFixedSmoothedRtt(connection) : 0f;
            return Mathf.Clamp(ClientNoAnswerBase + 2f * ping, ClientNoAnswerBase, ClientNoAnswerMax);
        }

        internal const float UnconfirmedRespawnDelay = 2f;

        private const float ImmuneAfterRespawnDuration = 3f;

        /// <summary>
        /// Each entry is one-shot. It lets exactly one StartDeath of that component through on the
        /// server, and OnStartDeath removes it.
        /// </summary>
        private static readonly HashSet<HealthComponent> deathEvents = new HashSet<HealthComponent>();

        internal static void Init()
        {
            On.RoR2.HealthComponent.StartDeath += OnStartDeath;
            Log.Info($"DeathBackstop: StartDeath registered (deaths without a hit: Khaslana -> Final Hit, Final Hit chain -> refused; "
                     + $"on a client: not started while protected and the server says alive; no answer for "
                     + $"{ClientNoAnswerBase:0.#} s + 2 x ping (max {ClientNoAnswerMax:0.#} s) -> death).");
        }

        /// <summary>Marks a death that came with a death event; its StartDeath goes ahead.</summary>
        internal static void NoteDeathEvent(HealthComponent health)
        {
            if (health)
            {
                // Destroyed components test false in Unity and are dropped here, so the set cannot
                // hold dead entries.
                deathEvents.RemoveWhere(h => !h);
                deathEvents.Add(health);
            }
        }

        /// <summary>The body is off-limits to death (god mode or an active Khaslana), except during the run-end kill.</summary>
        internal static bool Protected(CharacterBody body)
        {
            // While the run-end kill is active, nothing is protected, not even god mode or an
            // active Khaslana.
            if (!body || RunEndKill.active) return false;
            if (GodModeHold.IsActive(body)) return true;
            CharacterMaster master = body.master;
            return PhainonContent.IsKhaslana(body) && master && PhainonContent.IsKhaslanaActive(master);
        }

        /// <summary>Client-side end times of the Final Hit chain's grace, per health component.</summary>
        private static readonly Dictionary<HealthComponent, float> clientGraceUntil = new Dictionary<HealthComponent, float>();

        internal static void NoteClientGrace(HealthComponent health, float seconds)
        {
            if (health && !NetworkServer.active)
            {
                Prune(clientGraceUntil);
                // Grace is kept in fixed time. A newer call replaces the end time rather than
                // extending it.
                clientGraceUntil[health] = Time.fixedTime + seconds;
            }
        }

        /// <summary>Why the body is protected on this client, or null when it is not.</summary>
        private static string ClientProtection(HealthComponent health, CharacterBody body)
        {
            // On a client, an active Khaslana on the master counts as protection by itself.
            if (PhainonContent.IsKhaslanaActive(body.master)) return "Khaslana";
            return FinalHitChain(body);
        }

        /// <summary>
        /// Describes the body's place in the Final Hit chain: the Form state machine's state, the
        /// server's god mode, or the client's grace window.  null when none applies.
        /// </summary>
        internal static string FinalHitChain(CharacterBody body)
        {
            if (!body) return null;
            EntityStateMachine form = EntityStateMachine.FindByCustomName(body.gameObject, "Form");
            if (form)
            {
                PhainonSkillState phase = form.state as PhainonSkillState;
                if (phase != null && phase.InFinalHitChain)
                    return "in the Final Hit chain (" + phase.GetType().Name + ")";
            }
            // The Form state is checked first on both sides. After that the server relies on god
            // mode and a client relies on its own grace window.
            if (NetworkServer.active)
                return GodModeHold.IsActive(body) && !RunEndKill.active ? "in the Final Hit chain's grace" : null;
            HealthComponent health = body.healthComponent;
            return health && clientGraceUntil.TryGetValue(health, out float until) && Time.fixedTime < until
                ? $"in the Final Hit chain's grace ({until - Time.fixedTime:0.##} s left)" : null;
        }

        // One open refusal episode per health component on this client: when it began, the newest
        // refusal, the newest health request, the newest "alive" answer, whether the server
        // confirmed the death, and how many requests were sent.
        private struct ClientRefusal
        {
            internal float since;
            internal float last;
            internal float lastRequest;
            internal float lastAlive;
            internal bool serverDead;
            internal int requests;
        }

        private static readonly Dictionary<HealthComponent, ClientRefusal> clientRefusals = new Dictionary<HealthComponent, ClientRefusal>();

        private static void Prune<T>(Dictionary<HealthComponent, T> entries)
        {
            List<HealthComponent> stale = null;
            foreach (KeyValuePair<HealthComponent, T> entry in entries)
                if (!entry.Key)
                    (stale ?? (stale = new List<HealthComponent>())).Add(entry.Key);
            if (stale != null)
                foreach (HealthComponent gone in stale)
                    entries.Remove(gone);
        }

        /// <summary>
        /// Client-side death gate: true refuses the death while the body is protected on this
        /// client.  The first refusal of an episode asks the server for the body's health, later
        /// ones repeat the request every ClientRequestInterval.  The death goes ahead once the
        /// protection ends, the server confirms the death, or no answer has come within
        /// ClientNoAnswerLimit.
        /// </summary>
        private static bool ClientRefuses(HealthComponent self, CharacterBody body)
        {
            float now = Time.fixedTime;
            // An episode continues only if the previous refusal came within 0.1 s. Otherwise the
            // old entry is replaced by a fresh episode with a new request.
            bool episode = clientRefusals.TryGetValue(self, out ClientRefusal watch)
                           && now - watch.last <= ClientEpisodeGap;

            string protection = ClientProtection(self, body);
            if (protection == null)
            {
                if (episode)
                    Log.Info($"{body.name}: no longer protected on this client after {now - watch.since:0.##} s at health "
                             + $"{self.health:0.#}; the death goes ahead.");
                clientRefusals.Remove(self);
                return false;
            }

            if (!episode)
            {
                Prune(clientRefusals);
                // lastAlive starts at negative infinity, so silence is counted from the start of
                // the episode until the first alive answer. requests starts at 1 for the request
                // sent below.
                watch = new ClientRefusal { since = now, lastRequest = now,
                                            lastAlive = float.NegativeInfinity, requests = 1 };
                Log.Warning($"{body.name}: health {self.health:0.#} on this client while {protection}; death not started here "
                            + $"(authority {Util.HasEffectiveAuthority(body.gameObject)}), asking the server "
                            + $"(no-answer limit {ClientNoAnswerLimit():0.##} s).");
                HealthResyncNet.Request(body);
            }
            else if (watch.serverDead)
            {
                Log.Warning($"{body.name}: the server confirms the death after {now - watch.since:0.##} s "
                            + $"({protection}); the death goes ahead.");
                clientRefusals.Remove(self);
                return false;
            }
            else
            {
                float limit = ClientNoAnswerLimit();
                // Silence runs from the newer of the episode start and the last alive answer. For
                // example, since 10, last alive 12.5, now 16 and a 3 s limit give a silence of
                // 3.5, so the death goes ahead.
                float silence = now - Mathf.Max(watch.since, watch.lastAlive);
                if (silence > limit)
                {
                    Log.Warning($"{body.name}: health still {self.health:0.#} on this client and no answer from the server "
                                + $"for {silence:0.##} s (limit {limit:0.##} s, {watch.requests} requests, {protection}); "
                                + "the death goes ahead.");
                    clientRefusals.Remove(self);
                    return false;
                }
                // Requests are spaced at least 0.5 s apart. Refusals in between only extend the
                // episode.
                if (now - watch.lastRequest >= ClientRequestInterval)
                {
                    watch.lastRequest = now;
                    watch.requests++;
                    HealthResyncNet.Request(body);
                }
            }

            // last is updated only on a refusal. An episode therefore stays open only while
            // refusals keep arriving within ClientEpisodeGap of each other.
            watch.last = now;
            clientRefusals[self] = watch;
            return true;
        }

        /// <summary>
        /// Server side: a still-living player Phainon body whose authority is a remote client.
        /// </summary>
        internal static bool IsUnconfirmedDeath(CharacterBody body)
        {
            // This is never true on a client.
            if (!NetworkServer.active) return false;
            HealthComponent health = body ? body.healthComponent : null;
            return health && health.wasAlive
                && PhainonContent.IsPhainonBody(body) && PhainonMasterState.IsPlayerMaster(body.master)
                && !Util.HasEffectiveAuthority(body.gameObject);
        }

        internal static void LogUnconfirmedDeath(CharacterBody body)
        {
            HealthComponent health = body.healthComponent;
            Log.Warning($"{body.name}: the owner's client ran a death the server never had (server health {health.health:0.#}, "
                        + $"{(PhainonContent.IsKhaslana(body) ? "Khaslana" : "Phainon")}); respawning him in "
                        + $"{UnconfirmedRespawnDelay:0.#} s.");
        }

        /// <summary>
        /// Respawns the master near the body's death spot with a short Immune buff, unless the
        /// master is gone, has a new body, or the run is over.
        /// </summary>
        internal static void RespawnUnconfirmed(CharacterBody body, Vector3 footPosition)
        {
            CharacterMaster master = body ? body.master : null;
            // A master that already has a different body is not respawned, so a body that came
            // back another way is not replaced.
            if (!NetworkServer.active || !master || master.GetBody() != body
                || RunEndKill.active || (Run.instance && Run.instance.isGameOverServer))
            {
                Log.Info($"Unconfirmed death: no respawn for {(body ? body.name : "a body")} (master gone, new body or run over).");
                return;
            }

            CharacterBody prefabBody = master.bodyPrefab ? master.bodyPrefab.GetComponent<CharacterBody>() : null;
            // A safe spot is searched for using the prefab's body. If none is found, or there is
            // no prefab body, the foot position is used.
            Vector3 point = prefabBody ? TeleportHelper.FindSafeTeleportDestination(footPosition, prefabBody, RoR2Application.rng) ?? footPosition
                                  : footPosition;
            Quaternion facing = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            CharacterMaster.RespawnArgs args = new CharacterMaster.RespawnArgs { spawnBodyArgs = new CharacterMaster.SpawnBodyArgs { spawnPointPosition = point,
                                                                                                spawnPointRotation = facing },
                                                                                 wasRevivedMidStage = true };
            CharacterBody fresh = master.Respawn(ref args);
            if (!fresh)
            {
                Log.Warning($"Unconfirmed death: respawn of {master.name} returned no body.");
                return;
            }
            fresh.AddTimedBuff(RoR2Content.Buffs.Immune, ImmuneAfterRespawnDuration);
            foreach (EntityStateMachine machine in fresh.GetComponents<EntityStateMachine>())
                machine.initialStateType = machine.mainStateType;
            Log.Warning($"Unconfirmed death: {master.name} respawned at {point} ({Vector3.Distance(point, footPosition):0.#} m "
                        + $"from where he fell), {(PhainonContent.IsKhaslanaActive(master) ? "Khaslana" : "Phainon")}, "
                        + $"{ImmuneAfterRespawnDuration:0.#} s Immune.");
        }

        /// <summary>
        /// Client side: the server's answer to a health request for a body in a refusal episode.
        /// Dead lets the next refusal go ahead; alive restarts the no-answer clock.
        /// </summary>
        internal static void OnServerAnswer(HealthComponent health, bool alive)
        {
            // Answers for a body with no open episode are dropped, so an answer that arrives after
            // its episode has closed changes nothing.
            if (NetworkServer.active || !health || !clientRefusals.TryGetValue(health, out ClientRefusal watch))
                return;
            float now = Time.fixedTime;
            if (!alive)
            {
                watch.serverDead = true;
                clientRefusals[health] = watch;
                return;
            }
            // Only the first alive answer of an episode is logged. Later ones just move the
            // no-answer clock forward.
            if (watch.lastAlive == float.NegativeInfinity)
                Log.Info($"{(health.body ? health.body.name : "?")}: the server says alive "
                         + $"({now - watch.since:0.##} s after the refusal began); still refusing, health {health.health:0.#}.");
            watch.lastAlive = now;
            clientRefusals[health] = watch;
        }

        private static void OnStartDeath(On.RoR2.HealthComponent.orig_StartDeath orig, HealthComponent self)
        {
            CharacterBody body = self ? self.body : null;
            // Bodies that are already dead, not Phainon, or not player-controlled go straight to
            // the original.
            if (!self.wasAlive || !PhainonContent.IsPhainonBody(body) || !PhainonMasterState.IsPlayerMaster(body.master))
            {
                orig(self);
                return;
            }

            // A client decides only through ClientRefuses. Death events and server protection are
            // checked on the server.
            if (!NetworkServer.active)
            {
                if (!ClientRefuses(self, body))
                    orig(self);
                return;
            }

            // Remove both tests for the death-event mark and uses it up.
            if (deathEvents.Remove(self))
            {
                orig(self);
                return;
            }

            if (Protected(body))
            {
                bool khaslana = PhainonContent.IsKhaslana(body);
                // Health is set to 1 through the networked setter, so the value reaches clients
                // and the body stays alive.
                self.Networkhealth = 1f;
                Log.Warning($"{body.name}: health reached 0 without a hit (Die() or a direct health write) while "
                            + $"{(khaslana ? "Khaslana" : $"in the Final Hit chain ({GodModeHold.Get(body).Describe()})")}; "
                            + $"death refused, health set to 1{(khaslana ? ", Final Hit" : "")}.");
                CharacterMaster master = body.master;
                // The exit is started only once. A Khaslana that is already exiting is left alone.
                if (khaslana && master && !PhainonMasterState.IsExiting(master))
                    PhainonMasterState.BeginExit(master, "health set to 0");
                return;
            }

            Log.Warning($"Death: {body.name} ({(PhainonContent.IsKhaslana(body) ? "Khaslana" : "Phainon")}) died without a "
                        + $"hit or death event (Die() or a direct health write), run-end kill {RunEndKill.active}.");
            orig(self);
        }
    }
}
