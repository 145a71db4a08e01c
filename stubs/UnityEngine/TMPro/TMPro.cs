// Stand-in for TextMeshPro: the text components, input field, font asset and enums the game uses. Text is held, not drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        Baseline = 4098,
    }

    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Font sourceFontFile { get; set; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public float lineSpacing { get; set; }
        public bool richText { get; set; } = true;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; }
        public virtual void SetLayoutDirty() { }
        public void ForceMeshUpdate() { }
        public Material materialForRendering => m_SharedMaterial ??= new Material();
        private Material m_SharedMaterial;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string m_Text = "";
        public int characterLimit { get; set; }

        // A positive characterLimit cuts longer text, as the real field does.
        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                m_Text = v;
            }
        }

        // No keyboard types into the field here, so focus and caret have nothing to act on.
        public void ActivateInputField() { }
        public void DeactivateInputField(bool clearSelection = false) { }
        public void MoveTextEnd(bool shift) { }
    }
}
