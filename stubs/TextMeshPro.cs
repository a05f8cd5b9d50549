// Stand-in for TextMeshPro: the text field of the forge's recipe description.
namespace TMPro
{
    public class TextMeshProUGUI
    {
        public string text = "";
    }
}
