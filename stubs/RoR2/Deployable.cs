// Stand-in for RoR2 (absent here): Deployable, an object a master owns in a deployable slot; removed from the master when destroyed.
using UnityEngine;
using UnityEngine.Events;

namespace RoR2
{
    public partial class Deployable : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
        public UnityEvent onUndeploy = new UnityEvent();

        private void OnDestroy()
        {
            if (ownerMaster) ownerMaster.RemoveDeployable(this);
        }
    }
}
