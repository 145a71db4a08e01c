/*
 * Displays one cell of the monster manual list: a number label, a localized name, and either a
 * scaled sprite or a frozen, stripped-down copy of the monster's prefab on the UI layer. The list
 * drives it through the public SetMonster, which caches the text components if Start has not run
 * yet, records the cell's data index and then calls the private overload. ResetMonster redraws the
 * stored monster with a new kill count. Clicks and scroll-wheel events are forwarded as messages
 * to broadcast_obj, which the list sets to itself.
 */
using Photon.Pun;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class UIMonsteManualUnit : MonoBehaviour, UnityEngine.EventSystems.IScrollHandler
    {
        public Transform icon_transform;
        TextMeshProUGUI name_text;
        TextMeshProUGUI num_text;
        public Image cover_image;
        public Image icon_image;
        /// <summary>
        /// Largest width or height, in UI units, that an icon sprite keeps before it is scaled
        /// down.
        /// </summary>
        public int iconMaxSize = 60;
        public Material material;
        public Material special_material;
        [NonSerialized]
        public GameObject broadcast_obj;
        /// <summary>
        /// After SetMonster this is the entry's index in the full monster list, not the cell's
        /// sibling position; it is the value sent with clicks.
        /// </summary>
        protected int real_index;
        [NonSerialized]
        public UIMonsterManual.MonsterInfo cur_monster;
        void Start()
        {
            // Falls back to the sibling index only when the list has not already assigned a
            // monster before Start ran.
            if (cur_monster == null)
                real_index = transform.GetSiblingIndex();
            name_text = transform.Find("name_text").GetComponent<TextMeshProUGUI>();
            num_text = transform.Find("num_text").GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Clears any prefab copy left from the previous monster. A missing monster or a kill count
        /// of 0 shows a covered, unnamed cell; otherwise the cell shows the name plus either the
        /// sprite or a prefab copy.
        /// </summary>
        void SetMonster(UIMonsterManual.MonsterInfo monster_info, int killNum)
        {
            for (int i = 0; i < icon_transform.childCount; i++)
            {
                Destroy(icon_transform.GetChild(i).gameObject);
            }
            cur_monster = monster_info;
            if (monster_info == null || killNum == 0)
            {
                cover_image.enabled = true;
                icon_image.enabled = false;
                name_text.text = "???";
            }
            else
            {
                name_text.text = monster_info.name[GameSettingMgr.singleton.language];
                if (monster_info.IsHadIcon())
                {
                    icon_image.enabled = true;
                    icon_image.sprite = monster_info.icon;
                    Rect rect = monster_info.icon.rect;
                    // Icons larger than iconMaxSize on a side are shrunk to fit with their aspect
                    // kept. With iconMaxSize 60, a 120x90 sprite becomes 60x45 and a 40x90 one
                    // becomes about 26.7x60, while a 50x40 sprite keeps its native size.
                    if (rect.width > iconMaxSize && rect.height > iconMaxSize)
                    {
                        if (rect.width > rect.height)
                        {
                            icon_image.rectTransform.sizeDelta = new Vector2(iconMaxSize, rect.height * iconMaxSize / rect.width);
                        }
                        else
                        {
                            icon_image.rectTransform.sizeDelta = new Vector2(rect.width * iconMaxSize / rect.height, iconMaxSize);
                        }
                    }
                    else if (rect.width > iconMaxSize)
                    {
                        icon_image.rectTransform.sizeDelta = new Vector2(iconMaxSize, rect.height * iconMaxSize / rect.width);
                    }
                    else if (rect.height > iconMaxSize)
                    {
                        icon_image.rectTransform.sizeDelta = new Vector2(rect.width * iconMaxSize / rect.height, iconMaxSize);
                    }
                    else
                    {
                        icon_image.SetNativeSize();
                    }
                    cover_image.enabled = false;
                }
                else
                {
                    // Without an icon, a prefab instance is put on the UI layer as a child of
                    // icon_transform, placed by offset_pos and scaled by scaleInUnit, and has its
                    // scripts and lights removed so it stays a static picture.
                    GameObject monster = Resources.Load(monster_info.preafab_name) as GameObject;
                    if (monster == null)
                    {
                        Debug.LogError(monster_info.preafab_name);
                    }
                    GameObject monster_obj = Instantiate(monster);
                    GameObjectProcessor.ChangeObjectLayerAddUp(monster_obj, "UI", "UI", material, 9);
                    monster_obj.transform.parent = icon_transform;
                    monster_obj.transform.localPosition = new Vector3(monster_info.offset_pos.x, monster_info.offset_pos.y, -6);
                    monster_obj.transform.localScale = new Vector3(monster_info.scaleInUnit, monster_info.scaleInUnit, 1);
                    Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 0));
                    monster_obj.transform.localRotation = rot;
                    cover_image.enabled = false;
                    icon_image.enabled = false;
                    Transform shadow;
                    shadow = monster_obj.transform.Find("shadow");
                    
                    if (shadow != null)
                    {
                        shadow.gameObject.SetActive(false);
                    }
                    Destroy(monster_obj.GetComponent<PhotonAnimatorView>());
                    // Only the MonoBehaviours on the root object are removed here; scripts on
                    // children stay, unlike in the intro panel, which removes them from children
                    // too.
                    foreach (MonoBehaviour each in monster_obj.GetComponents<MonoBehaviour>())
                    {
                        Destroy(each);
                    }
                    foreach (Light light in monster_obj.GetComponentsInChildren<Light>())
                    {
                        Destroy(light);
                    }
                    // Prefabs whose name contains moleShark get a ClipSpriteWithSign that uses
                    // groundCov and body under noumenon together with the UI camera, and are
                    // re-layered with special_material.
                    if (monster_obj.name.Contains("moleShark"))
                    {
                        monster_obj.AddComponent<ClipSpriteWithSign>();
                        monster_obj.GetComponent<ClipSpriteWithSign>().hide_sign = monster_obj.transform.Find("noumenon/groundCov");
                        monster_obj.GetComponent<ClipSpriteWithSign>().hide_transform = monster_obj.transform.Find("noumenon/body");
                        UIMgr ui_mgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
                        monster_obj.GetComponent<ClipSpriteWithSign>().SetSpecialCamera(ui_mgr.uiCamera);
                        GameObjectProcessor.ChangeObjectLayerAddUp(monster_obj, "UI", "UI", special_material, 9);
                    }
                    // Animator speed 0 stops the copy's animation from advancing.
                    monster_obj.GetComponent<Animator>().speed = 0;
                }
            }
        }

        /// <summary>
        /// Entry point used by the list. It may run before Start, so the text components are looked
        /// up here if they are still unset. The number label is set even when the monster is shown
        /// as unknown.
        /// </summary>
        public void SetMonster(UIMonsterManual.MonsterInfo monster_info, int child_index ,int killNum)
        {
            if (name_text == null)
            {
                name_text = transform.Find("name_text").GetComponent<TextMeshProUGUI>();
            }
            if (num_text == null)
            {
                num_text = transform.Find("num_text").GetComponent<TextMeshProUGUI>();
            }
            real_index = child_index;
            num_text.text = monster_info.indexStr;
            SetMonster(monster_info, killNum);
        }

        /// <summary>
        /// Redraws cur_monster with a new kill count; the default of 0 shows the covered state.
        /// </summary>
        public void ResetMonster(int killNum = 0)
        {
            SetMonster(cur_monster, killNum);
        }

        public void IsShowMonster(bool isShow)
        {
            icon_transform.gameObject.SetActive(isShow);
        }

        /// <summary>
        /// Sends real_index to ItemBeSelected on broadcast_obj and its children; missing receivers
        /// are ignored.
        /// </summary>
        public void MouseClick()
        {
            broadcast_obj.BroadcastMessage("ItemBeSelected", real_index, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Passes the wheel delta to OnMouseScroll on broadcast_obj only, not to its children.
        /// </summary>
        public void OnScroll(UnityEngine.EventSystems.PointerEventData eventData)
        {
            broadcast_obj.SendMessage("OnMouseScroll", eventData.scrollDelta, SendMessageOptions.DontRequireReceiver);
        }
    }
}
