/*
 * Plays the scripted end of chapter 2's tutorial and then loads the first real stage. StatrTutor
 * clamps the camera, starts the Anim coroutine, keeps the stage object across loads, resumes the
 * game and forces heroes attackable. From then on, Update pins input to the IGNORE layer every
 * frame. Anim waits until every client has loaded, walks the heroes in, triggers the trap and
 * emote bubbles, and walks two monsters in with dialogue. It then fades out, detaches the heroes
 * from the stage, clears their souls and sends OnEventAnimEnd to all clients, which counts
 * finished clients and starts the delayed scene load.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class Chapter2_TutorPart4 : MonoBehaviourPun
    {
        private DDSystem ddSystem;
        public GameObject trap_cape;
        public Monster monster_1;
        public Monster monster_2;
        /// <summary>
        /// Dialog text per game language, looked up with the current language at the moment each
        /// monster speaks.
        /// </summary>
        public DictionaryOfGameLanguageAndString monster1_dialog;
        public DictionaryOfGameLanguageAndString monster2_dialog;
        public GameObject question_tip_prefab;
        public GameObject astonish_tip_prefab;

        public float camera_minX;
        public float camera_maxX;
        public float camera_minY;

        private bool isStartTutor;
        /// <summary>
        /// Counts OnEventAnimEnd calls received by this client; in online play it is compared with
        /// the room's player count.
        /// </summary>
        private int anim_end_num;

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

            StartCoroutine(Anim());

            // DontDestroyOnLoad keeps the object named stage alive across the level load started
            // at the end of the sequence.
            DontDestroyOnLoad(GameObject.Find("stage"));
            isStartTutor = true;
            UIMgr.Instance.pauseMenu.ResumeGame();

            for(int index = 0; index < ddSystem.heros.Count; index++)
            {
                // Forces every hero back to attackable, unlike the earlier step that marked them
                // as not attackable.
                ddSystem.heros[index].SetCanBeAttacked_Force();
            }
        }

        [PunRPC]
        protected void OnEventAnimEnd()
        {
            // In local multiplayer every call starts the load at once; online, the load waits
            // until calls from as many clients as the room holds have arrived. Example: with 3
            // players the first two calls only raise the count to 1 and 2, and the third reaches 3
            // and starts the load.
            anim_end_num++;
            if(GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                StartCoroutine(DelaySceneChange());
                return;
            }
            
            if(anim_end_num >= PhotonNetwork.CurrentRoom.PlayerCount)
            {
                // The position limit is set to 60 only on the online path; the local branch above
                // returns without setting it.
                ddSystem.PositionMaxXValue = 60;
                StartCoroutine(DelaySceneChange());
            }
        }

        IEnumerator DelaySceneChange()
        {
            // After half a second PhotonNetwork.LoadLevel loads the stage named by the scene
            // changer.
            yield return new WaitForSeconds(0.5f);
            PhotonNetwork.LoadLevel(UIMgr.Instance.sceneChange.startStageName);
        }

        void Update()
        {
            if(!isStartTutor)
            {
                return;
            }
            // Written every frame after StatrTutor, so input stays on the IGNORE layer for as long
            // as this object lives, whatever else sets it in between.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
        }

        IEnumerator Anim()
        {
            yield return new WaitForSeconds(0.05f);
            // Polls every 0.1 seconds until stageCtrl reports that all clients finished loading,
            // so the cutscene does not start before any of them is ready.
            while(true)
            {
                if(ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            UIMgr.Instance.gameUI.Hide();

            CameraEffectCtrl camEffectCtrl = Camera.main.GetComponent<CameraEffectCtrl>();
            camEffectCtrl.FadeInCamera(3f);

            yield return new WaitForSeconds(2f);
            
            foreach(Hero hero in ddSystem.heros)
            {
                hero.GetComponent<Animator>().CrossFade("move", 0.04f);
            }
            float timer = 0f;
            // For 4.5 seconds only heroes this client owns get offset_x 3 each frame; the others
            // only receive the move animation from this client.
            while(timer <= 4.5f)
            {
                timer += Time.deltaTime;

                foreach(Hero hero in ddSystem.heros)
                {
                    if(hero.IsOwner)
                    {
                        hero.moveHandler.offset_x = 3f;
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            foreach(Hero hero in ddSystem.heros)
            {
                hero.ToIdleState();
                GameObject question_tip_obj = GameObject.Instantiate(question_tip_prefab);
                GameObjectProcessor.ChangeObjectSortingLayer(question_tip_obj, "Effect");
                // Stripping "(Clone)" makes the instance name equal the prefab name, which is how
                // transform.Find(question_tip_prefab.name) locates it below to destroy it.
                question_tip_obj.transform.name = question_tip_obj.transform.name.Replace("(Clone)", "");
                question_tip_obj.transform.parent = hero.tip;
                question_tip_obj.transform.localPosition = Vector3.zero;
                question_tip_obj.GetComponent<Animator>().Play("dialogBox_appear");
            }
            yield return new WaitForSeconds(0.5f);

            // Half a second after the question bubbles the trap plays its activate animation, and
            // half a second later the bubbles are swapped for astonish bubbles.
            trap_cape.GetComponent<Animator>().CrossFade("activate", 0.1f);
            yield return new WaitForSeconds(0.5f);

            foreach (Hero hero in ddSystem.heros)
            {
                hero.ToIdleState();
                Destroy(hero.tip.transform.Find(question_tip_prefab.name).gameObject);
                GameObject astonish_tip_obj = GameObject.Instantiate(astonish_tip_prefab);
                GameObjectProcessor.ChangeObjectSortingLayer(astonish_tip_obj, "Effect");
                astonish_tip_obj.transform.name = astonish_tip_obj.transform.name.Replace("(Clone)", "");
                astonish_tip_obj.transform.parent = hero.tip;
                astonish_tip_obj.transform.localPosition = Vector3.zero;
                astonish_tip_obj.GetComponent<Animator>().Play("dialogBox_appear");
            }
            yield return new WaitForSeconds(0.5f);

            // The loop body runs four times, with 0.5 second waits after the first three; in each
            // pass an owned hero turns when Random.Range(0, 100), an int from 0 to 99, exceeds 50,
            // a 49 in 100 chance.
            int turn_timer = 0;
            while(true)
            {
                foreach(Hero hero in ddSystem.heros)
                {
                    if(!hero.IsOwner)
                    {
                        continue;
                    }
                    if(Random.Range(0, 100) > 50)
                    {
                        hero.moveHandler.needTurn = true;
                    }
                }
                
                if(++turn_timer > 3)
                {
                    break;
                }

                yield return new WaitForSeconds(0.5f);
            }
            yield return new WaitForSeconds(0.5f);

            foreach(Hero hero in ddSystem.heros)
            {
                Destroy(hero.tip.transform.Find(astonish_tip_prefab.name).gameObject);
                // After the random turning every hero is set to direction 1 before the monsters
                // arrive.
                hero.changeDir(1);
            }

            float monster_move_timer = 0f;
            bool isHadTalk_1 = false;
            bool isHadTalk_2 = false;
            monster_1.GetComponent<MonsterAnim>().move();
            monster_2.GetComponent<MonsterAnim>().move();
            // Both monsters slide left at 1.2 units per second for 5 seconds, about 6 units in
            // all. Monster 1 speaks from 1.2 seconds, and at 4.5 seconds it stops so monster 2 can
            // speak.
            while(monster_move_timer < 5f)
            {
                monster_move_timer += Time.deltaTime;
                Vector3 transform_pos = monster_1.transform.localPosition;
                transform_pos.x -= 1.2f * Time.deltaTime;
                monster_1.transform.localPosition = transform_pos;

                transform_pos = monster_2.transform.localPosition;
                transform_pos.x -= 1.2f * Time.deltaTime;
                monster_2.transform.localPosition = transform_pos;

                if(!isHadTalk_1 && monster_move_timer >= 1.2f)
                {
                    isHadTalk_1 = true;
                    monster_1.Talking(monster1_dialog[GameSettingMgr.singleton.language], true, false, false);
                }
                if(!isHadTalk_2 && monster_move_timer >= 4.5f)
                {
                    monster_1.EndTalking();
                    isHadTalk_2 = true;
                    monster_2.Talking(monster2_dialog[GameSettingMgr.singleton.language], true, false, false);
                }
                yield return new WaitForEndOfFrame();
            }
            monster_1.GetComponent<MonsterAnim>().idle();
            monster_2.GetComponent<MonsterAnim>().idle();
            yield return new WaitForSeconds(2f);
            camEffectCtrl.FadeOutCamera(3f);
            yield return new WaitForSeconds(1.5f);

            // The stage object kept by DontDestroyOnLoad is renamed TutorStage and has its
            // sunlight child switched off if present. It is then moved to (100, 100, 0) before
            // stageCtrl destroys the old stage objects.
            GameObject stage_obj = GameObject.Find("stage");
            Transform sunlight_transform = stage_obj.transform.Find("sunlight");
            if(sunlight_transform != null)
            {
                sunlight_transform.gameObject.SetActive(false);
            }
            stage_obj.transform.name = "TutorStage";

            foreach(var hero in ddSystem.heros)
            {
                // Heroes are reparented under the system object before the stage is removed, and
                // each hero's soul count is brought to zero by adding its negative.
                hero.transform.parent = ddSystem.transform;
                BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(hero.NetId);
                int souls = bagSystem.GetSoul();
                bagSystem.AddSoul(-souls);
            }

            stage_obj.transform.position = new Vector3(100f, 100f, 0f);

            // One frame passes after moving the stage before DestroyOldStageObj, then 1.5 seconds
            // more before the loaded-scene flag is reset and the end RPC goes out.
            yield return new WaitForEndOfFrame();
            ddSystem.stageCtrl.DestroyOldStageObj();
            yield return new WaitForSeconds(0.5f);
            yield return new WaitForSeconds(1f);

            ddSystem.stageCtrl.ResetEveryClientsLoadSceneOverTag();
            // RpcTarget.All includes the sender, so each client's own call is counted in its
            // anim_end_num too.
            this.photonView.RPC("OnEventAnimEnd", RpcTarget.All);
            ddSystem.gameDataMgr.SetFirstTime();
            ddSystem.achievementMgr.GainAchievement(AchievementType.Lost_in_The_Castle);
        }
    }
}
