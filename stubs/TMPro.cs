// Stand-in for the TextMeshPro UI text (not the package): TextMeshProUGUI keeps its text, colour
// and enabled state; nothing is drawn.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
