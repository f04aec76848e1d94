// Stand-in for RoR2 (absent here): MPEventSystemLocator, finds the event system (and so the local player) a UI element belongs to.
using UnityEngine;

namespace RoR2.UI
{
    public partial class MPEventSystemLocator : MonoBehaviour
    {
        private MPEventSystem _eventSystem;

        public MPEventSystem eventSystem
        {
            get
            {
                if (!_eventSystem) _eventSystem = GetComponentInParent<MPEventSystem>();
                return _eventSystem;
            }
            set => _eventSystem = value;
        }
    }
}
