// Stand-in for TMPro (TextMesh Pro): TMP_Text / TextMeshProUGUI (text, font, color), TMP_FontAsset, TMP_Dropdown, TMP_InputField.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        public int value;
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }
}
