/*
 * Displays one pooled row of the lobby room list: its number, name, player count, estimated ping
 * and mode, all read from a Photon RoomInfo. Pointer events go to broadcast_obj, which
 * UILobbyRoomList sets to itself, as named messages carrying real_index. A click within 0.3 s of
 * the previous click is sent as a double click, and the highlight is the background color.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.EventSystems;


namespace Solvenex{
    public class UILobbyRoomUnit : MonoBehaviour, IScrollHandler
    {
        public Image bg_image;
        /// <summary>
        /// Kept out of serialization, so it is null until the list binds this row. Until then the
        /// mouse handlers do nothing.
        /// </summary>
        [System.NonSerialized]
        public GameObject broadcast_obj;
        /// <summary>
        /// Starts as the sibling index and becomes the room's list index once SetRoomInfo is
        /// called. It is the value sent with every message.
        /// </summary>
        protected int real_index;
        float last_click_time;

        Color selected_color = new Color(0.0f, 0.0f, 0.0f, 0.61f);
        Color normal_color = new Color(0.84f, 0.84f, 0.84f, 0.61f);
        TextMeshProUGUI index_text;
        TextMeshProUGUI room_name_text;
        TextMeshProUGUI rooom_num_text;
        TextMeshProUGUI ping_text;
        TextMeshProUGUI mode_text;

        // Start is called before the first frame update
        void Start()
        {
            // Expects children named "index", "name", "num", "ping" and "mode", each with a
            // TextMeshProUGUI.
            real_index = transform.GetSiblingIndex();
            index_text = transform.Find("index").GetComponent<TextMeshProUGUI>();
            room_name_text = transform.Find("name").GetComponent<TextMeshProUGUI>();
            rooom_num_text = transform.Find("num").GetComponent<TextMeshProUGUI>();
            ping_text = transform.Find("ping").GetComponent<TextMeshProUGUI>();
            mode_text = transform.Find("mode").GetComponent<TextMeshProUGUI>();

        }

        public void Selected()
        {
            bg_image.color = selected_color;

        }
        public void UnSelected()
        {
            bg_image.color = normal_color;
        }
        public void SetRoomInfo(RoomInfo r)
        {
            string num_info = r.PlayerCount.ToString() + " / " + r.MaxPlayers.ToString();
            rooom_num_text.text = num_info;

            Hashtable custom_data = r.CustomProperties;

            //延时
            int net_ping = System.Convert.ToInt32(custom_data["s_p"]);
            int temp = 200 ;
            if(net_ping != 0)
            {
                temp = net_ping;
            }
            int client_ping = PhotonNetwork.GetPing();
            int ping = temp + client_ping;
            ping = (int)(ping * 0.5f);
            string ping_string = ping.ToString();
            // Below 100 the ping is green. Otherwise the room's own figure against 250 chooses
            // orange or red. Example: an "s_p" of 300 and a client ping of 60 give 180 ms, shown
            // in red.
            if (ping < 100)
            {
                ping_string = "<color=green>" + ping.ToString() + "ms</color>";
            }
            else if (temp < 250)
            {
                ping_string = "<color=orange>" + ping.ToString() + "ms</color>";
            }
            else
            {
                ping_string = "<color=red>" + ping.ToString() + "ms</color>";
            }

            ping_text.text = ping_string;

            //游戏模式
            int cur_m = System.Convert.ToInt32(custom_data["m"]);
            string mode_text_str = UITextCtrl.Instance.adventure_mode_str[GameSettingMgr.singleton.language];
            if (cur_m == 1)
            {
                mode_text_str = UITextCtrl.Instance.party_mode_str[GameSettingMgr.singleton.language];
            }
            mode_text.text = mode_text_str;

            //房间名称

            string region_id = System.Convert.ToString(custom_data["rc_id"]);
            string msg = r.Name;
            msg = NetworkMgr.sensitiveWordFilter.FilterSensitiveWord_Chat(msg, region_id);
            room_name_text.text = msg;
        }

        /// <summary>
        /// The number is shown 1-based and padded to three digits, so index 4 shows "#005".
        /// </summary>
        public void SetRoomInfo(RoomInfo r, int index)
        {
            real_index = index;
            index_text.text = "#" + (real_index + 1).ToString("000");

            SetRoomInfo(r);
        }
        

        /// <summary>
        /// Ignored when unbound or while the lobby's sub-menu takes input. Unscaled realtime is
        /// used, so timing does not depend on the time scale.
        /// </summary>
        public void MouseClick()
        {
            if(broadcast_obj==null)
            {
                return;
            }
            if (UIMgr.Instance.gameLobbyUI.IsSubMenuInput)
            {
                return;
            }

            
            

            // Example: clicks at 10.0 s and 10.2 s make the second one a double click. The time is
            // updated after either kind, so a third click at 10.35 s also counts as a double
            // click.
            if (Time.realtimeSinceStartup - last_click_time < 0.3f)
            {
                // DontRequireReceiver keeps this from logging an error when no receiver has the
                // method.
                broadcast_obj.BroadcastMessage("ItemBeDoubleClicked", real_index, SendMessageOptions.DontRequireReceiver);

            }
            else
            {
                broadcast_obj.BroadcastMessage("ItemBeClicked", real_index, SendMessageOptions.DontRequireReceiver);
            }
            last_click_time = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Unlike the click and hover messages, it uses SendMessage, so only components on
        /// broadcast_obj itself receive it, and its children do not.
        /// </summary>
        public  void OnScroll(PointerEventData eventData)
        {
            if (broadcast_obj != null)
            {
                broadcast_obj.SendMessage("OnMouseScroll", eventData.scrollDelta, SendMessageOptions.DontRequireReceiver);
            }

        }

        public void MouseOver()
        {
            if (broadcast_obj != null)
            {
                broadcast_obj.BroadcastMessage("ItemBeSelected", real_index, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
