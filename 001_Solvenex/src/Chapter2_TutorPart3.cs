/*
 * Runs the chest step of chapter 2's tutorial. StatrTutor clamps the camera and starts
 * ShowOpenChestTutor, which after 1 second clears existing tips and after another second shows a
 * single open-chest tip bound to the pick-up key. From then on Update polls the chest. On the
 * first frame it reports it can no longer be interacted with, ShowTutor waits 2 seconds, rewrites
 * that same tip into a status-screen hint and adds three more tips for paging and discarding.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class Chapter2_TutorPart3 : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the language enum cast to int, so it needs an entry for every language in
        /// use.
        /// </summary>
        public List<GameObject> tutor_prefab;
        public Chest chest;

        /// <summary>
        /// Latches once the chest stops being interactable, so ShowTutor is started only once.
        /// </summary>
        private bool isOpenChest;
        /// <summary>
        /// Holds the open-chest tip so ShowTutor can rewrite it instead of creating another.
        /// </summary>
        private GameObject tutor_ui;

        public float camera_minX;
        public float camera_maxX;
        public float camera_minY;

        private DDSystem ddSystem;

        /// <summary>
        /// Keeps Update idle until StatrTutor has run, so the chest's state before this step begins
        /// is not acted on.
        /// </summary>
        private bool isStartTutor;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public void StatrTutor()
        {
            CameraCtrl camCtrl = Camera.main.GetComponent<CameraCtrl>();
            camCtrl.cam_min_x = camera_minX;
            camCtrl.cam_max_x = camera_maxX;
            camCtrl.cam_min_y = camera_minY;

            StartCoroutine(ShowOpenChestTutor());

            isStartTutor = true;
        }

        IEnumerator ShowOpenChestTutor()
        {
            yield return new WaitForSeconds(1f);

            // Destroys every TutorUI under the UI manager, which includes tips left by the
            // previous step.
            TutorUI[] tutor_uis = UIMgr.Instance.GetComponentsInChildren<TutorUI>();
            foreach (var tutor_ui in tutor_uis)
            {
                Destroy(tutor_ui.gameObject);
            }
            yield return new WaitForSeconds(1f);

            tutor_ui = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            tutor_ui.transform.SetParent(UIMgr.Instance.otherUICanvas);
            tutor_ui.transform.localScale = new Vector3(1, 1, 1);
            tutor_ui.transform.localPosition = new Vector3(-56f, 250f);
            // The open-chest text is paired with the PickUp key and joystick bindings.
            tutor_ui.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.PickUp), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.PickUp),
                                                        UITextCtrl.Instance.open_chest_str[GameSettingMgr.singleton.language]);
        }

        void Update()
        {
            if(!isStartTutor)
            {
                return;
            }
            // IsCanInteraction turning false is taken as the chest having been opened; the
            // isOpenChest check keeps this from firing on every later frame.
            if(!isOpenChest && !chest.IsCanInteraction())
            {
                isOpenChest = true;
                StartCoroutine(ShowTutor());
            }
        }

        IEnumerator ShowTutor()
        {
            yield return new WaitForSeconds(2f);
            // Shrinks the existing tip to the 0.8 scale of the new tips and replaces its text with
            // the TAB binding, so it needs ShowOpenChestTutor to have created tutor_ui first.
            tutor_ui.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            tutor_ui.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.TAB), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.TAB),
                                                        UITextCtrl.Instance.show_status_str[GameSettingMgr.singleton.language]);

            GameObject preItem_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            preItem_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            preItem_tip.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            // Previous and next page tips sit side by side at y 180 (x -290 and 126) with the
            // discard tip below at y 110; the PreItem and NextItem bindings are labelled as page
            // controls here.
            preItem_tip.transform.localPosition = new Vector3(-290f, 180f);
            preItem_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.PreItem), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.PreItem),
                                                        UITextCtrl.Instance.prev_page_str[GameSettingMgr.singleton.language]);

            GameObject nextItem_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            nextItem_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            nextItem_tip.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            nextItem_tip.transform.localPosition = new Vector3(126f, 180f);
            nextItem_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.NextItem), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.NextItem),
                                                        UITextCtrl.Instance.next_page_str[GameSettingMgr.singleton.language]);

            GameObject discard_item_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            discard_item_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            discard_item_tip.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            discard_item_tip.transform.localPosition = new Vector3(-56f, 110f);
            discard_item_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.DiscardItem), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.DiscardItem),
                                                        UITextCtrl.Instance.discard_item_str[GameSettingMgr.singleton.language]);
        }
    }
}
