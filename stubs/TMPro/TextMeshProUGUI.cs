// Stand-in for TextMeshPro (absent here): TextMeshProUGUI, the UI text component.
namespace TMPro
{
    public partial class TextMeshProUGUI : TMP_Text { }
}
