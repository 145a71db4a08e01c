using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Voice.PUN;

namespace Solvenex
{
    /// <summary>
    /// Voice chat state for the room. Each player's PhotonVoiceView registers itself by actor
    /// number (VoiceInstance). The UI listens to three events, each with the player's unique id:
    /// OnMicOpen when the local mic is switched on or off, OnRecordMic while the local player is or
    /// stops being heard, OnReceiveVoice while another player is or stops being heard.
    /// </summary>
    public class VoiceChatMgr : MonoBehaviour
    {
        public static VoiceChatMgr Instance { get; private set; }

        public Dictionary<int, PhotonVoiceView> PhotonVoiceViewDictionary = new Dictionary<int, PhotonVoiceView>();

        public event Action<string, bool> OnRecordMic;
        public event Action<string, bool> OnMicOpen;
        public event Action<string, bool> OnReceiveVoice;

        private bool isRecording;
        private float micVolume = 0.5f;
        private Dictionary<int, bool> speakingState = new Dictionary<int, bool>();

        private void Awake()
        {
            Instance = this;
            micVolume = GameSettingMgr.singleton.mic_volume;
        }

        public void StartVoiceRecord()
        {
            SetTransmit(true);
        }

        public void StopVoiceRecord()
        {
            SetTransmit(false);
        }

        public void SetMicVolume(float volume)
        {
            micVolume = Mathf.Clamp01(volume);
        }

        private void SetTransmit(bool isOn)
        {
            if (isRecording == isOn)
            {
                return;
            }
            isRecording = isOn;
            PhotonVoiceView view = LocalView();
            if (view != null && view.RecorderInUse != null)
            {
                view.RecorderInUse.TransmitEnabled = isOn;
            }
            string unique_id = NetworkMgr.gameLobbyCtrl.UniqueId;
            OnMicOpen?.Invoke(unique_id, isOn);
        }

        private PhotonVoiceView LocalView()
        {
            PhotonVoiceView view = null;
            if (PhotonNetwork.LocalPlayer != null)
            {
                PhotonVoiceViewDictionary.TryGetValue(PhotonNetwork.LocalPlayer.ActorNumber, out view);
            }
            return view;
        }

        /// <summary>
        /// Raises the speaking events when a player starts or stops being heard. A muted local mic
        /// (volume 0) counts as silent; remote voices are ignored when receiving is switched off.
        /// </summary>
        private void Update()
        {
            int local_actor = PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : -1;
            foreach (KeyValuePair<int, PhotonVoiceView> pair in PhotonVoiceViewDictionary)
            {
                if (pair.Value == null)
                {
                    continue;
                }
                bool isLocal = pair.Key == local_actor;
                bool speaking = isLocal
                    ? isRecording && micVolume > 0f && pair.Value.IsRecording
                    : GameSettingMgr.singleton.isReceiveVoiceChat && pair.Value.IsSpeaking;
                bool was;
                speakingState.TryGetValue(pair.Key, out was);
                if (speaking == was)
                {
                    continue;
                }
                speakingState[pair.Key] = speaking;
                string unique_id = PunGameLobbyCtrl.GetPlayerInfo_UniqueId(pair.Key);
                if (isLocal)
                {
                    OnRecordMic?.Invoke(unique_id, speaking);
                }
                else
                {
                    OnReceiveVoice?.Invoke(unique_id, speaking);
                }
            }
        }
    }
}
