/*
 * Prepares the tutorial scene, then shows a pick-up key tutorial panel. Start hides the game UI,
 * destroys open dialogs, shows a waiting tip and holds back input. Update then polls each frame
 * until a room exists, the expected number of heroes is present, and every hero has a weapon and
 * armor; at that point it calls Init once. Init clears the tip, fades the camera in, sets the
 * camera bounds and starts ShowTutor. ShowTutor gives input back to GAME and spawns the panel for
 * the current language.
 */
using HighlightingSystem;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Chapter2_TutorPart1 : MonoBehaviour
    {
        public List<GameObject> tutor_prefab;
        private DDSystem ddSystem;

        public float camera_minX;
        public float camera_maxX;
        public float camera_minY;
        
        private bool isInit;

        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.ResetSkipConfirmNum();
            UIMgr.Instance.gameUI.Hide();
            //clear dialogs
            var dialogCount = UIMgr.Instance.dialog_layer.childCount;
            // The count is read before the loop; Destroy only takes effect at the end of the
            // frame, so the children stay in place and GetChild(i) still reaches each one.
            for (int i = 0; i < dialogCount; i++)
            {
                Destroy(UIMgr.Instance.dialog_layer.GetChild(i).gameObject);
            }

            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.waiting_other_players_vedio[GameSettingMgr.singleton.language], Color.white);

            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            ddSystem.inputCtrl.IgnoreInput(true);

            ddSystem.InitSetupTime();

            ddSystem.PositionMaxXValue = 1000;
        }

        void Init()
        {
            AudioListener.volume = 1f;
            UIMgr.Instance.sceneChange.SetTipsStr("", Color.white);

            // Setting isInit makes Update return early from the next frame on, so Init runs once.
            isInit = true;
            UIMgr.Instance.sceneChange.Empty();
            Camera.main.GetComponent<CameraEffectCtrl>().FadeInCamera(3f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            var cam_ctrl = Camera.main.GetComponent<CameraCtrl>();
            cam_ctrl.cam_min_x = camera_minX;
            cam_ctrl.cam_max_x = camera_maxX;
            cam_ctrl.cam_min_y = camera_minY;
            StartCoroutine(ShowTutor());
        }

        // Update is called once per frame
        void Update()
        {
            if (isInit)
                return;
            if (ddSystem?.heros == null || PhotonNetwork.CurrentRoom == null)
                return;
            if (ddSystem.heros.Count < GameSettingMgr.singleton.player_num)
                return;

            // A single hero without a weapon or armor delays Init to a later frame.
            bool isDataReady = true;
            foreach (var hero in ddSystem.heros)
            {
                if (hero.Weapon == null || hero.Armor == null)
                {
                    isDataReady = false;
                    break;
                }
            }
            if (isDataReady)
            {
                Init();
            }
        }

        private IEnumerator ShowTutor()
        {
            // Two end-of-frame waits and 1.5 seconds pass before input goes back to GAME, after
            // Init set it to IGNORE.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(1.5f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;

            yield return new WaitForSeconds(1f);
            // The language value indexes tutor_prefab, so the list order must match the language
            // enum.
            var tutor_go = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            tutor_go.transform.SetParent(UIMgr.Instance.otherUICanvas);
            tutor_go.transform.localScale = Vector3.one;
            tutor_go.transform.localPosition = new Vector3(-56, 250, 0);
            tutor_go.GetComponent<TutorUI>().SetTutor(
                ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.PickUp),
                ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.PickUp),
                UITextCtrl.Instance.talk_with_other_str[GameSettingMgr.singleton.language]);
        }
    }
}
