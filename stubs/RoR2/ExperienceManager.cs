// Stand-in for RoR2 (absent here): ExperienceManager, awarding experience to a body's team (the orbs that carry it are not shown).
using UnityEngine;

namespace RoR2
{
    public partial class ExperienceManager : MonoBehaviour
    {
        private static ExperienceManager instanceValue;
        public static ExperienceManager instance
        {
            get
            {
                if (!instanceValue) instanceValue = new GameObject("ExperienceManager").AddComponent<ExperienceManager>();
                return instanceValue;
            }
        }

        public void AwardExperience(Vector3 origin, CharacterBody body, ulong amount)
        {
            if (!body || amount == 0UL) return;
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            TeamManager.instance.GiveTeamExperience(team, amount);
        }
    }
}
