/*
 * Manages the on-screen status cards, one per hero, keyed by the hero's GameObject name.
 * AddCharacterStatus loads a language-specific card prefab, places and scales it by game type,
 * mode and ownership, and registers a revive UI for the hero. GetCharacterStatus returns a card,
 * creating it on demand from a scene object of that name. The remote-card counter player_num is
 * shared by AddCharacterStatus and the layout reset, which together with RestartGame sets it back
 * to 1. Hide and Show move the whole panel and keep isShowGameUI in step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Solvenex
{
    public class GameUI : MonoBehaviour
    {
        /// <summary>
        /// Card per hero name. A name appears only once, so a second AddCharacterStatus for the
        /// same hero is ignored.
        /// </summary>
        Dictionary<string, UICharacterStatus> chara_status_list;

        Transform character_info;

        /// <summary>
        /// Slot for the next remote card in online play. It starts at 1 because slot 0 belongs to
        /// the local owner.
        /// </summary>
        private int player_num = 1;
        private float chara_status_size = 460;
        private float chara_status_small_size = 380;

        private Vector3 farPos = new Vector3(5000, 5000, 0);

        /// <summary>
        /// Fixed x offsets for non-PVE modes, indexed by player index in local play or by
        /// player_num online. The list stays empty in PVE.
        /// </summary>
        List<Vector3> character_info_pos_list;

        bool isShowGameUI;

        // Use this for initialization
        void Start()
        {
            chara_status_list = new Dictionary<string, UICharacterStatus>();

            character_info = transform.Find("character_info");

            character_info_pos_list = new List<Vector3>();

            // With exactly two players the cards sit at the far left and far right. Any other
            // count gets four slots.
            if(GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                if (GameSettingMgr.singleton.player_num == 2)
                {
                    character_info_pos_list.Add(Vector3.zero);
                    character_info_pos_list.Add(new Vector3(1530, 0, 0));
                }
                else
                {
                    character_info_pos_list.Add(Vector3.zero);
                    character_info_pos_list.Add(new Vector3(380, 0, 0));
                    character_info_pos_list.Add(new Vector3(1150, 0, 0));
                    character_info_pos_list.Add(new Vector3(1530, 0, 0));
                }
            }
        }
        
        public void AddCharacterStatus(Hero h)
        {
            if (chara_status_list.ContainsKey(h.name))
            {
                return;
            }

            // Heroes without a player index get no card.
            if (h.PlayerIndex == -1)
            {
                return;
            }

            string language = GameSettingMgr.singleton.language.ToString();
            // The prefab path includes the language enum name, so each language needs its own
            // prefab under UI/Game.
            GameObject character_info_go = (GameObject)GameObject.Instantiate(Resources.Load("UI/Game/character_info_" + language));

            character_info_go.transform.SetParent(character_info);

            if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
            {
                character_info_go.transform.localScale = Vector3.one;
                character_info_go.transform.localPosition = Vector3.zero;
            }
            else if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                // Local PVE lays cards left to right at 380 units each, so PlayerIndex 2 lands at
                // x = 760.
                if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
                {
                    character_info_go.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    character_info_go.transform.localPosition = new Vector3(h.PlayerIndex * chara_status_small_size, 0, 0);
                }
                else
                {
                    character_info_go.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    character_info_go.transform.localPosition = character_info_pos_list[h.PlayerIndex];
                }
            }
            else if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                // Online, the owner's card sits at the origin, at full size in PVE and 0.8 scale
                // otherwise.
                if (h.IsOwner == true)
                {
                    if(GameSettingMgr.singleton.gameMode == GameMode.PVE)
                    {
                        character_info_go.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        character_info_go.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                    }

                    character_info_go.transform.localPosition = new Vector3(0, 0, 0);
                }
                else
                {
                    character_info_go.transform.localScale = new Vector3(0.8f, 0.8f, 1);

                    if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
                    {
                        // Remote PVE cards follow one full-size slot of 460, then 380 per card.
                        // player_num 1 gives x = 460, 2 gives 840, and 3 gives 1220.
                        if (player_num >= 2)
                        {
                            character_info_go.transform.localPosition = new Vector3(chara_status_size + (player_num - 1) * chara_status_small_size, 0, 0);
                        }
                        else
                        {
                            character_info_go.transform.localPosition = new Vector3(player_num * chara_status_size, 0, 0);
                        }
                    }
                    else
                    {
                        character_info_go.transform.localPosition = character_info_pos_list[player_num];
                    }

                    // Incremented only for remote online cards, so the local card never uses up a
                    // slot.
                    player_num++;
                }
            }

            UICharacterStatus t_obj = character_info_go.GetComponent<UICharacterStatus>();
            t_obj.owner = h;
            chara_status_list.Add(h.name, t_obj);

            UIMgr.Instance.reviveUIMgr.AddReviveUI(h);

            isShowGameUI = true;

            // Once the hero has a card, its own property display is switched off.
            h.IsShowProperties = false;
        }

        public UICharacterStatus GetCharacterStatus(string hero_name)
        {
            if(chara_status_list.ContainsKey(hero_name))
            {
                return chara_status_list[hero_name];
            }
            else
            {
                // Falls back to a scene search by name and builds the card on demand. Returns null
                // if there is no such object or it has no Hero component.
                GameObject go = GameObject.Find(hero_name);

                if (go != null)
                {
                    Hero h = go.GetComponent<Hero>();

                    if (h == null)
                    {
                        return null;
                    }

                    AddCharacterStatus(h);

                    // AddCharacterStatus can return early, so the hero may still have no card.
                    UICharacterStatus status;
                    chara_status_list.TryGetValue(hero_name, out status);
                    return status;
                }
            }

            return null;
        }

        /// <summary>
        /// 用于retry，删除多余的UI 安排好所有gameui
        /// </summary>
        public void RemoveCharacterStatus()
        {
            // Rebuilds the layout from slot 1. Unlike AddCharacterStatus, every remote card here
            // uses the 460 spacing, so the second remote card lands at x = 920.
            player_num = 1;

            //发送者在normal模式下自己复活 ，保留自己的UI，复位，其余的移除
            List<string> tempNameList = new List<string>();

            foreach (string q in chara_status_list.Keys)
            {
                UICharacterStatus tempCharacterUI;

                chara_status_list.TryGetValue(q, out tempCharacterUI);

                if (tempCharacterUI == null)
                {
                    tempNameList.Add(q);
                    continue;
                }

               Hero hero = tempCharacterUI.owner;

                if (hero == null)
                {
                    GameObject.Destroy(tempCharacterUI.gameObject);
                    tempNameList.Add(q);
                }
                else
                {
                    if (hero.IsOwner == true)
                    {
                        tempCharacterUI.transform.localPosition = new Vector3(0, 0, 0);
                    }
                    else
                    {
                        tempCharacterUI.transform.localPosition = new Vector3(player_num++ * chara_status_size, 0, 0);
                    }
                }
            }

            // Keys are removed only after the loop, so the dictionary is not changed while it is
            // being enumerated.
            foreach (string q in tempNameList)
            {
                chara_status_list.Remove(q);
            }
        }

        /// <summary>
        /// Destroys one hero's card if present, then sweeps out every card whose hero is gone.
        /// player_num is not reset here.
        /// </summary>
        public void RemoveCharacterStatus(string hero_name)
        {
            if (chara_status_list.ContainsKey(hero_name))
            {
                GameObject.Destroy(chara_status_list[hero_name].gameObject);
                chara_status_list.Remove(hero_name);
            }

            List<string> tempNameList = new List<string>();

            foreach (string q in chara_status_list.Keys)
            {
                UICharacterStatus i = chara_status_list[q];

                // Cards whose hero is gone are destroyed and removed after the loop.
                if (i.owner == null)
                {
                    GameObject.Destroy(i.gameObject);
                    tempNameList.Add(q);
                }
            }

            foreach (string q in tempNameList)
            {
                chara_status_list.Remove(q);
            }
        }

        public void RestartGame()
        {
            // Guards against a call before Start has created the dictionary.
            if (chara_status_list == null)
            {
                return;
            }

            foreach (UICharacterStatus i in chara_status_list.Values)
            {
                GameObject.Destroy(i.gameObject);
            }

            chara_status_list.Clear();

            player_num = 1;
        }

        public bool IsHadCharacterStatus(string player_name)
        {
            return chara_status_list.ContainsKey(player_name);
        }

        /// <summary>
        /// Same check as IsHadCharacterStatus.
        /// </summary>
        public bool IsHasCharacterStatus(string player_name)
        {
            return chara_status_list.ContainsKey(player_name);
        }

        public bool IsShowGameUI()
        {
            return isShowGameUI;
        }

        /// <summary>
        /// Hiding moves the panel offscreen; the cards themselves stay alive.
        /// </summary>
        public void Hide()
        {
            transform.localPosition = farPos;

            isShowGameUI = false;
        }

        public void Show()
        {
            transform.localPosition = Vector3.zero;

            isShowGameUI = true;
        }
    }
}
