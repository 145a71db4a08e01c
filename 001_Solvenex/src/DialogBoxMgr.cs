/*
 * Hands out pooled DialogBox instances and picks the prefab by text length and current language.
 * Each frame it reorders the dialog children by their index field.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
public class DialogBoxMgr : MonoBehaviour
{
    public List<GameObject> english_dialog_prefab;
    public List<GameObject> chinese_dialog_prefab;

    public List<int> english_dialog_num;
    public List<int> chinese_dialog_num;

    private List<DialogBox> using_dialog_list;

    void Start()
    {
        using_dialog_list = new List<DialogBox>();
    }

    /// <summary>
    /// Selection pass that repeatedly takes the remaining dialog with the highest index and gives
    /// it the next sibling slot. The highest index ends up first and is drawn behind later
    /// siblings; on equal indexes the earlier one wins.
    /// </summary>
    void Update()
    {
        List<DialogBox> list = new List<DialogBox>(GetComponentsInChildren<DialogBox>());
        // j is fixed to the starting count, so the loop still runs that many times as items are
        // removed.
        for (int j = list.Count, i = 0; i < j; i++) {
            DialogBox maxIndexDialog = null;
            for (int k = 0; k < list.Count; k++) {
                if (maxIndexDialog == null) {
                    if (list[k] == null) {
                        continue;
                    }
                    maxIndexDialog = list[k];
                }
                else {
                    if (list[k] == null) {
                        continue;
                    }
                    if (list[k].index > maxIndexDialog.index) {
                        maxIndexDialog = list[k];
                    }
                }
            }
            if (maxIndexDialog != null) {
                maxIndexDialog.transform.SetSiblingIndex(i);
            }
            list.Remove(maxIndexDialog);
        }
    }

    public DialogBox GetDialogBox(string dialog)
    {
        GameObject temp_obj = ChoiceGameObject(dialog);

        DialogBox dialog_box = null;

        // A pooled box is reused only if its name matches the chosen prefab and it is marked free.
        for (int i = 0; i < using_dialog_list.Count; i++)
        {
            if (using_dialog_list[i].name.Equals(temp_obj.name) && using_dialog_list[i].isCanReuse)
            {
                dialog_box = using_dialog_list[i];
                dialog_box.isCanReuse = false;
                break;
            }
        }

        if (dialog_box == null)
        {
            GameObject go = Instantiate(temp_obj);
            // Removing "(Clone)" makes the instance name equal the prefab name, which the match
            // above relies on.
            go.transform.name = go.transform.name.Replace("(Clone)", "");
            dialog_box = go.GetComponent<DialogBox>();

            using_dialog_list.Add(dialog_box);
            
        }

        // Both reused and new boxes are re-parented and have their scale and position reset.
        dialog_box.transform.SetParent(transform);
        dialog_box.transform.localScale = Vector3.one;
        dialog_box.transform.localPosition = Vector3.zero;
        dialog_box.isCanReuse = false;

        return dialog_box;
    }

    /// <summary>
    /// The num and prefab lists pair up by position, and thresholds are expected to ascend because
    /// the first hit wins. For example, with thresholds [10, 30, 60], a length of 25 picks prefab
    /// 1.
    /// </summary>
    GameObject ChoiceGameObject(string dialog)
    {
        int length = dialog.Length;

        List<int> using_dialog_num = null;
        List<GameObject> using_dialog_prefab = null;
        GameLanguage language = GameSettingMgr.singleton.language;
        switch (language)
        {
            case GameLanguage.English:
                using_dialog_num = english_dialog_num;
                using_dialog_prefab = english_dialog_prefab;
                break;
            case GameLanguage.SimplifiedChinese:
                using_dialog_num = chinese_dialog_num;
                using_dialog_prefab = chinese_dialog_prefab;
                break;
        }

        GameObject temp_game_object = null;

        for (int i = 0; i < using_dialog_num.Count; i++)
        {
            if (length < using_dialog_num[i])
            {
                temp_game_object = using_dialog_prefab[i];
                break;
            }
        }

        // A length that reaches every threshold, such as 80 in the example above, falls back to
        // the last prefab.
        if (temp_game_object == null)
        {
            temp_game_object = using_dialog_prefab[using_dialog_num.Count - 1];
        }

        return temp_game_object;
    }
}
}
