// Stand-in for RoR2 (absent here): UILayerKey, a named UI layer that a button needs on top to take input.
using UnityEngine;

namespace RoR2.UI
{
    public partial class UILayerKey : ScriptableObject
    {
    }
}
