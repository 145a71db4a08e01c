/*
 * Prepares a scene for loading a saved profile offline. Start spawns the language UI, registers
 * the scene's stage with the stage controller and keeps this object across scene loads. Meanwhile
 * a coroutine stops Photon, waits for it to disconnect, creates an offline room with a random
 * name, and loads the profile until it reports done. After a few frames and half a second it
 * starts the daily task if the profile marks a challenge, then destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class LoadProfileCtrl : MonoBehaviour
    {
        private DDSystem ddSystem;


        void Start()
        {
            UITextCtrl.Instance.GetComponent<UIChangeLanguageCtrl>().SpawnUIInGameObj();

            GameStage gameStage = GameObject.Find("stage").GetComponent<GameStage>();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.stageCtrl.setCurrentStage(gameStage);


            StartCoroutine(DelayLoadData());

            // Keeps the object, and so the running coroutine, alive if the scene changes during
            // loading.
            DontDestroyOnLoad(gameObject);
        }

        IEnumerator DelayLoadData()
        {
            PunGameLobbyCtrl.StopPhoton();
            // Polls every 0.1 real-time seconds until Photon is out of any room and no longer
            // connected, before offline mode is set.
            while (PhotonNetwork.IsConnectedAndReady || PhotonNetwork.InRoom)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }

            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("LocalRoom" + UnityEngine.Random.Range(0, 10000), null);


            ddSystem.profileMgr.LoadProfile();
            while (!ddSystem.profileMgr.IsLoadEnd)
            {
                yield return new WaitForEndOfFrame();
            }

            // Waits three more frames and half a second before checking the challenge flag.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.5f);

            if (ddSystem.profileMgr.profileHolder.isStartChallenge)
            {
                DailyTaskMgr.Instance.ProfileStart();
            }

            Destroy(gameObject);
        }

    }
}
