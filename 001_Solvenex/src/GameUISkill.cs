/*
 * Drives a skill slot made of an icon and a cover image whose fill amount shows the cooldown.
 * Start finds both children, so the setters work only after Start has run.
 */
using UnityEngine;

using UnityEngine.UI;

public class GameUISkill : MonoBehaviour
{
    private Image icon;
    private Image cover;

    void Start()
    {
        icon = transform.Find("skill_icon").GetComponent<Image>();
        cover = transform.Find("skill_cover").GetComponent<Image>();
    }

    public void SetSkillIcon(Sprite s)
    {
        // A null sprite hides the icon, and either way the cover is cleared.
        if (null != s)
        {
            icon.gameObject.SetActive(true);
            icon.sprite = s;
            cover.fillAmount = 0.0f;
        }
        else
        {
            icon.gameObject.SetActive(false);
            cover.fillAmount = 0.0f;
        }
    }

    public void SetSkillCD(float deg)
    {
        cover.fillAmount = deg;
    }
}
