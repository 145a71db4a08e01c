/*
 * Changes the fonts in the UI hierarchy under ui_obj. ChangeFontOnNormal points legacy Text
 * components at target_font and can rescale their sizes. ChangeUGUITextToTextPro replaces each
 * legacy Text with a TextMeshProUGUI that copies its settings. ChangeTextProOverflowMode and
 * ChangeTextProFont then adjust every TextMeshProUGUI found. Only the parameterless
 * ChangeFontOnNormal sets font_size_scale, so it must run before the recursive overload is used on
 * its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ND;

namespace Solvenex
{
    public class ChangeFontCtrl : MonoBehaviour
    {
        public Font origin_font;
        public Font target_font;
        public GameLanguage language;

        public GameObject ui_obj;

        public bool isChangeFontSize = false;
        /// <summary>
        /// Size multiplier read by the recursive ChangeFontOnNormal; as an unset field it is 0
        /// until the parameterless overload assigns it.
        /// </summary>
        float font_size_scale;
        public float outline_scale = 1;
        public float outline_width = 0.08f;
        public bool isSetAligment = false;

        public TMP_FontAsset font_asset;

        public void ChangeFontOnNormal()
        {
            if (isChangeFontSize)
            {
                // Multiplying by 1.0f forces float division of the two int sizes. For example,
                // target 24 over origin 32 gives 0.75, where integer division would give 0.
                font_size_scale = target_font.fontSize * 1.0f / origin_font.fontSize;
            }
            else 
            {
                font_size_scale = 1;
            }
            Debug.Log($"ChangeFontOnNormal : {font_size_scale}");

            ChangeFontOnNormal(ui_obj);
        }

        /// <summary>
        /// Walks root and all its descendants depth-first, inactive ones included, applying
        /// target_font and font_size_scale.
        /// </summary>
        public void ChangeFontOnNormal(GameObject root)
        {
            Text ui_text = root.GetComponent<Text>();

            // Text components that also carry UILanguageText are left untouched here.
            if (ui_text != null && ui_text.GetComponent<UILanguageText>() == null)
            {
                ui_text.font = target_font;
                // Rounds down. For example, size 25 at scale 0.75 gives 18.75, which becomes 18.
                ui_text.fontSize =  Mathf.FloorToInt( ui_text.fontSize * font_size_scale );
            }

            foreach (Transform child in root.transform)
            {
                ChangeFontOnNormal(child.gameObject);
            }
        }

        public void ChangeTextProOverflowMode()
        {
            // Passing true includes inactive objects and ui_obj itself.
            foreach (TextMeshProUGUI text_pro_ui_text in ui_obj.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                text_pro_ui_text.enableWordWrapping = true;
                text_pro_ui_text.overflowMode = TextOverflowModes.Ellipsis;

                if ( isSetAligment )
                {
                    text_pro_ui_text.alignment = TextAlignmentOptions.Center;
                }

                // Writes the outline width into the shader property of the material each text
                // renders with.
                text_pro_ui_text.materialForRendering.SetFloat("_OutlineWidth",outline_width);
            }
        }
    
        /// <summary>
        /// Converts every legacy Text under ui_obj, inactive ones included, into a TextMeshProUGUI
        /// on the same GameObject and carries over text, color, size, alignment and best-fit
        /// settings.
        /// </summary>
        public void ChangeUGUITextToTextPro()
        {
            foreach (Text ui_text in ui_obj.GetComponentsInChildren<Text>(true))
            {
                GameObject temp_obj = ui_text.gameObject;

                RectTransform rectTransform = ui_text.GetComponent<RectTransform>();

                // Rect position and size are captured before the swap and written back after the
                // new component is added.
                Vector3 rt_position = rectTransform.localPosition;
                Vector3 rt_sizeDelta = rectTransform.sizeDelta;

                // The string is saved before the Text component is destroyed.
                string ui_text_text = ui_text.text;

                Outline outline = ui_text.GetComponent<Outline>();

                DestroyImmediate(ui_text.GetComponent<UILanguageText>());

                DestroyImmediate(ui_text);

                TextMeshProUGUI text_pro_ui = temp_obj.AddComponent<TextMeshProUGUI>();

                text_pro_ui.font = font_asset;
                text_pro_ui.color = ui_text.color;
                text_pro_ui.fontSize = ui_text.fontSize;
                // A line spacing of exactly 1 maps to TMP spacing 0; any other value maps to -8.
                if (ui_text.lineSpacing == 1)
                {
                    text_pro_ui.lineSpacing = 0;
                }
                else 
                {
                    text_pro_ui.lineSpacing = -8;
                }
                
                text_pro_ui.enableWordWrapping = true;
                text_pro_ui.overflowMode = TextOverflowModes.Ellipsis;

                text_pro_ui.richText = ui_text.supportRichText;
                text_pro_ui.alignment = GetAlignment( ui_text.alignment );

                // Best-fit settings become TMP auto-sizing with the same minimum and maximum
                // sizes.
                text_pro_ui.enableAutoSizing = ui_text.resizeTextForBestFit;
                text_pro_ui.fontSizeMax = ui_text.resizeTextMaxSize;
                text_pro_ui.fontSizeMin = ui_text.resizeTextMinSize;

                text_pro_ui.text = ui_text_text;

                // Marks the layout for rebuild so the new component's size is recalculated.
                text_pro_ui.SetLayoutDirty();

                rectTransform.sizeDelta = rt_sizeDelta;
                rectTransform.localPosition = rt_position;

                DestroyImmediate(outline);
            }
        }

        /// <summary>
        /// Maps each of the nine TextAnchor positions to the matching TMP option; a value outside
        /// the switch keeps the Baseline default.
        /// </summary>
        private TextAlignmentOptions GetAlignment( UnityEngine.TextAnchor text_anchor )
        {
            TextAlignmentOptions text_alignment_options = TextAlignmentOptions.Baseline;
            switch (text_anchor)
            {
                case TextAnchor.UpperLeft:
                    text_alignment_options = TextAlignmentOptions.TopLeft;
                break;
                case TextAnchor.UpperCenter:
                    text_alignment_options = TextAlignmentOptions.Top;
                break;
                case TextAnchor.UpperRight:
                    text_alignment_options = TextAlignmentOptions.TopRight;
                break;
                case TextAnchor.MiddleLeft:
                    text_alignment_options = TextAlignmentOptions.Left;
                break;
                case TextAnchor.MiddleCenter:
                    text_alignment_options = TextAlignmentOptions.Center;
                break;
                case TextAnchor.MiddleRight:
                    text_alignment_options = TextAlignmentOptions.Right;
                break;
                case TextAnchor.LowerLeft:
                    text_alignment_options = TextAlignmentOptions.BottomLeft;
                break;
                case TextAnchor.LowerCenter:
                    text_alignment_options = TextAlignmentOptions.Bottom;
                break;
                case TextAnchor.LowerRight:
                    text_alignment_options = TextAlignmentOptions.BottomRight;
                break;
            }
            return text_alignment_options;
        }

        /// <summary>
        /// Assigns font_asset to every TextMeshProUGUI under ui_obj, including inactive ones.
        /// </summary>
        public void ChangeTextProFont()
        {
            foreach (TextMeshProUGUI text_pro_ui in ui_obj.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                text_pro_ui.font = font_asset;
            }
        }
    }
}
