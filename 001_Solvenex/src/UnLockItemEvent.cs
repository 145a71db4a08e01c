/*
 * Shows a popup with icons for newly unlocked props and equipment, blocking input and setting
 * MyTime.timeScale to 0 while it plays. Show builds one sprite object per item. StartUnLockAnim,
 * EndUnLockAnim and DestroySelf bracket the popup, and OnDestroy also runs EndUnLockAnim, so input
 * and time scale are reset when it goes away. OnEnable and OnDisable report a pause and a resume
 * event to the manager.
 */
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using ND;

namespace Solvenex
{
    /// <summary>
    /// 解锁物品的Pop弹出
    /// </summary>
    public class UnLockItemEvent : MonoBehaviour
    {
        Transform unlock_tran;

        const float Delta_x  = 1.5f; //2个物品间隔的偏移量

        private void Awake()
        {
            unlock_tran = transform.Find("unlockContent/unlock");
            Transform bgEdge_0 = transform.Find("unlockContent/bg/bgEdge_0");
            Transform bgEdge_1  = transform.Find("unlockContent/bg/bgEdge_1");
            Transform bgDark  = transform.Find("unlockContent/bg/bgDark");

            // Each background piece is scaled only if its child path exists; a missing one is
            // skipped rather than failing.
            if (bgEdge_0 != null)
            {
                bgEdge_0.localScale = new Vector3(1, 3, 1);
            }
            if (bgEdge_1 != null)
            {
                bgEdge_1.localScale = new Vector3(1, 3, 1);
            }
            if (bgDark != null)
            {
                bgDark.localScale = new Vector3(59, 4, 1);
            }
        }

        private void OnEnable()
        {
            // The ?. skips the report when Instance returns null.
            LudeoManager.Instance?.ReportPlayerAction(LudeoEvent.PauseLudeoEvent);
        }

        private void OnDisable()
        {
            LudeoManager.Instance?.ReportPlayerAction(LudeoEvent.ResumeLudeoEvent);
        }

        /// <summary>
        /// 展示解锁了Props中的哪些物品
        /// </summary>
        /// <param name="unlockPorps"></param>
        /// <param name="unlockEquipment"></param>
        public void Show(List<Props> unlockPorps, List<Equipment> unlockEquipment)
        {
            List<Item> items = new List<Item>() ;
            if (unlockPorps != null)
            {
                foreach (Props prp in unlockPorps)
                {
                    items.Add(prp);
                }
            }
            if (unlockEquipment != null)
            {
                foreach (Equipment eqm in unlockEquipment)
                {
                    items.Add(eqm);
                }
            }

            // Centres the row on x 0 with items Delta_x apart. Three items give start -1.5 * 1 =
            // -1.5 and x positions -1.5, 0 and 1.5. Two items give -0.75 and 0.75. With no items,
            // the loop creates nothing.
            var start = -Delta_x * ((items.Count- 1) / 2.0f);

            for (int i = 0 ; i < items.Count ; i++)
            {
                GameObject itemIcon = new GameObject("itemUnlock");
                itemIcon.transform.SetParent(unlock_tran);
                itemIcon.transform.localScale = Vector3.one;
                itemIcon.transform.localPosition = new Vector3(start + i * Delta_x, Delta_x, -1);
                SpriteRenderer sprite = itemIcon.AddComponent<SpriteRenderer>();
                sprite.sprite = items[i].icon;
                sprite.sortingLayerName = "UI_Forward";
            }
        }


        [DoNotRename]
        void StartUnLockAnim()
        {
            GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.IgnoreInput(true);
            oldTimeSacle = MyTime.timeScale;
            transform.Find("unlockContent/text").GetComponent<TextMesh>().text = UITextCtrl.Instance.unlockItem_str[GameSettingMgr.singleton.language];
            if (oldTimeSacle == 0)
            {
                oldTimeSacle = 1;
            }
            // The freeze set here is undone by EndUnLockAnim, which sets the scale to 1.
            MyTime.timeScale = 0;
        }

        [DoNotRename]
        public void EndUnLockAnim()
        {
            DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // When a UI_Root object is present, only the input block is lifted. Otherwise the
            // input layer is switched to GAME.
            if (GameObject.Find("UI_Root") != null)
            {
                ddSystem.inputCtrl.IgnoreInput(false);
            }
            else
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            }
            MyTime.timeScale = 1;
        }

        private void OnDestroy()
        {
            // This also covers destruction through DestroySelf or a scene unload, so input and
            // time scale do not stay frozen.
            EndUnLockAnim();
        }

        [DoNotRename]
        void DestroySelf()
        {
            GameObject.Destroy(this.gameObject);
        }


        float oldTimeSacle;
    }

}
