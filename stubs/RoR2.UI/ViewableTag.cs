// Stand-in for RoR2 (absent here): ViewableTag, the "new" marker of a menu element until its viewable has been seen.
using UnityEngine;

namespace RoR2.UI
{
    public partial class ViewableTag : MonoBehaviour
    {
    }
}
