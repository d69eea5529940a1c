// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TMP_FontAsset: the text and how it is set
// (font, colour, margin). Nothing renders; the plain renderer prints a text each time it changes while on
// screen.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        private string _text = "";
        public TMP_FontAsset font;
        public Vector4 margin;

        public virtual string text
        {
            get => _text;
            set
            {
                string previous = _text;
                _text = value ?? "";
                PrintText(previous, _text);
            }
        }

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }
}
