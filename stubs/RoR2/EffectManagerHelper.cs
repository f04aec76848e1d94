// Stand-in for RoR2 (absent here): EffectManagerHelper, a pooled effect instance (nothing pools here, so returning it destroys it).
using UnityEngine;

namespace RoR2
{
    public partial class EffectManagerHelper : MonoBehaviour
    {
        public void ReturnToPool() => Destroy(gameObject);
    }
}
