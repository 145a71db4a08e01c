/*
 * Runs the second tutorial step of chapter 2 in two phases. StatrTutor shows the game UI,
 * subscribes to enemy-killed events and clamps the camera to the inspector bounds. It also marks
 * every hero as not attackable and starts ShowAttackTutor, which after 2 seconds places three
 * key-hint tips for attack, special attack and skill. The first MonsterKilled notification
 * unsubscribes and runs ShowPickUpTutor, which clears existing tips and after 1 second places four
 * item-handling tips. Start must run before StatrTutor, since the loop and both coroutines read
 * the DDSystem found there.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class Chapter2_TutorPart2 : MonoBehaviour, Observer
    {
        /// <summary>
        /// One prefab per game language, indexed by the language enum cast to int, so the list
        /// order must match the enum and hold an entry for every language in use.
        /// </summary>
        public List<GameObject> tutor_prefab;
        /// <summary>
        /// These three bounds are copied into CameraCtrl when StatrTutor runs and stay there until
        /// another step overwrites them.
        /// </summary>
        public float camera_minX;
        public float camera_maxX;
        public float camera_minY;

        public List<GameObject> monster_list;

        private DDSystem ddSystem;

        void Start()
        {
            // Looks up the object named "system" once; if it or its DDSystem is missing, ddSystem
            // stays null and every later method here fails on it.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public void StatrTutor()
        {
            UIMgr.Instance.gameUI.Show();
            // Subscribing here rather than in Start means kills before the tutor begins are not
            // seen; the first kill afterwards reaches onNotify.
            EnemyKilledSub.getSingleton().addObserver(this);
            CameraCtrl camCtrl = Camera.main.GetComponent<CameraCtrl>();
            camCtrl.cam_min_x = camera_minX;
            camCtrl.cam_max_x = camera_maxX;
            camCtrl.cam_min_y = camera_minY;

            int index = 0;
            for(; index < ddSystem.heros.Count; index++)
            {
                Hero hero = ddSystem.heros[index];
                // Each hero gets a 10000 lock timer and is marked not attackable, so the fights in
                // this step run without the heroes being attackable from this point.
                hero.CanBeAtackedLockTimer = 10000f;
                hero.SetIsCanBeAttacked(false);
            }
            for (; index < monster_list.Count; index++)
            {
                monster_list[index].transform.position = new Vector3(100f, 100f, 0f);
            }
            
            StartCoroutine(ShowAttackTutor());
        }

        IEnumerator ShowAttackTutor()
        {
            // Tips appear 2 seconds after StatrTutor and stack at x -56, y 250, 170 and 86 in
            // canvas space.
            yield return new WaitForSeconds(2f);
            GameObject attack_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            // SetParent keeps world position by default, so localScale and localPosition are set
            // right after it to place the tip in the canvas's own space.
            attack_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            attack_tip.transform.localScale = new Vector3(1, 1, 1);
            attack_tip.transform.localPosition = new Vector3(-56f, 250f);
            // Each tip shows both the keyboard and the joystick binding for its action plus the
            // label in the current language, so a rebound key shows up in the tip.
            attack_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.Attack), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.Attack),
                                                        UITextCtrl.Instance.attack_str[GameSettingMgr.singleton.language]);

            GameObject sp_attack_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            sp_attack_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            sp_attack_tip.transform.localScale = new Vector3(1, 1, 1);
            sp_attack_tip.transform.localPosition = new Vector3(-56f, 170f);
            sp_attack_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.SP_ATK), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.SP_ATK),
                                                        UITextCtrl.Instance.special_atk_str[GameSettingMgr.singleton.language]);

            GameObject skill_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            skill_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            skill_tip.transform.localScale = new Vector3(1, 1, 1);
            skill_tip.transform.localPosition = new Vector3(-56f, 86f);
            skill_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.Skill), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.Skill),
                                                        UITextCtrl.Instance.use_skill_str[GameSettingMgr.singleton.language]);
        }

        public void onNotify(ObEvent obEvent)
        {
            // Other event types are ignored and keep the subscription; only MonsterKilled ends it.
            if(obEvent.type == ObEventType.MonsterKilled)
            {
                // Removing the observer before starting the coroutine makes the pick-up phase run
                // at most once, even if several monsters die.
                EnemyKilledSub.getSingleton().removeObserver(this);
                
                StartCoroutine(ShowPickUpTutor());
            }
        }

        void OnDestroy()
        {
            // Also unsubscribes when the object is destroyed before any kill, so the subject is
            // not left holding a destroyed observer.
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }

        IEnumerator ShowPickUpTutor()
        {
            // Collects every TutorUI anywhere under the UI manager, including the three attack
            // tips, and destroys them before the new set appears.
            TutorUI[] tutor_uis = UIMgr.Instance.GetComponentsInChildren<TutorUI>();
            foreach (var tutor_ui in tutor_uis)
            {
                Destroy(tutor_ui.gameObject);
            }
            yield return new WaitForSeconds(1f);

            GameObject pickUp_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            pickUp_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            // This set is drawn at 0.8 scale: pick up and use item stack at y 250 and 180, while
            // previous and next item sit side by side at y 110, at x -290 and x 126.
            pickUp_tip.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            pickUp_tip.transform.localPosition = new Vector3(-56f, 250f);
            pickUp_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.PickUp), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.PickUp),
                                                        UITextCtrl.Instance.pick_str[GameSettingMgr.singleton.language]);
            
            GameObject useItem_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            useItem_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            useItem_tip.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            useItem_tip.transform.localPosition = new Vector3(-56f, 180f);
            useItem_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.UseItem), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.UseItem),
                                                        UITextCtrl.Instance.use_item_str[GameSettingMgr.singleton.language]);

            GameObject preItem_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            preItem_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            preItem_tip.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            preItem_tip.transform.localPosition = new Vector3(-290f, 110f);
            preItem_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.PreItem), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.PreItem),
                                                        UITextCtrl.Instance.prev_item_str[GameSettingMgr.singleton.language]);

            GameObject nextItem_tip = Instantiate(tutor_prefab[(int)GameSettingMgr.singleton.language]);
            nextItem_tip.transform.SetParent(UIMgr.Instance.otherUICanvas);
            nextItem_tip.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            nextItem_tip.transform.localPosition = new Vector3(126f, 110f);
            nextItem_tip.GetComponent<TutorUI>().SetTutor(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.NextItem), 
                                                        ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.NextItem),
                                                        UITextCtrl.Instance.next_item_str[GameSettingMgr.singleton.language]);

        }
    }
}
