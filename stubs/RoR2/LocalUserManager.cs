// Stand-in for RoR2 (absent here): LocalUserManager, the players signed in on this machine.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RoR2
{
    public static partial class LocalUserManager
    {
        private static readonly List<LocalUser> localUsersList = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = localUsersList.AsReadOnly();
        public static event Action<LocalUser> onUserSignIn;

        public static LocalUser GetFirstLocalUser() => localUsersList.Count > 0 ? localUsersList[0] : null;

        public static LocalUser StandInSignIn(UserProfile profile)
        {
            var user = new LocalUser { id = localUsersList.Count + 1, userProfile = profile };
            localUsersList.Add(user);
            onUserSignIn?.Invoke(user);
            return user;
        }
    }
}
