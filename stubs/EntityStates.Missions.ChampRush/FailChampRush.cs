// Stand-in for RoR2 (absent here): FailChampRush, the failed end of a Champ Rush mission: every character left in the run is killed.
using System.Linq;
using RoR2;
using UnityEngine.Networking;

namespace EntityStates.Missions.ChampRush
{
    public partial class FailChampRush : EntityState
    {
        public override void OnEnter() => On.EntityStates.Missions.ChampRush.FailChampRush.Chain_OnEnter(s => s.OnEnterBody())(this);

        private void OnEnterBody()
        {
            base.OnEnter();
            if (!NetworkServer.active) return;
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToArray())
                if (body && body.healthComponent && body.healthComponent.alive)
                    body.healthComponent.Suicide(gameObject, gameObject, DamageType.Generic);
        }
    }
}
