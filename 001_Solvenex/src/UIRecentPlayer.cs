/*
 * Shows the recently met players stored by GameDataPersistance as JSON and lets the user send a
 * friend request through the matching platform interface, or go back. Show rebuilds the rows on
 * every call and also prunes stored entries whose player id fails IsLegalUniqueId. current_index
 * runs from 0 to Count: indices below Count are players and Count itself is the Back entry, where
 * Show leaves it. Keys through HandleInput and mouse events through ItemBeSelected, ItemBeClick
 * and the BackBtn methods share the same Hide and Show pair. Choosing Back hides the panel and
 * returns control to UIGameLobby.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solvenex
{
    public class UIRecentPlayer : MonoBehaviour
    {
        public GameObject player_unit_prefab;

        /// <summary>
        /// Null until the first Show.
        /// </summary>
        List<RecentPlayerUnit> recentPlayer_list = null;
        int current_index = 0;

        public TextMeshProUGUI back_text;
        public Image back_image;

        private UIGameLobby uiGameLobby;

        public void Show()
        {
            // Read again on each Show, because Confirm needs it on the Back path.
            uiGameLobby = transform.parent.GetComponent<UIGameLobby>();
            // Rebuilt on every Show. Units from an earlier Show are destroyed first.
            if (recentPlayer_list != null)
            {
                foreach (var unit in recentPlayer_list)
                {
                    if (unit != null) Destroy(unit.gameObject);
                }
            }
            recentPlayer_list = new List<RecentPlayerUnit>();
            gameObject.SetActive(true);
            // Brings the panel back from the off-screen position that Hide sets.
            gameObject.transform.localPosition = Vector3.zero;
            //读取数据
            string txt = GameDataPersistance.GetRecentPlayerList();
            Debug.Log(txt);
            // An empty string means nothing is stored, and the list stays empty. Otherwise the
            // JSON needs a "RecentPlayerList" array of objects with "NickName", "PlayerId" and
            // "Platform" fields. Enum.Parse throws when the platform name is unknown.
            if (txt != "")
            {
                var dict = MiniJSON.Json.Deserialize(txt) as Dictionary<string, object>;
                List<object> recentPlayerList = dict["RecentPlayerList"] as List<object>;
                List<object> remove_list = new List<object>();
                for (int i = 0; i < recentPlayerList.Count; ++i)
                {
                    var player_data = recentPlayerList[i] as Dictionary<string, object>;
                    string name_str = System.Convert.ToString(player_data["NickName"]);
                    string playerid_str= System.Convert.ToString(player_data["PlayerId"]);
                    ND.Platform platform = (ND.Platform)System.Enum.Parse(typeof(ND.Platform), System.Convert.ToString(player_data["Platform"]));
                    
                    // Entries skipped for lack of a Steam or Epic interface stay in the stored
                    // data. Only entries with illegal ids are removed.
                    if (platform == ND.Platform.Steam && (!PlatformManager.PlatformInterfaces.ContainsKey(ND.Platform.Steam)))
                    {//Steam相关不显示
                        continue;
                    }
                    if (platform == ND.Platform.Epic && (!PlatformManager.PlatformInterfaces.ContainsKey(ND.Platform.Epic)))
                    {//Epic相关不显示
                        continue;
                    }
                    if (NetworkMgr.gameLobbyCtrl.IsLegalUniqueId(playerid_str) == false)//非法unique_id
                    {
                        remove_list.Add(player_data);
                        continue;
                    }

                    RecentPlayerUnit recentPlayerUnit = Instantiate(player_unit_prefab).GetComponent<RecentPlayerUnit>();
                    recentPlayerUnit.Show(i, name_str, playerid_str, platform);
                    recentPlayerUnit.transform.SetParent(transform);
                    // The row position uses the entry's index in the stored list, not the number
                    // of rows shown. Entry 0 sits at y 280 and entry 2 at 140, so each skipped
                    // entry leaves a 70-unit gap.
                    recentPlayerUnit.transform.localPosition = new Vector3(0, 280 - i * 70, 0);
                    recentPlayerUnit.transform.localScale = Vector3.one;
                    recentPlayer_list.Add(recentPlayerUnit);
                }

                //移除无效项
                if (remove_list.Count > 0)
                {
                    // Removes the illegal entries from the parsed list by reference, then
                    // serializes and saves the whole dictionary so the pruning persists.
                    for (int i = remove_list.Count - 1; i >= 0; --i)
                    {
                        recentPlayerList.Remove(remove_list[i]);
                    }
                    txt = MiniJSON.Json.Serialize(dict);
                    GameDataPersistance.SaveRecentPlayerList(txt);
                }
                
            }
            // The selection starts on the Back entry.
            current_index = recentPlayer_list.Count;

            back_text.text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
        }

        public void HandleInput(InputController.KeyType input)
        {
            // With 3 players, index 3 is Back: Up from there gives 2, and Down stops at 3.
            switch (input)
            {
                case InputController.KeyType.Up:
                    HideSeleceted();
                    if (current_index > 0)
                    {
                        current_index -= 1;
                    }
                    ShowSeleceted();

                    break;

                case InputController.KeyType.Down:
                    HideSeleceted();
                    if (current_index < recentPlayer_list.Count)
                    {
                        current_index += 1;
                    }
                    ShowSeleceted();

                    break;

                case InputController.KeyType.PickUp:
                    Confirm();
                    break;


            }
        }

        /// <summary>
        /// The Back entry has no unit, so it is highlighted by enabling back_image.
        /// </summary>
        private void ShowSeleceted()
        {
            if (current_index < recentPlayer_list.Count)
            {
                recentPlayer_list[current_index].ShowSelected();
            }
            else
            {
                back_image.enabled = true;
            }
        }

        private void HideSeleceted()
        {
            if (current_index < recentPlayer_list.Count)
            {
                recentPlayer_list[current_index].HideSelected();
            }
            else
            {
                back_image.enabled = false;
            }
        }

        /// <summary>
        /// Sends a friend request only when the player's platform is Steam or Epic and that
        /// interface is registered. Players on any other platform get no action. On the Back entry
        /// it hides the panel and hands control back to the lobby.
        /// </summary>
        private void Confirm()
        {
            if (current_index < recentPlayer_list.Count)
            {
                if (recentPlayer_list[current_index].Platform == ND.Platform.Steam)
                {
                    if (PlatformManager.PlatformInterfaces.ContainsKey(ND.Platform.Steam))
                    {
                        PlatformManager.PlatformInterfaces[ND.Platform.Steam].AddFriend(recentPlayer_list[current_index].m_unique_id);
                    }
                }
                else if(recentPlayer_list[current_index].Platform == ND.Platform.Epic)
                {
                    if(PlatformManager.PlatformInterfaces.ContainsKey(ND.Platform.Epic))
                    {
                        PlatformManager.PlatformInterfaces[ND.Platform.Epic].AddFriend(recentPlayer_list[current_index].m_unique_id);
                    }
                }
            }
            else
            {
                Hide();
                uiGameLobby.SetControl();
            }

        }

        /// <summary>
        /// Deactivates the panel and also moves it far off-screen. Show moves it back to the
        /// origin.
        /// </summary>
        private void Hide()
        {
            gameObject.SetActive(false);
            gameObject.transform.localPosition = new Vector3(-10000f, 0f, 0f);
        }

        #region//鼠标功能

        /// <summary>
        /// The index comes from a unit's mouse event and is used as it stands, without a range
        /// check.
        /// </summary>
        void ItemBeSelected(int index)
        {
            HideSeleceted();
            current_index = index;
            ShowSeleceted();
        }

        void ItemBeClick(int index)
        {
            HideSeleceted();
            current_index = index;
            ShowSeleceted();
            Confirm();
        }


        /// <summary>
        /// Hovering the Back button moves the selection to index Count, the same as reaching it
        /// with the keys.
        /// </summary>
        public void BackBtnOver()
        {
            HideSeleceted();
            current_index = recentPlayer_list.Count;
            ShowSeleceted();
        }

        public void BackBtnClick()
        {
            HideSeleceted();
            current_index = recentPlayer_list.Count;
            ShowSeleceted();
            Confirm();
        }








        #endregion





    }
}
