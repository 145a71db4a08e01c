/*
 * Highlights one of a dialog's choices and fills the text of its two choice labels, updating the
 * key-tip widget each time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solvenex {
  public class DialogBoxSelection : MonoBehaviour
  {
    private List<TextMeshProUGUI> text_list;
    public List<Image> menu_list;
    public List<Image> bg_image;
    public KeyTipsUI keyTips;

    void Start()
    {
      
    }

    /// <summary>
    /// Hides every highlight and background, then enables only the chosen index. bg_image needs at
    /// least as many entries as menu_list.
    /// </summary>
    public void ShowSelected(int index, bool isUseJoystic)
    {
      for(int i = 0;i < menu_list.Count;i++)
      {
        menu_list[i].enabled = false;
        bg_image[i].enabled = false;
      }
      menu_list[index].enabled = true;
      bg_image[index].enabled = true;
      keyTips.ShowInGame(isUseJoystic, true);
    }

    public void SetText(int index,string text)
    {
      // The labels are looked up once and cached, so only indices 0 and 1 are valid.
      if(text_list == null)
      {
        text_list = new List<TextMeshProUGUI>();
        text_list.Add(this.transform.Find("select_0/select_text").GetComponent<TextMeshProUGUI>());
        text_list.Add(this.transform.Find("select_1/select_text").GetComponent<TextMeshProUGUI>());
      }
      text_list[index].text = text;
      keyTips.tips_str = UITextCtrl.Instance.continues_str;
    }
  }
}
