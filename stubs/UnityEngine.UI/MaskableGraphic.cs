// Stand-in for Unity (absent here): MaskableGraphic.
namespace UnityEngine.UI
{
    public partial class MaskableGraphic : Graphic
    {
    }
}
