// Stand-in for Unity (TextMeshPro): text on a UI canvas.
namespace TMPro {
    /// <summary>The canvas text component.</summary>
    public class TextMeshProUGUI : TMP_Text { }
}
