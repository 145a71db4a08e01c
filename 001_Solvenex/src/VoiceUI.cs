/*
 * Shows a voice indicator for one player, either for the local microphone through ShowMic or for
 * received voice through ShowSound. Events from VoiceChatMgr are filtered by owner_id. They toggle
 * a close icon when the mic is switched, play an "open" animation while sound is active, and
 * cross-fade back to "default" when it stops. A coroutine replaces a numeric player id with the
 * longer unique id so that later events match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class VoiceUI : MonoBehaviour
    {

        Animator anim;

        public Image close_image;
        public Image logo_image;

        string owner_id;     //待显示的owner_unique_id
        bool isMicCtrl;      //true,麦克风控制，否则语音控制

        bool soundPlaying;   //播放语音
        bool recording;      //录麦克风        

        private void Start()
        {
            anim = GetComponent<Animator>();
            VoiceChatMgr.Instance.OnRecordMic += OnRecordMic;
            VoiceChatMgr.Instance.OnMicOpen += OpenOrClose;
        }

        private void OnDisable()
        {
            gameObject.SetActive(false);
        }

        //显示麦克风的信息
        public void ShowMic(string unique_id)
        {
            gameObject.SetActive(true);
            isMicCtrl = true;
            owner_id = unique_id;
            Debug.LogWarning("ShowMic " + owner_id);
            // Applies the current mic setting to the close icon, then starts or stops recording to
            // match it.
            OpenOrClose(unique_id, GameSettingMgr.singleton.isOpenMic);
            if (GameSettingMgr.singleton.isOpenMic)
            {
                VoiceChatMgr.Instance.StartVoiceRecord();
            }
            else
            {
                VoiceChatMgr.Instance.StopVoiceRecord();
            }

            StartCoroutine(DelayGetUniqueId(owner_id));
        }

        //显示语音的信息
        public void ShowSound(string unique_id)
        {
            gameObject.SetActive(true);
            isMicCtrl = false;
            owner_id = unique_id;
            Debug.LogWarning("ShowSound " + owner_id);
            // The receive handler is added here, not in Start. OnDestroy removes it only when the
            // most recent Show call was ShowSound.
            VoiceChatMgr.Instance.OnReceiveVoice += OnReceiveVoice;
            OpenOrClose(unique_id, true);

            StartCoroutine(DelayGetUniqueId(owner_id));
        }



        IEnumerator DelayGetUniqueId(string player_id)
        {
            int p_id = -1;
            // Runs only when the id parses as an integer. It then polls every 0.1 seconds while
            // owner_id has 5 characters or fewer, replacing it with the lookup result; for "3" it
            // keeps asking until the lookup returns more than 5 characters. As a coroutine, it
            // stops if this object is deactivated.
            if (!int.TryParse(player_id, out p_id))
            {
                yield break;
            }

            while (owner_id.Length <= 5)
            {
                owner_id = PunGameLobbyCtrl.GetPlayerInfo_UniqueId(p_id);
                yield return new WaitForSeconds(0.1f);
            }
            
        }


        void OnRecordMic(string unique_id,bool playAnim)
        {
            if (owner_id != unique_id)
            {
                return;
            }

            // recording lets the open animation start only on the first true event. A false event
            // clears the flag and fades back to default over 50 / 1000f = 0.05 seconds; the f
            // keeps the division from being integer 0.
            if (playAnim)
            {
                if (!recording)
                {
                    PlaySound();
                    recording = true;
                }
            }
            else
            {
                recording = false;
                if (anim != null)
                {
                    anim.StopPlayback();
                    anim.CrossFade("default", 50 / 1000f);
                }
                
            }
        }

        void OnReceiveVoice(string unique_id, bool playAnim)
        {
            if (owner_id != unique_id)
            {
                return;
            }

            // Same pattern as OnRecordMic, tracked by soundPlaying.
            if (playAnim)
            {
                if (!soundPlaying)
                {
                    Debug.LogWarning("OnReceiveVoice " + owner_id + " " + unique_id);
                    PlaySound();
                    soundPlaying = true;
                }
            }
            else
            {
                soundPlaying = false;
                if (anim != null)
                {
                    anim.CrossFade("default", 50 / 1000f);
                }
            }

        }


        void OpenOrClose(string unique_id, bool isOpen)
        {
            if (owner_id != unique_id)
            {
                return;
            }

            if (!logo_image.enabled)
            {
                close_image.enabled = false;
            }

            // When close_image exists, it ends up shown exactly when isOpen is false, whatever the
            // step above set.
            if (close_image)
            {
                close_image.enabled = !isOpen;
            }
        }


        void PlaySound()
        {
            // Shows the logo before the open animation so the icon is visible while it plays.
            if (logo_image)
            {
                logo_image.enabled = true;
            }

            if (anim != null)
            {
                anim.CrossFade("open", 50 / 1000f);
            }
        }

        /// <summary>
        /// Unsubscribes from the events subscribed in Start and from those of the sound role.
        /// </summary>
        private void OnDestroy()
        {
            VoiceChatMgr.Instance.OnRecordMic -= OnRecordMic;
            VoiceChatMgr.Instance.OnMicOpen -= OpenOrClose;
            if (!isMicCtrl)
            {
                VoiceChatMgr.Instance.OnReceiveVoice -= OnReceiveVoice;
            }
        }
    }
}
