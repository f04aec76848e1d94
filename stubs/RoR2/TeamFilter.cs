// Stand-in for RoR2 (absent here): TeamFilter, the team an object (a projectile, a zone) acts for.
using UnityEngine.Networking;

namespace RoR2
{
    public partial class TeamFilter : NetworkBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
        public TeamIndex defaultTeam = TeamIndex.None;
        private void Awake() { if (teamIndex == TeamIndex.None) teamIndex = defaultTeam; }
    }
}
