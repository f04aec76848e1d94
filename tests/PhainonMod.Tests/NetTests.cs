/*
 * Covers what the mod does over the network: which network sound events his hits emit, how form
 * changes of a body owned by a remote client are sent to that owner, how Bloodthorn reward
 * requests are checked against the server's own cast, and how a client that sees 0 health as
 * Khaslana asks the server. The 'owner' and 'client' commands switch which side owns the body and
 * drive the client's side, while everything else runs on the host. Sound checks count posts by
 * Wwise id, since network sound events are posted by id and not by name.
 */
using System.Linq;
using RoR2;
using Xunit;

namespace PhainonMod.Tests
{
    public class NetTests
    {
        // Phainon transformed into Khaslana (the host has authority: the Form machine is set directly).
        static string Transform(int distance = 3)
        {
            string output = Play.Run($"run {distance}", "tick 90", "give PhainonCoreflame 12", "tick 5", "press special 40", "tick 120");
            // With the server owning the body, the form state is set directly instead of being
            // sent as a message.
            Assert.Contains("FormStateNet: PhainonBody(Clone) -> KhaslanaSpawn (server is authority, direct).", output);
            return output;
        }

        /// <summary>
        /// Unlike the Khaslana tests, this counts with GetItemCount rather than the permanent
        /// count.
        /// </summary>
        static int Items(string name) => Play.Host.Player.inventory.GetItemCount(ItemCatalog.FindItemIndex(name));

        // How often the network sound event of that name was emitted so far (posted by its Wwise id, not by name).
        static int Emitted(string eventName)
        {
            // Reading Play.Host first makes its getter run before the catalogs are queried.
            _ = Play.Host;
            uint akId = NetworkSoundEventCatalog.GetAkIdFromNetworkSoundEventIndex(NetworkSoundEventCatalog.FindNetworkSoundEventIndex(eventName));
            // An id of 0 means the event name was not found, and the count below would then mean
            // nothing.
            Assert.NotEqual(0u, akId);
            // Posts with no name are the ones made by id, which is how network sound events
            // arrive.
            return AkSoundEngine.StandInPosted.Count(p => p.eventId == akId && p.eventName == null);
        }

        [Fact]
        public void HitsOfSlashLightBotEAndBloodthornEmitTheirNetworkSoundEvents()
        {
            // Baseline counts are taken first, since the shared host keeps the counts from earlier
            // tests.
            int slash = Emitted("Play_Phainon_Slash1Hit"), light = Emitted("Play_Phainon_LightHit");
            int execute = Emitted("Play_Phainon_ExecuteKill"), bloodthorn = Emitted("Play_Phainon_BloodthornHit");
            Play.Run("run 5", "tick 90", "press primary 30");
            Assert.Equal(slash + 1, Emitted("Play_Phainon_Slash1Hit"));
            Play.Run("run 5", "tick 90", "press secondary 2", "tick 40");
            Assert.Equal(light + 1, Emitted("Play_Phainon_LightHit"));
            Assert.Contains("1 executed", Play.Run("run 5", "tick 90", "press special 1", "tick 60"));
            Assert.Equal(execute + 1, Emitted("Play_Phainon_ExecuteKill"));
            Transform(5);
            Play.Run("press primary 5", "tick 120");
            // Bloodthorn may hit more than once, so only an increase is required.
            Assert.True(Emitted("Play_Phainon_BloodthornHit") > bloodthorn);
            Assert.Contains("Play_Phainon_BloodthornHit (id ", Play.Run("sounds"));
        }

        [Fact]
        public void BotEsBlastThatExecutesNoOneEmitsNoKillCue()
        {
            var threshold = Play.Host.Setting("Skills/Beginning of the End Execute Max Base Health");
            Assert.NotNull(threshold);
            object old = threshold.BoxedValue;
            // A threshold of 0 base health means the blast executes nothing.
            threshold.BoxedValue = 0f;
            try
            {
                int execute = Emitted("Play_Phainon_ExecuteKill");
                Assert.Contains("0 executed", Play.Run("run 5", "tick 90", "press special 1", "tick 60"));
                Assert.Equal(execute, Emitted("Play_Phainon_ExecuteKill"));
            }
            finally { threshold.BoxedValue = old; }
        }

        [Fact]
        public void TransformationOfARemoteOwnersBodyIsSentToItsFormMachine()
        {
            // The owner's client entered the transformation; the server's copy of the Weapon machine gets it relayed.
            string output = Play.Run("run 5", "tick 90", "give PhainonCoreflame 12", "owner client", "relay Weapon TransformIntoKhaslana", "client tick 1", "status");
            Assert.Contains("FormStateNet: PhainonBody(Clone) -> KhaslanaSpawn (message to owner connection 1).", output);
            Assert.Contains("EnterFormStateMessage: PhainonBody(Clone) state 0 (received as owner).", output);
            Assert.Contains("machine Form: KhaslanaSpawn", output);
            // After 120 client ticks the transformation completes, and the host takes ownership
            // back.
            Assert.Contains("Transform: ok", Play.Run("client tick 120", "owner host"));
            // The server's copy left the state on the server, and its invincibility with it.
            Play.Run("hurt 50");
            Assert.True(Play.Host.Body.healthComponent.health < Play.Host.Body.healthComponent.fullHealth);
        }

        [Fact]
        public void RelayedBeginningOfTheEndBlastsOnTheServerAtTheOwnersCentre()
        {
            // The centre is the owner's payload: the server's copy names no target of its own.
            string output = Play.Run("run 5", "tick 90", "owner client", "relay Weapon BeginningOfTheEnd", "client tick 90", "status");
            // With no target on the server copy, the printed centre is the one relayed from the
            // owner.
            Assert.Contains("BotE: centre (0.0, 2.0, 0.7) (target none), radius 50 m: 1 executed", output);
            Assert.Contains("machine Weapon: Idle", output);
        }

        [Fact]
        public void ExitOfARemoteOwnersKhaslanaIsSentToItsFormMachine()
        {
            Transform();
            string output = Play.Run("owner client", "hurt 2000", "tick 1", "status");
            // Ownership moves to the client before the lethal 2000 damage, so the exit goes out as
            // a message, with state 1 being the final-hit wait.
            Assert.Contains("FormStateNet: PhainonBody(Clone) -> KhaslanaFinalHitWait (message to owner connection 1).", output);
            Assert.Contains("EnterFormStateMessage: PhainonBody(Clone) state 1 (received as owner).", output);
            Assert.Contains("machine Form: KhaslanaFinalHitWait", output);
        }

        [Fact]
        public void BloodthornRequestFromTheClientIsGrantedAgainstTheServersCast()
        {
            Transform();
            Play.Run("hurt 100");
            float hurt = Play.Host.Body.healthComponent.health;
            // The transformation starts Scourge at 6.
            Assert.Equal(6, Items("PhainonScourge"));
            // The host sees the cast start; the hit and the request are the owner's client's.
            Play.Run("press primary 1", "owner client", "client tick 60", "owner host", "tick 2");
            // The request is granted: Scourge rises to 7 and health climbs above its level after
            // 'hurt 100'.
            Assert.Equal(7, Items("PhainonScourge"));
            Assert.True(Play.Host.Body.healthComponent.health > hurt);
        }

        [Fact]
        public void BloodthornRequestWithNoCastOnTheServerGrantsNothing()
        {
            Transform();
            // Here the client presses alone. The host never started the cast, so the request has
            // nothing to match and Scourge stays at 6.
            Play.Run("owner client", "client press primary 1", "client tick 60", "owner host", "tick 2");
            Assert.Equal(6, Items("PhainonScourge"));
        }

        [Fact]
        public void ClientSeeingZeroHealthAsKhaslanaAsksTheServerAndHearsAlive()
        {
            Transform();
            float server = Play.Host.Body.healthComponent.health;
            // Puts a stale health of 0 on the client's view of the body.
            string output = Play.Run("stale 0 3", "tick 1");
            Assert.Contains("health 0 on this client while Khaslana; death not started here", output);
            Assert.Contains("HealthResync: PhainonBody(Clone) health 0 sent again, answered alive", output);
            Assert.Contains("PhainonBody(Clone): the server says alive", output);
            // The server's health is untouched and the form counter is still 1.
            Assert.Equal(server, Play.Host.Body.healthComponent.health);
            Assert.Equal(1, Items("PhainonKhaslanaActive"));
        }
    }
}
