/*
 * Shows the detail panel for one monster: an idle-animated copy of its prefab on the UI layer, its
 * localized name and description, and a kill or encounter line filled with the count. SetMonster
 * replaces the previous copy on each call and shows question marks when the count is 0. Scripts
 * are removed from each copy so it stays purely visual, and the mole shark variant is held off
 * screen for one frame.
 */
using Photon.Pun;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class UIMonsterManualIntro : MonoBehaviour
    {
        public TextMeshProUGUI name_text;
        public TextMeshProUGUI intro_text;
        public TextMeshProUGUI statistics_text;

        public Transform icon_transform;
        public Image cover_image;
        public Material material;
        public Material special_material;

        /// <summary>
        /// Finds the three labels by child name, replacing any inspector values, and starts each
        /// one at ???.
        /// </summary>
        void Start()
        {
            name_text = transform.Find("Name").GetComponent<TextMeshProUGUI>();
            intro_text = transform.Find("Intro").GetComponent<TextMeshProUGUI>();
            statistics_text = transform.Find("Statistics").GetComponent<TextMeshProUGUI>();
            name_text.text = "???";
            intro_text.text = "???";
            statistics_text.text = "???";
        }

        public void SetMonster(UIMonsterManual.MonsterInfo monster_info,int killNum = 0)
        {

            // Removes the previous copy, which each call places as the first child of
            // icon_transform.
            if (icon_transform.childCount > 0)
            {
                Destroy(icon_transform.GetChild(0).gameObject);
            }
            // With no kills the panel stays covered; any earlier copy has already been scheduled
            // for destruction above.
            if (killNum == 0)
            {
                cover_image.enabled = true;
                name_text.text = "???";
                intro_text.text = "???";
                if (statistics_text != null)
                {
                    statistics_text.text = "???";
                }
            }
            else
            {
                GameObject monster = Resources.Load(monster_info.preafab_name) as GameObject;
                GameObject monster_obj = Instantiate(monster);
                GameObjectProcessor.ChangeObjectLayerAddUp(monster_obj, "UI", "UI", material, 9);
                monster_obj.transform.parent = icon_transform;
                monster_obj.transform.localPosition = new Vector3(0, 0, -6) + monster_info.intro_offset_pos;
                // With unscaled time, the idle animation keeps playing even when the time scale is
                // 0.
                monster_obj.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
                monster_obj.GetComponent<Animator>().Play("idle", 0);
                monster_obj.transform.localScale = new Vector3(monster_info.scaleInIntro, monster_info.scaleInIntro, 1);
                Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 0));
                monster_obj.transform.localRotation = rot;
                cover_image.enabled = false;
                // The name and description are written only when their dictionaries have entries;
                // otherwise the previous text stays.
                if (monster_info.name != null && monster_info.name.Count > 0)
                {
                    name_text.text = monster_info.name[GameSettingMgr.singleton.language];
                }
                if (monster_info.intro != null && monster_info.intro.Count > 0)
                {
                    // Literal backslash-n pairs in the stored text become real line breaks here.
                    intro_text.text = monster_info.intro[GameSettingMgr.singleton.language].Replace("\\n", "\n");
                }
                // Monsters get the kill text, and prefabs with an Npc or SceneItem component get
                // the meet text; both are formatted with killNum.
                if (monster_obj.GetComponent<Npc>() == null && monster_obj.GetComponent<SceneItem>() == null)
                {
                    if (statistics_text != null)
                    {
                        string statisticsStr = string.Format(UITextCtrl.Instance.kill_str[GameSettingMgr.singleton.language], killNum);
                        statistics_text.text = statisticsStr;
                    }
              
                }
                else
                {
                    if (statistics_text != null)
                    {
                        statistics_text.text = string.Format(UITextCtrl.Instance.meet_str[GameSettingMgr.singleton.language], killNum);
                    }
     
                }

                Destroy(monster_obj.GetComponent<PhotonAnimatorView>());

                // Unlike in the list cell, scripts on children are removed too; the Animator is
                // not a MonoBehaviour, so it survives and keeps playing the idle pose.
                foreach (MonoBehaviour each in monster_obj.GetComponentsInChildren<MonoBehaviour>())
                {
                    Destroy(each);
                }
                if (monster_obj.name.Contains("moleShark"))//特判
                {
                    monster_obj.AddComponent<ClipSpriteWithSign>();
                    monster_obj.GetComponent<ClipSpriteWithSign>().hide_sign = monster_obj.transform.Find("noumenon/groundCov");
                    monster_obj.GetComponent<ClipSpriteWithSign>().hide_transform = monster_obj.transform.Find("noumenon/body");
                    UIMgr ui_mgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
                    monster_obj.GetComponent<ClipSpriteWithSign>().SetSpecialCamera(ui_mgr.uiCamera);
                    GameObjectProcessor.ChangeObjectLayerAddUp(monster_obj, "UI", "UI", special_material, 9);
                    StartCoroutine(DelaySetMoleShark(monster_obj,monster_info));
                }
            }
        }

        /// <summary>
        /// Holds the mole shark copy far off at 10000, 10000 until the end of the frame, then puts
        /// it back at the same position SetMonster used.
        /// </summary>
        System.Collections.IEnumerator DelaySetMoleShark(GameObject monster_obj, UIMonsterManual.MonsterInfo monster_info)
        {
            monster_obj.transform.localPosition = new Vector3(10000, 10000, -6) ;
            yield return new WaitForEndOfFrame();
            monster_obj.transform.localPosition = new Vector3(0, 0, -6) + monster_info.intro_offset_pos;
        }
    }
}
