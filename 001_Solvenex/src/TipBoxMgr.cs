/*
 * Creates the tip boxes for the current game mode and routes each hero's prompt to the right box.
 * Start and AddTipsBoxOnJoin both run a coroutine that waits until DDSystem lists at least one
 * hero, then loads prefabs from Resources by layout and language. ShowTips picks a box, lets
 * SetTipBox fill it according to the kind of object, and then moves the box to its slot in
 * pos_list. HideTips gives every box the chance to hide for a hero, and each box ignores the call
 * unless it belongs to that hero.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

using TMPro;

namespace Solvenex
{
    public class TipBoxMgr : MonoBehaviour
    {
        /// <summary>
        /// Pairs a hero with the object a tip is about.
        /// </summary>
        private class TipInfo
        {
            public Hero hero;
            public MonoBehaviour obj;
            public TipInfo(Hero h, MonoBehaviour mono)
            {
                hero = h;
                obj = mono;
            }
        }

        /// <summary>
        /// Prefab names are this prefix, a layout name and the language enum name, for example path
        /// + "TipBoxRight_" + language.ToString().
        /// </summary>
        private const string path = "UI/Game/TipBox/";

        /// <summary>
        /// In local multiplayer this list is indexed by Hero.PlayerIndex. In single-player and
        /// online games only index 0 is used.
        /// </summary>
        private List<TipBox> tipBox_list;

        /// <summary>
        /// Screen positions matching tipBox_list by index.
        /// </summary>
        private List<Vector3> pos_list;

        private DDSystem ddSystem;

        private void Start()
        {
            tipBox_list = new List<TipBox>();
            pos_list = new List<Vector3>();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            StartCoroutine(DelayInstanceTipBox());
        }

        /// <summary>
        /// Rebuilds the lists when a player joins; earlier box objects are destroyed here.
        /// </summary>
        public void AddTipsBoxOnJoin()
        {
            // Destroys the old boxes and empties both lists before recreating them. Until the
            // coroutine adds the new boxes, the lists are empty and ShowTips must not be called.
            foreach (TipBox t in tipBox_list)
            {
                Destroy(t.gameObject);
            }
            tipBox_list.Clear();
            pos_list.Clear();
            StartCoroutine(DelayInstanceTipBox());
        }

        /// <summary>
        /// New boxes are parented to this manager and parked at x = -5000 until ShowTips moves one
        /// into place.
        /// </summary>
        private void AddTipsBox()
        {
            if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer || GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                Vector3 pos = new Vector3(0, -391, 0);

                GameObject tipBoxObj = Instantiate(Resources.Load(path + "TipBoxRight_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                tipBoxObj.transform.SetParent(transform);
                tipBoxObj.transform.localPosition = new Vector3(-5000, 0, 0);
                tipBoxObj.transform.localScale = Vector3.one;
                TipBox tipBox = tipBoxObj.GetComponent<TipBox>();
                tipBox_list.Add(tipBox);

                pos_list.Add(pos);
            }
            else
            {
                // Two local players get a left box at x = -400 and a right box at x = 400.
                if (GameSettingMgr.singleton.player_num == 2)
                {
                    Vector3 left_pos = new Vector3(-400, -391, 0);
                    Vector3 right_pos = new Vector3(400, -391, 0);

                    GameObject left_obj = Instantiate(Resources.Load(path + "TipBoxLeft_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                    left_obj.transform.SetParent(transform);
                    left_obj.transform.localPosition = new Vector3(-5000, 0, 0);
                    left_obj.transform.localScale = Vector3.one;
                    TipBox tipBox_left = left_obj.GetComponent<TipBox>();
                    tipBox_list.Add(tipBox_left);
                    pos_list.Add(left_pos);


                    GameObject right_obj = Instantiate(Resources.Load(path + "TipBoxRight_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                    right_obj.transform.SetParent(transform);
                    right_obj.transform.localPosition = new Vector3(-5000, 0, 0);
                    right_obj.transform.localScale = Vector3.one;
                    TipBox tipBox_right = right_obj.GetComponent<TipBox>();
                    tipBox_list.Add(tipBox_right);
                    pos_list.Add(right_pos);
                }
                else
                {
                    // With any other player count, one PVP box is created per player, while four
                    // fixed positions are always added. With three players, for example, the
                    // fourth position goes unused.
                    Vector3 pos_1 = new Vector3(-765, -391, 0);
                    Vector3 pos_2 = new Vector3(-385, -391, 0);
                    Vector3 pos_3 = new Vector3(385, -391, 0);
                    Vector3 pos_4 = new Vector3(765, -391, 0);

                    for (int i = 0; i < GameSettingMgr.singleton.player_num; i++)
                    {
                        GameObject tipBoxObj = Instantiate(Resources.Load(path + "TipBox_PVP_" + GameSettingMgr.singleton.language.ToString()) as GameObject);
                        tipBoxObj.transform.SetParent(transform);
                        tipBoxObj.transform.localPosition = new Vector3(-5000, 0, 0);
                        tipBoxObj.transform.localScale = Vector3.one;

                        TipBox tipBox = tipBoxObj.GetComponent<TipBox>();
                        tipBox_list.Add(tipBox);
                    }

                    pos_list.Add(pos_1);
                    pos_list.Add(pos_2);
                    pos_list.Add(pos_3);
                    pos_list.Add(pos_4);
                }
            }

        }

        /// <summary>
        /// Checks once per frame, at the end of the frame, until at least one hero exists, then
        /// builds the boxes.
        /// </summary>
        private IEnumerator DelayInstanceTipBox()
        {
            while (ddSystem.heros.Count <= 0)
            {
                yield return new WaitForEndOfFrame();
            }
            // 生成提示框
            AddTipsBox();
        }

        [DoNotRename]
        public void ShowTips(Hero h, MonoBehaviour obj)
        {
            // Single-player and online games always use box 0. Otherwise h.PlayerIndex must be a
            // valid index into both lists.
            if(GameSettingMgr.singleton.gameType == GameType.SingelPlayer || GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                // 只有一个 TipBox
                SetTipBox(h, obj, tipBox_list[0]);
                tipBox_list[0].transform.localPosition = pos_list[0];
                return;
            }

            SetTipBox(h, obj, tipBox_list[h.PlayerIndex]);
            tipBox_list[h.PlayerIndex].transform.localPosition = pos_list[h.PlayerIndex];
        }

        /// <summary>
        /// Type checks run in this order: SceneItem, then Item, then Hero. An object that matches
        /// none of them leaves the box as it was, although ShowTips still moves it. ShowTip runs
        /// first because it hides the compare box and the owned marker that the later calls may
        /// show.
        /// </summary>
        private void SetTipBox(Hero h, MonoBehaviour obj, TipBox tipBox)
        {
            // Obj是 SceneItem
            if (obj is SceneItem)
            {
                SceneItem si = (SceneItem)obj;
                tipBox.ShowTip(si.GetItemName(), si.GetItemIntro(h.gameObject.name), TipBox.TipsType.Use, h);
            }
            // Obj 是 物体
            else if (obj is Item)
            {
                Item item = (Item)obj;

                // An item for sale gets the Buy action word, and any other item gets PickUp.
                tipBox.ShowTip(item.GetItemName(), item.GetIntro(), item.IsForSale ? TipBox.TipsType.Buy : TipBox.TipsType.PickUp, h);

                // 判断渗透 装备
                if (item is Equipment)
                {
                    tipBox.ShowCompareBox(h, (Equipment)item);
                }

                if (item is Props)
                {
                    // The owned marker is checked only for props with a PropTreasure component
                    // whose type is Passive with a passive type other than Null. The check looks
                    // in the bag of the hero's NetId.
                    if (item.GetComponent<PropTreasure>() != null)
                    {
                        Props props = (Props)item;
                        if (props.props_type == Props.PropsType.Passive && props.passive_type != Props.PassiveType.Null)
                        {
                            tipBox.ShowHad(ddSystem.bagMgr.GetBagSystem(h.NetId).IsHasPassProps(props));
                        }
                    }
                }
            }
            // Obj 是 其他玩家
            else if (obj is Hero)
            {
                Hero o_h = (Hero)obj;
                tipBox.ShowTip(o_h.GetDyingHeroName(), o_h.GetDyingHeroIntro(), TipBox.TipsType.Help, h);
            }
        }

        /// <summary>
        /// Each box checks its own owner, so only the box shown for h starts hiding.
        /// </summary>
        public void HideTips(Hero h)
        {
            // 关闭所有相关TipBox
            foreach (TipBox t in tipBox_list)
            {
                t.HideTip(h);
            }
        }

        /// <summary>
        /// Hides every box at once, whoever owns it.
        /// </summary>
        public void HideAll()
        {
            foreach (TipBox t in tipBox_list)
            {
                t.HideTipSoon();
            }
        }

        /// <summary>
        /// Moves the whole manager off screen instead of deactivating it, so the boxes stay active
        /// and their coroutines keep running.
        /// </summary>
        public void Hide()
        {
            transform.localPosition = new Vector3(-10000, -10000, 0);
        }

        public void Show()
        {
            transform.localPosition = Vector3.zero;
        }
    }
}
