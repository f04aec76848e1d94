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
            Assert.Contains("FormStateNet: PhainonBody(Clone) -> KhaslanaSpawn (server is authority, direct).", output);
            return output;
        }

        static int Items(string name) => Play.Host.Player.inventory.GetItemCount(ItemCatalog.FindItemIndex(name));

        [Fact]
        public void ExitOfARemoteOwnersKhaslanaIsSentToItsFormMachine()
        {
            Transform();
            string output = Play.Run("owner client", "hurt 2000", "tick 1", "status");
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
            Assert.Equal(6, Items("PhainonScourge"));
            // The host sees the cast start; the hit and the request are the owner's client's.
            Play.Run("press primary 1", "owner client", "client tick 60", "owner host", "tick 2");
            Assert.Equal(7, Items("PhainonScourge"));
            Assert.True(Play.Host.Body.healthComponent.health > hurt);
        }

        [Fact]
        public void BloodthornRequestWithNoCastOnTheServerGrantsNothing()
        {
            Transform();
            Play.Run("owner client", "client press primary 1", "client tick 60", "owner host", "tick 2");
            Assert.Equal(6, Items("PhainonScourge"));
        }

        [Fact]
        public void ClientSeeingZeroHealthAsKhaslanaAsksTheServerAndHearsAlive()
        {
            Transform();
            float server = Play.Host.Body.healthComponent.health;
            string output = Play.Run("stale 0 3", "tick 1");
            Assert.Contains("health 0 on this client while Khaslana; death not started here", output);
            Assert.Contains("HealthResync: PhainonBody(Clone) health 0 sent again, answered alive", output);
            Assert.Contains("PhainonBody(Clone): the server says alive", output);
            Assert.Equal(server, Play.Host.Body.healthComponent.health);
            Assert.Equal(1, Items("PhainonKhaslanaActive"));
        }
    }
}
