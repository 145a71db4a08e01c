/*
 * Manages one lobby slot, which shows either a join prompt or a joined player's animated character
 * preview and name, plus level and game round in PVE mode. ShowPlayer builds the preview from a
 * seed and swaps the join prompt for change-face and exit tips. The networked overload also stores
 * the Photon player id and, after a one-second delay, reads the name, stats and face seed from
 * PunGameLobbyCtrl. HidePlayer undoes all of this and marks the slot empty with player_id == -1.
 * ShowSelected and HideSelected pulse the slot's scale while it has focus, and AddVoiceUI attaches
 * a mic or speaker indicator depending on whether the slot belongs to the local actor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solvenex
{
    public class UI_ShowJoinedPlayer : MonoBehaviour
    {
        public Transform player_parent;
        public Transform join_tips;
        public Transform change_face_tips;
        public Transform exit_tips;
        TextMeshProUGUI player_tips;
        TextMeshProUGUI join_tips_text;
        TextMeshProUGUI changeFace_tips_text;
        TextMeshProUGUI exit_tips_text;

        TextMeshProUGUI level_text;
        TextMeshProUGUI gameRound_text;
        public Image kick_image;

        /// <summary>
        /// -1 means the slot is empty. IsHadPlayer and AddVoiceUI test for it.
        /// </summary>
        int player_id = -1;
        public int PlayerID
        {
            get { return player_id; }
        }
        public GameObject UI_character_prefab;
        public Material material;
        /// <summary>
        /// The instantiated preview. While it exists, later ShowPlayer calls only change its face.
        /// </summary>
        GameObject player_obj;
        /// <summary>
        /// Chooses pad or keyboard icons in the tips. The first ShowPlayer call on an empty slot
        /// sets it.
        /// </summary>
        bool isUseJoystic = true;
        int controller_index;
        public int Controller_Index
        {
            get { return controller_index; }
        }
        string m_nick_name;
        public string GetNickName()
        {
            return m_nick_name;
        }
        /// <summary>
        /// Tips are hidden by moving them to changeFaceTips_far_pos instead of deactivating them.
        /// The exit tip sits at -260, below the change-face tip at -200.
        /// </summary>
        Vector3 changeFaceTips_tar_pos = new Vector3(0, -200, 0);
        Vector3 changeFaceTips_far_pos = new Vector3(-10000, -10000, 0);

        Vector3 exitTips_tar_pos = new Vector3(0, -260, 0);

        DDSystem ddSystem;

        #region MonoBehaviour CallBacks

        /// <summary>
        /// Finds the text children, fills in key icons and localized labels, and sets a default
        /// name made of the player label and the sibling index. player_tips is only looked up when
        /// null, since an earlier call may already have found it.
        /// </summary>
        void Start()
        {

            if (player_tips == null)
            {
                player_tips = transform.Find("name").GetComponent<TextMeshProUGUI>();
            }
            join_tips_text = join_tips.Find("tips_3").GetComponent<TextMeshProUGUI>();
            changeFace_tips_text = change_face_tips.Find("tips_3").GetComponent<TextMeshProUGUI>();
            if( exit_tips != null)
            {
                exit_tips_text = exit_tips.Find("tips_3").GetComponent<TextMeshProUGUI>();
            }
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();


            // key_image_1 shows the keyboard key and key_image_2 the pad button for Attack, the
            // action named in the join tip.
            Transform cur_tran = join_tips.Find("key_image_1");
            if(cur_tran != null)
            {
                cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(InputController.KeyType.Attack));
            }

            cur_tran = join_tips.Find("key_image_2");
            if (cur_tran != null)
            {
                cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuJoystickInfo(InputController.KeyType.Attack));
            }
            cur_tran = transform.Find("level");
            if (cur_tran != null)
            {
                level_text = cur_tran.GetComponent<TextMeshProUGUI>();
                level_text.text = "";
            }

            cur_tran = transform.Find("gameRound");
            if (cur_tran != null)
            {
                gameRound_text = cur_tran.GetComponent<TextMeshProUGUI>();
                gameRound_text.text = "";
            }

            join_tips_text.text  = UITextCtrl.Instance.to_join_game_str[GameSettingMgr.singleton.language];
            changeFace_tips_text.text  = UITextCtrl.Instance.change_face_str[GameSettingMgr.singleton.language]; 
            if(exit_tips_text != null)
            {
                exit_tips_text.text = UITextCtrl.Instance.exit_str[GameSettingMgr.singleton.language];
            }

            m_nick_name = UITextCtrl.Instance.player_str[GameSettingMgr.singleton.language] + transform.GetSiblingIndex().ToString() ;
            player_tips.text = m_nick_name;
        }
        #endregion

        #region public

        /// <summary>
        /// If a preview already exists, only its face changes. The tips and isUseJoystic keep their
        /// earlier values.
        /// </summary>
        public void ShowPlayer(int seed, bool isUseJoystic = true)
        {

            if (player_obj != null)
            {
                // only change face
                ChangeFace(seed);
                return;
            }

            // first to fill the player

            join_tips.transform.localPosition = new Vector3(-10000, -10000, 0);

            player_obj = GameObject.Instantiate(UI_character_prefab);
            player_obj.transform.SetParent( player_parent );
            player_obj.transform.localScale = new Vector3(150, 150, 1);
            player_obj.transform.localPosition = Vector3.zero;
            player_obj.GetComponent<Animator>().CrossFade("idle", 0.1f);
            player_obj.GetComponent<HumanAppearance>().ResetAppearent(seed);

            this.isUseJoystic = isUseJoystic;
            ShowChangeFaceTips();

            // When reached from the networked overload, player_id still holds its old value, -1 on
            // a fresh or hidden slot. This call then returns early, and the overload adds the
            // voice UI after setting the id.
            AddVoiceUI();
        }

        /// <summary>
        /// Fills the slot for an online player. The text fields are looked up here in case Start
        /// has not run yet, and the delayed read later replaces the name and face with lobby data.
        /// </summary>
        public void ShowPlayer(int seed, string nickName, int player_id, bool isUseJoystic = true)
        {
            if(player_obj == null)
            {
                ShowPlayer(seed, isUseJoystic);
            }


            if (player_tips == null)
            {
                player_tips = transform.Find("name").GetComponent<TextMeshProUGUI>();
            }
                
            if (level_text == null)
            {
                level_text = transform.Find("level").GetComponent<TextMeshProUGUI>();
            }

            if (gameRound_text == null)
            {
                gameRound_text = transform.Find("gameRound").GetComponent<TextMeshProUGUI>();
            }

            player_tips.text = nickName;
            this.player_id = player_id;

            // delay get info from pungamelobby
            AddVoiceUI();
            // The coroutine is stored so HidePlayer can stop a read that is still pending.
            delayGetPlayerInfoIEnumerator = DelayGetPlayerInfo();
            StartCoroutine(delayGetPlayerInfoIEnumerator);
        }

        public void SetPlayerTips(string nickName)
        {
            if (player_tips == null)
            {
                player_tips = transform.Find("name").GetComponent<TextMeshProUGUI>();
            }
   
            // An empty name is ignored and the current label is kept.
            if( nickName != "" )
            {
                m_nick_name = nickName;
                player_tips.text = nickName;
            }
        }

        IEnumerator delayGetPlayerInfoIEnumerator;
        /// <summary>
        /// Waits one second before reading lobby data for player_id. Level and game round are
        /// written only in PVE mode and only when their text fields exist.
        /// </summary>
        IEnumerator DelayGetPlayerInfo()
        {
            yield return new WaitForSeconds(1.0f);

            m_nick_name = PunGameLobbyCtrl.GetPlayerInfo_NickName(player_id);
            player_tips.text = m_nick_name;
            if (level_text != null && GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                level_text.text = UITextCtrl.Instance.level_str[GameSettingMgr.singleton.language] + " : " + PunGameLobbyCtrl.GetPlayerInfo_Level(player_id).ToString();
            }
            if (gameRound_text != null && GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                gameRound_text.text = UITextCtrl.Instance.game_round_str[GameSettingMgr.singleton.language] + " : " + PunGameLobbyCtrl.GetPlayerInfo_GameRound(player_id).ToString();
            }
            ChangeFace(PunGameLobbyCtrl.GetPlayerInfo_PlayerSeed(player_id));
        }

        /// <summary>
        /// Returns the slot to its empty state. It stops any pending info read so it cannot repaint
        /// the slot, shows the join tips, clears the texts, hides the tips and kick image, and
        /// destroys the preview and voice indicator.
        /// </summary>
        public void HidePlayer()
        {
            if (player_tips == null)
            {
                player_tips = transform.Find("name").GetComponent<TextMeshProUGUI>();
            }

            player_id = -1;
            if(delayGetPlayerInfoIEnumerator != null)
            {
                StopCoroutine(delayGetPlayerInfoIEnumerator);
            }

            join_tips.transform.localPosition = Vector3.zero;
            m_nick_name = UITextCtrl.Instance.player_str[GameSettingMgr.singleton.language] + " " + transform.GetSiblingIndex().ToString();
            player_tips.text = m_nick_name;
            if (level_text != null)
            {
                level_text.text = "";
            }

            if (gameRound_text != null)
            {
                gameRound_text.text = "";
            }

            change_face_tips.transform.localPosition = changeFaceTips_far_pos;
            if( exit_tips != null)
            {
                exit_tips.transform.localPosition = changeFaceTips_far_pos;
            }

            Destroy(player_obj);
            player_obj = null;


            // clear the kick animation
            if (kick_image != null)
            {
                kick_image.GetComponent<Animator>().CrossFade("default", 0.1f);
                kick_image.transform.localPosition = new Vector3(-10000, -10000, 0);
            }

            DestroyImmediate(voice_ui_obj);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }


        public bool IsHadPlayer()
        {
            return !(player_id == -1);
        }

        public bool IsPlayer(int player_id)
        {
            return this.player_id == player_id;
        }

        public void Show(Vector3 pos)
        {
            gameObject.SetActive(true);
            transform.localPosition = pos;
        }

        /// <summary>
        /// Does nothing when no preview exists.
        /// </summary>
        public void ChangeFace(int seed)
        {
            if (player_obj != null)
            {
                player_obj.GetComponent<HumanAppearance>().ResetAppearent(seed);
            }
        }
        #endregion

        public void HideChangeFaceTips()
        {
            change_face_tips.transform.localPosition = changeFaceTips_far_pos;
        }

        public void HideJoinTips()
        {
            join_tips.transform.localPosition = changeFaceTips_far_pos;
        }

        /// <summary>
        /// Without exit tips, the change-face tip takes the lower -260 position. With them, it
        /// moves up to -200 and the exit tip takes -260. ddSystem is also looked up here because
        /// ShowPlayer can call this before Start.
        /// </summary>
        public void ShowChangeFaceTips()
        {
            if(exit_tips == null)
            {
                change_face_tips.transform.localPosition = exitTips_tar_pos;
            }
            else
            {
                change_face_tips.transform.localPosition = changeFaceTips_tar_pos;

                exit_tips.transform.localPosition = exitTips_tar_pos;
            }


            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            Transform cur_tran = change_face_tips.Find("key_image_1");
            if (cur_tran != null)
            {
                cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(InputController.KeyType.TAB));
            }

            cur_tran = change_face_tips.Find("key_image_2");
            if (cur_tran != null)
            {
                // Keyboard users see TAB on both images, while pad users see the SP_ATK button on
                // the second.
                if(!isUseJoystic)
                {
                    cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(InputController.KeyType.TAB));
                }
                else
                {
                    cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuJoystickInfo(InputController.KeyType.SP_ATK));
                }

            }

            if(exit_tips != null)
            {
                cur_tran = exit_tips.Find("key_image_1");
                if (cur_tran != null)
                {
                    if(!isUseJoystic)
                    {
                        cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(InputController.KeyType.EXIT));
                    }
                    else
                    {
                        cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuJoystickInfo(InputController.KeyType.EXIT));
                    }

                }

                cur_tran = exit_tips.Find("key_image_2");
                if (cur_tran != null)
                {
                    if (!isUseJoystic)
                    {
                        cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuKeyInfo(InputController.KeyType.EXIT));
                    }
                    else
                    {
                        cur_tran.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetMenuJoystickInfo(InputController.KeyType.EXIT));
                    }
                }
            }

        }
        IEnumerator showSelectedTimerIEnumerator;
        /// <summary>
        /// Restarts the pulse so only one coroutine drives the scale, and shows the kick prompt
        /// above the slot when it holds a player.
        /// </summary>
        public void ShowSelected()
        {
            if (showSelectedTimerIEnumerator != null)
            {
                StopCoroutine(showSelectedTimerIEnumerator);
            }
            showSelectedTimerIEnumerator = ShowSelectedTimer();
            StartCoroutine(showSelectedTimerIEnumerator);

            // show kick tips
            if (kick_image != null)
            {
                if (IsHadPlayer())
                {
                    kick_image.GetComponent<Animator>().CrossFade("show", 0.1f);
                    kick_image.transform.localPosition = new Vector3(0, 275, 0);
                }

            }
        }
        IEnumerator ShowSelectedTimer()
        {
            float timer = 0;
            while (true)
            {
                timer += Time.deltaTime;
                // Scale swings between 1.0 and 1.1 once per second. At timer 0.5, sin(0.5π) = 1
                // gives 1.1, and at 1.0 it is back to 1.0.
                float scale = Mathf.Abs(Mathf.Sin(timer * Mathf.PI) * 0.1f) + 1.0f;
                transform.localScale = new Vector3(scale, scale, 1.0f);
                yield return new WaitForEndOfFrame();
            }
        }
        /// <summary>
        /// Stops the pulse and restores the unscaled size.
        /// </summary>
        public void HideSelected()
        {
            if (showSelectedTimerIEnumerator != null)
            {
                StopCoroutine(showSelectedTimerIEnumerator);
            }
            transform.localScale = Vector3.one;

        }

        GameObject voice_ui_obj;
        /// <summary>
        /// Needs a player id. Any earlier indicator is destroyed first, so repeated calls leave
        /// only one.
        /// </summary>
        void AddVoiceUI()
        {
            if(!IsHadPlayer())
            {
                return;
            }
            if (voice_ui_obj != null)
            {
                DestroyImmediate(voice_ui_obj);
            }

            // The old indicator is removed before the region check below, so in the "cn" region
            // the slot ends up with none.
            Debug.LogWarning(Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber.ToString() + " " + player_id.ToString() );

            // region cn not have vioce system
            if (Photon.Pun.PhotonNetwork.NetworkingClient.CloudRegion == "cn")
            {
                return;
            }

  
            // The local actor's own slot gets a mic indicator tied to its unique id. Other slots
            // get a sound indicator using the remote player's unique id from the lobby.
            if(Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber == player_id)
            {
                // mic
                GameObject mic_ui_prefab = Resources.Load("UI/Voice/MicUI") as GameObject;
                voice_ui_obj = GameObject.Instantiate(mic_ui_prefab);
                voice_ui_obj.transform.SetParent(transform);
                voice_ui_obj.transform.localPosition = new Vector3(135.0f, 170.0f, 0);
                voice_ui_obj.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);

                voice_ui_obj.GetComponent<VoiceUI>().ShowMic( NetworkMgr.gameLobbyCtrl.UniqueId );
            }
            else
            {

                // sound
                GameObject sound_ui_prefab = Resources.Load("UI/Voice/SoundUI") as GameObject;
                voice_ui_obj = GameObject.Instantiate(sound_ui_prefab);
                voice_ui_obj.transform.SetParent(transform);
                voice_ui_obj.transform.localPosition = new Vector3(135.0f, 170.0f, 0);
                voice_ui_obj.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);

                voice_ui_obj.GetComponent<VoiceUI>().ShowSound( PunGameLobbyCtrl.GetPlayerInfo_UniqueId(player_id));
            }
            
        }
    }
}
