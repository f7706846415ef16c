// Stand-in for TextMeshPro's TextMeshProUGUI: the UI text component, a TMP_Text.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
