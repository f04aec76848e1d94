// Stand-in for RoR2 (absent here): ResourceAvailability, a flag that runs queued callbacks once a catalog is ready.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public partial struct ResourceAvailability
    {
        private List<Action> pending;
        public bool available { get; private set; }

        public void CallWhenAvailable(Action callback)
        {
            if (available) { callback(); return; }
            (pending ??= new List<Action>()).Add(callback);
        }

        public void MakeAvailable()
        {
            if (available) return;
            available = true;
            List<Action> callbacks = pending;
            pending = null;
            if (callbacks != null) foreach (Action callback in callbacks) callback();
        }
    }
}
