// Stand-in for TextMeshPro: an input field's text.
namespace TMPro
{
    public class TMP_InputField : UnityEngine.Component
    {
        public string text = "";
    }
}
