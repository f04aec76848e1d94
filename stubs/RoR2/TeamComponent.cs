// Stand-in for RoR2 (absent here): TeamComponent, the team a body is on, with per-team member lists.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class TeamComponent : NetworkBehaviour
    {
        private static readonly List<TeamComponent>[] members = NewMembers();
        private static readonly ReadOnlyCollection<TeamComponent>[] readOnlyMembers = NewReadOnly();
        private static readonly ReadOnlyCollection<TeamComponent> emptyMembers = new ReadOnlyCollection<TeamComponent>(new List<TeamComponent>());
        private static List<TeamComponent>[] NewMembers() { var a = new List<TeamComponent>[(int)TeamIndex.Count]; for (int i = 0; i < a.Length; i++) a[i] = new List<TeamComponent>(); return a; }
        private static ReadOnlyCollection<TeamComponent>[] NewReadOnly() { var a = new ReadOnlyCollection<TeamComponent>[members.Length]; for (int i = 0; i < a.Length; i++) a[i] = new ReadOnlyCollection<TeamComponent>(members[i]); return a; }
        private TeamIndex _teamIndex = TeamIndex.None;
        private bool listed;
        public CharacterBody body { get; private set; }

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            // Here a team change only moves the component between the member lists, while RoR2
            // also raises its global leave-team and join-team events.
            set
            {
                if (_teamIndex == value) return;
                Unlist();
                _teamIndex = value;
                if (isActiveAndEnabled) List();
            }
        }

        private void Awake() { body = GetComponent<CharacterBody>(); }
        private void OnEnable() => List();
        private void OnDisable() => Unlist();
        private void OnDestroy() => Unlist();

        private void List()
        {
            if (listed || _teamIndex < 0 || _teamIndex >= TeamIndex.Count) return;
            members[(int)_teamIndex].Add(this);
            listed = true;
        }

        private void Unlist()
        {
            if (!listed) return;
            members[(int)_teamIndex].Remove(this);
            listed = false;
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex)
            => teamIndex >= 0 && teamIndex < TeamIndex.Count ? readOnlyMembers[(int)teamIndex] : emptyMembers;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            var tc = gameObject.GetComponent<TeamComponent>();
            if (tc) return tc.teamIndex;
            var filter = gameObject.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }
    }
}
