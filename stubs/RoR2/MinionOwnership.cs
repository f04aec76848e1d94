// Stand-in for RoR2 (absent here): MinionOwnership, which master owns this one, with the owner's minion group.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class MinionOwnership : NetworkBehaviour
    {
        public partial class MinionGroup
        {
            private static readonly List<MinionGroup> groups = new List<MinionGroup>();
            public readonly NetworkInstanceId ownerId;
            public MinionOwnership[] members = new MinionOwnership[4];
            public int memberCount;
            public MinionGroup(NetworkInstanceId ownerId) { this.ownerId = ownerId; }

            public static MinionGroup FindGroup(NetworkInstanceId ownerId)
            {
                foreach (var g in groups) if (g.ownerId == ownerId) return g;
                return null;
            }

            internal static void SetGroup(MinionOwnership minion, NetworkInstanceId ownerId)
            {
                if (minion.group != null)
                {
                    var old = minion.group;
                    int i = System.Array.IndexOf(old.members, minion, 0, old.memberCount);
                    if (i >= 0)
                    {
                        old.memberCount--;
                        old.members[i] = old.members[old.memberCount];
                        old.members[old.memberCount] = null;
                    }
                    if (old.memberCount == 0) groups.Remove(old);
                    minion.group = null;
                }
                if (ownerId == NetworkInstanceId.Invalid) return;
                var g = FindGroup(ownerId);
                if (g == null) { g = new MinionGroup(ownerId); groups.Add(g); }
                if (g.memberCount == g.members.Length) System.Array.Resize(ref g.members, g.members.Length * 2);
                g.members[g.memberCount++] = minion;
                minion.group = g;
            }
        }

        public CharacterMaster ownerMaster { get; private set; }
        public MinionGroup group { get; private set; }

        public void SetOwner(CharacterMaster newOwnerMaster)
        {
            ownerMaster = newOwnerMaster;
            MinionGroup.SetGroup(this, newOwnerMaster ? newOwnerMaster.netId : NetworkInstanceId.Invalid);
        }

        private void OnDestroy() { MinionGroup.SetGroup(this, NetworkInstanceId.Invalid); }
    }
}
