/*
 * On scene start, spawns the genius UI prefab for the current language and resets the per-client
 * "scene loaded" flags. Local play reports every client loaded after half a second; online play
 * reports only this client. A coroutine polls every 0.1 s until all clients are marked loaded. It
 * then plays the first-death animation once and records it, or shows the genius UI. Showing that
 * UI blocks input, waits three frames, shows and uncovers it, then after 0.8 s hands input to the
 * GeniusUI layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class GeniusSceneCtrl : MonoBehaviour
    {
        DDSystem ddSystem;
        FirstDeathAnimCtrl firstDeathCtrl;
        public List<GameObject> ui_genius_list;
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            firstDeathCtrl = GameObject.Find("firstDeathAnim").GetComponent<FirstDeathAnimCtrl>();
            // The language enum's integer value indexes this list, so the prefab order must match
            // the enum order.
            Instantiate(ui_genius_list[(int)GameSettingMgr.singleton.language]);
            ddSystem.stageCtrl.ResetEveryClientsLoadSceneOverTag();
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                StartCoroutine(DelayLoadSceneOverOnLocalPlay());
            }
            else
            {
                ddSystem.stageCtrl.OneClientLoadSceneOver();
            }
            StartCoroutine(CheckLoadSceneOver());
        }

        IEnumerator DelayLoadSceneOverOnLocalPlay()
        {
            yield return new WaitForSeconds(0.5f);
            ddSystem.stageCtrl.EveryClientsLoadSceneOver();
        }

        IEnumerator CheckLoadSceneOver()
        {
            while (true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            if (ddSystem.gameDataMgr.IsFirstDeath())
            {
                // First death is recorded before the animation plays, so the next load of this
                // scene takes the genius path.
                ddSystem.gameDataMgr.SetFirstDeath();
                ShowFirstDeath();
            }
            else
            {
                ShowGenius();
            }
        }

        void ShowGenius()
        {
            firstDeathCtrl.gameObject.SetActive(false);
            // Input stays ignored until DelaySetGeniusUI finishes, so nothing reaches the UI while
            // it appears.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            ddSystem.menuInputCtrl.SetMenuButtom();
            StartCoroutine(DelaySetGeniusUI());
        }

        IEnumerator DelaySetGeniusUI()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            UIMgr.Instance.geniusUI.Show();
            UIMgr.Instance.sceneChange.UnCover();
            yield return new WaitForSeconds(0.8f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GeniusUI;
        }

        void ShowFirstDeath()
        {
            firstDeathCtrl.gameObject.SetActive(true);
            firstDeathCtrl.PlayAnim();
        }

    }
}
