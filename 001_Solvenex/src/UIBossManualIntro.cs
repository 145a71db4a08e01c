/*
 * Shows the selected boss in the manual's intro panel: its name, its description and a live
 * preview built from the boss's prefab. SetBoss replaces the previous preview on each call, and
 * with no kills it shows the cover and "???" instead. The preview is an instantiated copy with its
 * scripts removed, moved to the UI layer and animated in unscaled time. The mole shark boss gets
 * extra clipping setup.
 */
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class UIBossManualIntro : MonoBehaviour
    {
        private TextMeshProUGUI name_text;
        private TextMeshProUGUI intro_text;

        public Transform icon_transform;
        public Image cover_image;
        public Material material;
        public Material special_material;

        /// <summary>
        /// The text fields are set here, so Start must run before SetBoss. Auto-sizing lets a long
        /// description shrink down to size 2 to fit the 475 × 280 box.
        /// </summary>
        void Start()
        {
            name_text = transform.Find("Name").GetComponent<TextMeshProUGUI>();
            intro_text = transform.Find("Intro").GetComponent<TextMeshProUGUI>();
            name_text.text = "???";
            intro_text.text = "???";
            intro_text.enableAutoSizing = true;
            intro_text.fontSizeMin = 2;
            intro_text.fontSizeMax = 30;
            name_text.rectTransform.sizeDelta = new Vector2(400, 100);
            intro_text.rectTransform.sizeDelta = new Vector2(475, 280);
        }

        public void SetBoss(UIMonsterManual.MonsterInfo monster_info, int killNum = 0)
        {
            // Only the first child is destroyed, because each call leaves at most one preview
            // under icon_transform.
            if (icon_transform.childCount > 0)
            {
                Destroy(icon_transform.GetChild(0).gameObject);
            }

            if (killNum == 0)
            {
                cover_image.enabled = true;
                name_text.text = "???";
                intro_text.text = "???";
            }
            else
            {
                var icon_obj = Instantiate(Resources.Load(monster_info.preafab_name) as GameObject);

                GameObjectProcessor.ChangeObjectLayerAddUp(icon_obj, "UI",
                     "UI", material, 9);

                icon_obj.transform.parent = icon_transform;
                icon_obj.transform.localPosition = new Vector3(0, 0, -6) + monster_info.intro_offset_pos;
                // Unscaled time keeps the preview animating while Time.timeScale is 0.
                icon_obj.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
                icon_obj.transform.localScale = new Vector3(monster_info.scaleInIntro, monster_info.scaleInIntro, 1);
                Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, 0));
                icon_obj.transform.localRotation = rotation;

                cover_image.enabled = false;

                if (monster_info.name != null && monster_info.name.Count > 0)
                {
                    name_text.text = monster_info.name[GameSettingMgr.singleton.language];
                }
                if (monster_info.intro != null && monster_info.intro.Count > 0)
                {
                    // Turns literal backslash-n sequences in the stored text into real line
                    // breaks.
                    intro_text.text = monster_info.intro[GameSettingMgr.singleton.language].Replace(@"\n", "\n");
                }

                // The override controller is read from the boss script before the loop below
                // destroys that script.
                if (icon_obj.name.Contains("DemonTheLord"))
                {
                    icon_obj.GetComponent<Animator>().runtimeAnimatorController = icon_obj.GetComponent<AI_Boss_DemonLord>().walk_ovrd;
                }

                Destroy(icon_obj.GetComponent<Photon.Pun.PhotonAnimatorView>());
                // Removes every MonoBehaviour on the copy and its children, so none of the
                // prefab's gameplay or network scripts run inside the manual.
                foreach (var com in icon_obj.GetComponentsInChildren<MonoBehaviour>())
                {
                    Destroy(com);
                }

                // The mole shark gets a clip component bound to its body and hole sign, the UI
                // camera and the special material; only the claw goes back to the normal material.
                if (icon_obj.name.Contains("Boss_MoleShark"))
                {
                    icon_obj.AddComponent<ClipSpriteWithSign>();
                    icon_obj.GetComponent<ClipSpriteWithSign>().hide_sign = icon_obj.transform.Find("noumenon/hole/sign_clip");
                    icon_obj.GetComponent<ClipSpriteWithSign>().hide_transform = icon_obj.transform.Find("noumenon/body");
                    var uiTemp = GameObject.Find("UI_Root").GetComponent<UIMgr>();
                    icon_obj.GetComponent<ClipSpriteWithSign>().SetSpecialCamera(uiTemp.uiCamera);
                    GameObjectProcessor.ChangeObjectLayerAddUp(icon_obj, "UI",
                     "UI", special_material, 9);
                    var claw = icon_obj.transform.Find("noumenon/body/claw");
                    if (claw != null)
                    {
                        claw.GetComponent<SpriteRenderer>().material = material;
                    }
                    StartCoroutine(DelaySetMoleShark(icon_obj, monster_info));
                }
            }
        }

        /// <summary>
        /// Parks the object far away until the end of the current frame, then returns it to its
        /// intro position.
        /// </summary>
        IEnumerator DelaySetMoleShark(GameObject monster_obj,UIMonsterManual.MonsterInfo monster_info)
        {
            monster_obj.transform.localPosition = new Vector3(10000, 10000, -6);
            yield return new WaitForEndOfFrame();
            monster_obj.transform.localPosition = new Vector3(0, 0, -6)+monster_info.intro_offset_pos;
        }
    }
}
