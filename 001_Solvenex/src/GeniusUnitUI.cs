/*
 * Drives one slot that displays a Genius. The slot has three looks. Locked shows a question-mark
 * sprite with no level label and no lines. Level 0 shows the dimmed icon on a grey background with
 * a "0/max" label. Higher levels show full colour with the connector lines on, plus either
 * "level/max" or a yellow "max". SetGeniusAndActived binds a Genius and picks a look from its
 * level, SetUnActived unbinds it, and LevelUp advances the bound Genius and redraws the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solvenex
{
    public class GeniusUnitUI : MonoBehaviour
    {

        public Image line;
        public Image line_1;
        public Image icon;
        public Image bg;

        public Sprite icon_sprite;
        public TextMeshProUGUI level_text;

        /// <summary>
        /// Null while the slot is locked; GetIntro, GetName and GetSoul check for this and return
        /// "????" instead of reading it.
        /// </summary>
        public Genius genius { get; protected set; }
        /// <summary>
        /// Cached result of genius.IsCanLevelUp(), taken when a Genius is bound and again after
        /// every successful level-up; LevelUp refuses at once while it is false.
        /// </summary>
        private bool isCanLevelUp;
        public Sprite question_sprite;
        // Start is called before the first frame update
        private void Start()
        {
            // Falls back to the child named "level" when no label was assigned in the inspector;
            // each public setter repeats this lookup because it may be called before Start has
            // run.
            if (level_text == null)
            {
                level_text = transform.Find("level").GetComponent<TextMeshProUGUI>();
            }
        }

        public void SetUnActived()
        {
            if (level_text == null)
            {
                level_text = transform.Find("level").GetComponent<TextMeshProUGUI>();
            }
            // Clearing genius here is what switches the text getters to "????".
            genius = null;
            isCanLevelUp = false;
            icon.sprite = question_sprite;
            icon.SetNativeSize();
            icon.color = Color.white;
            bg.color = Color.white;

            level_text.enabled = false;
            line.enabled = false;
            if (line_1 != null)
            {
                line_1.enabled = false;
            }
        }

        public void SetGeniusAndActived(Genius g)
        {
            if (level_text == null)
            {
                level_text = transform.Find("level").GetComponent<TextMeshProUGUI>();
            }
            genius = g;
            isCanLevelUp = genius.IsCanLevelUp();
            // Level 0 gets the dimmed look with a "0/max" label; any higher level gets the
            // full-colour look.
            if (genius.Level == 0)
            {
                SetVisible();
            }
            else
            {
                SetActived();
            }
        }

        public void SetVisible()
        {
            if (level_text == null)
            {
                level_text = transform.Find("level").GetComponent<TextMeshProUGUI>();
            }
            icon.sprite = icon_sprite;
            icon.SetNativeSize();
            // Darkened, partly transparent tint plus a grey background marks a Genius that is
            // shown but not yet learned; the lines stay hidden.
            icon.color = new Color(0.13f, 0.13f, 0.13f, 0.615f);
            bg.color = new Color(0.537f, 0.537f, 0.537f);

            level_text.enabled = true;
            line.enabled = false;
            if (line_1 != null)
            {
                line_1.enabled = false;
            }

            level_text.color = Color.white;
            level_text.text = genius.Level.ToString() + "/" + genius.MaxLevel.ToString();
        }

        public void SetActived()
        {
            if (level_text == null)
            {
                level_text = transform.Find("level").GetComponent<TextMeshProUGUI>();
            }
            icon.sprite = icon_sprite;
            icon.SetNativeSize();
            icon.color = Color.white;
            bg.color = Color.white;

            level_text.enabled = true;
            // Connector lines only show on learned entries; line_1 is optional and may be left
            // unassigned.
            line.enabled = true;
            if (line_1 != null)
            {
                line_1.enabled = true;
            }
            // For example Level 2 of MaxLevel 5 shows a white "2/5", while Level 5 of 5 shows a
            // yellow "max".
            if (genius.Level < genius.MaxLevel)
            {
                level_text.color = Color.white;
                level_text.text = genius.Level.ToString() + "/" + genius.MaxLevel.ToString();
            }
            else
            {
                level_text.color = Color.yellow;
                level_text.text = "max";
            }
        }

        public bool LevelUp()
        {
            // Two gates: the cached flag first, then a fresh IsCanLevelUp check on the Genius, so
            // a change since binding is still caught.
            if (!isCanLevelUp)
            {
                return false;
            }
            if (genius.IsCanLevelUp())
            {
                genius.LevelUp();
                isCanLevelUp = genius.IsCanLevelUp();
                // Always redraws with the learned look, so a level 0 entry raised to level 1
                // leaves the dimmed look here.
                SetActived();
                return true;
            }
            return false;
        }

        public void BeSelected(bool isSelected)
        {
            if (level_text == null)
            {
                level_text = transform.Find("level").GetComponent<TextMeshProUGUI>();
            }
            if (isSelected)
            {
                // Icon, background and label are scaled together by 1.2 to mark selection;
                // deselecting returns all three to scale 1.
                icon.transform.localScale = new Vector3(1.2f, 1.2f, 1);
                bg.transform.localScale = new Vector3(1.2f, 1.2f, 1);
                level_text.transform.localScale = new Vector3(1.2f, 1.2f, 1);
            }
            else
            {
                icon.transform.localScale = Vector3.one;
                bg.transform.localScale = Vector3.one;
                level_text.transform.localScale = Vector3.one;
            }
        }

        public string GetIntro()
        {
            if (genius == null)
            {
                return "????";
            }
            return genius.Intro;
        }

        public string GetName()
        {
            if (genius == null)
            {
                return "????";
            }
            return genius.Name;
        }

        public string GetSoul()
        {
            if (genius == null)
            {
                return "????";
            }
            // A LevelUpSoul result of -1 is shown as an empty string rather than as a number.
            if (genius.LevelUpSoul() == -1)
            {
                return "";
            }
            return genius.LevelUpSoul().ToString();
        }
    }

}
