// Stand-in for RoR2 (absent here): HGButton, the game's button (a Unity Button with its own sounds and hover options).
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class HGButton : Button
    {
    }
}
