// Stand-in for TextMesh Pro's TMP_Text and TMP_InputField (stubs/UnityEngine/TMPro): the text and colour they hold; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
