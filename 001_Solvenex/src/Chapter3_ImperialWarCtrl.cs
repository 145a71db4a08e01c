/*
 * Plays a scripted cutscene, then sends all players to the statistics screen. Start caches the
 * animators, marks every actor as a chapter entity, registers the stage and reports that the scene
 * has loaded. StartAnim waits until every client has loaded, then runs a fixed timeline: the NPC
 * group's run, alternating dialog, a knockback of the group, and the boss lines. It then destroys
 * the stage list and broadcasts OnEventAnimEnd. Each client counts those RPCs, and once the count
 * reaches the player number it waits a second and requests the scene change; local multiplayer
 * does this on the first call.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class Chapter3_ImperialWarCtrl : MonoBehaviourPun
    {
        public Creature evil_earl;
        public Transform beettariusC;
        public Transform beettariusD;
        public PaladinNpc npc_leader;
        public List<PaladinNpc> npc_list;
        public PaladinNpc defeated_leader;
        public Creature monster_1;
        public List<DictionaryOfGameLanguageAndString> leaderDialog_list;
        public List<DictionaryOfGameLanguageAndString> evilEarlDialog_list;
        public DictionaryOfGameLanguageAndString leader_rush_dialog;
        public DictionaryOfGameLanguageAndString leader_beDefeated_dialog;
        public DictionaryOfGameLanguageAndString evilEarl_last_dialog;
        public DictionaryOfGameLanguageAndString monster_1_dialog;
        public GameObject astonish_tip_prefab;

        private Animator evil_earl_animator;
        private Animator beettariusC_animator;
        private Animator beettariusD_animator;
        private Animator npc_leader_animator;
        private Animator defeated_leader_animator;
        private List<Animator> npc_animator_list;

        private DDSystem ddSystem;
        private Chapter3_Camera chapter3_cam;
        /// <summary>
        /// Counts the OnEventAnimEnd calls this client has received; each client's StartAnim sends
        /// one to all clients.
        /// </summary>
        private int anim_end_num;

        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            chapter3_cam = Camera.main.GetComponent<Chapter3_Camera>();
            // Damage numbers are hidden for the cutscene and shown again in DelaySceneChange.
            ddSystem.damageValueMgr.gameObject.SetActive(false);

            evil_earl_animator = evil_earl.GetComponent<Animator>();
            beettariusC_animator = beettariusC.GetComponent<Animator>();
            beettariusD_animator = beettariusD.GetComponent<Animator>();
            npc_leader_animator = npc_leader.GetComponent<Animator>();
            defeated_leader_animator = defeated_leader.GetComponent<Animator>();

            GameStage currentStage = GameObject.Find("stage").GetComponent<GameStage>();
            ddSystem.stageCtrl.setCurrentStage(currentStage);
            currentStage.stopUpdate = true;
            npc_animator_list = new List<Animator>();
            npc_leader.entity.IsChapterEntity = true;
            evil_earl.IsChapterEntity = true;
            beettariusC.GetComponent<Entity>().IsChapterEntity = true;
            beettariusD.GetComponent<Entity>().IsChapterEntity = true;
            monster_1.IsChapterEntity = true;
            defeated_leader.entity.IsChapterEntity = true;
            for (int i = 0; i < npc_list.Count; i++)
            {
                npc_list[i].entity.IsChapterEntity = true;
                npc_animator_list.Add(npc_list[i].GetComponent<Animator>());
            }
            // Cleared before the poll starts, so a flag left from the previous scene cannot end it at once.
            ddSystem.stageCtrl.ResetEveryClientsLoadSceneOverTag();
            this.StartCoroutine(StartAnim());
            // The stage object survives the coming scene load. StartAnim later moves it, renames
            // it and asks stageCtrl to destroy the stage list.
            GameObject.DontDestroyOnLoad(currentStage.gameObject);

            // In non-online play the all-loaded flag is set directly after 0.5 seconds; online,
            // only this client's own load is reported here.
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                StartCoroutine(DelayLoadSceneOverOnLocalPlay());
            }
            else
                ddSystem.stageCtrl.OneClientLoadSceneOver();
        }

        private IEnumerator DelayLoadSceneOverOnLocalPlay()
        {
            yield return new WaitForSeconds(0.5f);
            GameObject.Find("system").GetComponent<DDSystem>().stageCtrl.EveryClientsLoadSceneOver();
        }

        [PunRPC]
        protected void OnEventAnimEnd()
        {
            anim_end_num++;
            // Local multiplayer changes scene on the first call without checking the count.
            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                StartCoroutine(DelaySceneChange());
                return;
            }
            // With player_num 3, for example, the third RPC starts the change.
            if (anim_end_num >= GameSettingMgr.singleton.player_num)
            {
                StartCoroutine(DelaySceneChange());
            }
        }

        private IEnumerator DelaySceneChange()
        {
            yield return new WaitForSeconds(1f);
            ddSystem.damageValueMgr.gameObject.SetActive(true);
            // Every client that reached the count makes this call.
            UIMgr.Instance.sceneChange.ChangeSceneOnServer(SceneChange.LoadScene.StatisticsUI);
        }

        IEnumerator StartAnim()
        {
            // Polls every 0.1 seconds with no timeout, so the cutscene does not start until the
            // flag is set.
            while (true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                    break;
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForEndOfFrame();

            UIMgr.Instance.sceneChange.Default();

            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.first_round_over_str[GameSettingMgr.singleton.language], Color.white);
            yield return new WaitForSeconds(2.5f);
            UIMgr.Instance.sceneChange.Empty();
            yield return new WaitForSeconds(0.3f);

            ddSystem.audioMgr.StopBkgMusic();
            ddSystem.audioMgr.playBkgMusic(AudioCategory.bossBGM_nightmareGuard.ToString());
            npc_leader_animator.CrossFade("run", 0.1f);
            foreach (var anim in npc_animator_list)
            {
                anim.CrossFade("run", 0.1f);
            }
            // Frame-driven move at 3 units per second for about 4.5 seconds, about 13.5 units of
            // local x. The looping run sound is requested every frame and stopped after the loop.
            var move_timer = 0.0f;
            while (move_timer <= 4.5f)
            {
                move_timer += Time.deltaTime;
                var tar_vec = npc_leader.transform.localPosition;
                tar_vec.x += 3 * Time.deltaTime;
                npc_leader.transform.localPosition = tar_vec;
                foreach (var npc in npc_list)
                {
                    var tar_npc = npc.transform;
                    var npc_vec = tar_npc.localPosition;
                    npc_vec.x += 3 * Time.deltaTime;
                    tar_npc.localPosition = npc_vec;
                }
                ddSystem.audioMgr.playSoundEffect(AudioCategory.character_run.ToString(), true, false, true);
                yield return new WaitForEndOfFrame();
            }
            ddSystem.audioMgr.stopSoundEffect(AudioCategory.character_run.ToString());
            npc_leader_animator.CrossFade("idle", 0.2f);
            foreach (var anim in npc_animator_list)
            {
                anim.CrossFade("idle", 0.2f);
            }
            yield return new WaitForSeconds(1.5f);
            // Leader and earl lines alternate by index, so evilEarlDialog_list needs at least as
            // many entries as leaderDialog_list.
            for (int dialog_index = 0; dialog_index < leaderDialog_list.Count; dialog_index++)
            {
                npc_leader.Talking(leaderDialog_list[dialog_index][GameSettingMgr.singleton.language], true, false);
                // Waits in 0.5-second steps until the box reports the text has finished, then
                // holds one second before closing it.
                while (!npc_leader.dialogBox.isTalkingEnd)
                {
                    yield return new WaitForSeconds(0.5f);
                }
                yield return new WaitForSeconds(1f);
                npc_leader.EndTalking();

                evil_earl.Talking(evilEarlDialog_list[dialog_index][GameSettingMgr.singleton.language], true, false);
                while (!evil_earl.dialogBox.isTalkingEnd)
                {
                    yield return new WaitForSeconds(0.5f);
                }
                yield return new WaitForSeconds(1f);
                evil_earl.EndTalking();
            }

            npc_leader.Talking(leader_rush_dialog[GameSettingMgr.singleton.language], true, false);
            yield return new WaitForSeconds(1.5f);
            npc_leader_animator.CrossFade("itemActivate", 0.1f);
            yield return new WaitForSeconds(0.5f);

            // Runs alongside the charge below: the earl attacks at 0.5 seconds and the beetles are
            // born at 1.5 seconds.
            this.StartCoroutine(BornBeetrius());
            npc_leader_animator.CrossFade("run", 0.1f);
            foreach (var anim in npc_animator_list)
            {
                anim.CrossFade("run", 0.1f);
            }
            // 2 units per second for about 2 seconds, so about 4 units of local x.
            var run_timer = 0.0f;
            while (run_timer <= 2.0f)
            {
                run_timer += Time.deltaTime;
                var tar_vec = npc_leader.transform.localPosition;
                tar_vec.x += 2 * Time.deltaTime;
                npc_leader.transform.localPosition = tar_vec;
                foreach (var npc in npc_list)
                {
                    var tar_npc = npc.transform;
                    var npc_vec = tar_npc.localPosition;
                    npc_vec.x += 2 * Time.deltaTime;
                    tar_npc.localPosition = npc_vec;
                }
                yield return new WaitForEndOfFrame();
            }
            npc_leader_animator.CrossFade("idle", 0.2f);
            foreach (var anim in npc_animator_list)
            {
                anim.CrossFade("idle", 0.2f);
            }
            // The defeated leader takes the running leader's spot, and the running leader is then
            // moved far away to (1000, 1000).
            defeated_leader.transform.localPosition = npc_leader.transform.localPosition;
            // All these HardValueHandle calls share the same arguments except the vector's y,
            // which is 0.1, 0 or -0.1.
            defeated_leader.HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1f, 0f, 0f),
                1f,
                10,
                0.8f);
            npc_leader.transform.localPosition = new Vector3(1000, 1000, 0);
            chapter3_cam.MoveCamera(-3f, 1f);
            // npc_list needs at least eight entries. They are hit in three waves 0.1 seconds
            // apart: indices 0, 1, 2 and 5, then 3 and 4, then 6 and 7.
            npc_list[0].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, 0.1f, 0),
                1f,
                10,
                0.8f);
            npc_list[1].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, 0f, 0),
                1f,
                10,
                0.8f);
            npc_list[2].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, -0.1f, 0),
                1f,
                10,
                0.8f);
            npc_list[5].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, 0f, 0),
                1f,
                10,
                0.8f);
            yield return new WaitForSeconds(0.1f);
            npc_list[3].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, 0f, 0),
                1f,
                10,
                0.8f);
            npc_list[4].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, -0.1f, 0),
                1f,
                10,
                0.8f);
            yield return new WaitForSeconds(0.1f);
            npc_list[6].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, 0f, 0),
                1f,
                10,
                0.8f);
            npc_list[7].HardValueHandle(
                10,
                -0.2f,
                new Vector3(-1, 0f, 0),
                1f,
                10,
                0.8f);
            yield return new WaitForSeconds(2f);
            defeated_leader.Talking(leader_beDefeated_dialog[GameSettingMgr.singleton.language], true, false);
            yield return new WaitForSeconds(4f);
            defeated_leader.EndTalking();
            defeated_leader.entity.changeDir(-1);
            defeated_leader_animator.CrossFade("run", 0.1f);
            // Reuses move_timer: after changeDir(-1) the defeated leader runs left at 4 units per
            // second for about 2 seconds.
            move_timer = 0.0f;
            while (move_timer <= 2.0f)
            {
                move_timer += Time.deltaTime;
                var tar_vec = defeated_leader.transform.localPosition;
                tar_vec.x += -4 * Time.deltaTime;
                defeated_leader.transform.localPosition = tar_vec;
                yield return new WaitForEndOfFrame();
            }

            chapter3_cam.MoveCamera(3f, 2f);
            yield return new WaitForSeconds(2f);
            evil_earl.Talking(evilEarl_last_dialog[GameSettingMgr.singleton.language], true, false);
            yield return new WaitForSeconds(3f);
            evil_earl.EndTalking();
            beettariusC_animator.CrossFade("attack1", 0.1f);
            beettariusD_animator.CrossFade("attack1", 0.1f);
            monster_1.Talking(monster_1_dialog[GameSettingMgr.singleton.language], true, false);
            yield return new WaitForSeconds(1f);
            monster_1.EndTalking();
            chapter3_cam.AnimEnd();
            yield return new WaitForSeconds(2.5f);

            // Moving the stage to y 200 and renaming it means a later Find("stage") no longer
            // returns it.
            var currentStage = GameObject.Find("stage");
            if (currentStage != null)
            {
                currentStage.transform.position = new Vector3(0, 200, 0);
                currentStage.name = "stage_2_delete";
            }
            ddSystem.stageCtrl.DestroyStageListObj();
            // Every client broadcasts this, so each client receives one call per player that
            // finished the cutscene.
            photonView.RPC("OnEventAnimEnd", RpcTarget.All);
        }

        /// <summary>
        /// The earl attacks first. The beetles then start their born state, and one frame later
        /// they are placed at x 15.
        /// </summary>
        private IEnumerator BornBeetrius()
        {
            yield return new WaitForSeconds(0.5f);
            evil_earl_animator.CrossFade("attack0", 0.1f);
            yield return new WaitForSeconds(1f);
            beettariusC_animator.Play("born");
            beettariusD_animator.Play("born");
            yield return new WaitForEndOfFrame();
            beettariusC.transform.localPosition = new Vector3(15f, 0.5f, -2f);
            beettariusD.transform.localPosition = new Vector3(15f, -1.3f, -2f);
        }

        /// <summary>
        /// Moves the mover toward tar_pos at speed 3 for at most 1.5 seconds, stopping early within
        /// 0.1 units. The y offset is doubled before normalizing and scaled by 0.6 when applied.
        /// For a target 3 right and 1 up, (3,2) normalizes to about (0.83,0.55), times 3 gives
        /// (2.5,1.66), so y moves about 1.0 per second.
        /// </summary>
        private IEnumerator MoveToTarget(Creature mover, Vector3 tar_pos)
        {
            Animator anim = mover.GetComponent<Animator>();
            anim.CrossFade("run", 0.1f);
            var timer = 0.0f;
            while (timer < 1.5f)
            {
                Vector3 unit = tar_pos - mover.transform.position;
                unit.y *= 2;
                // z is dropped so depth differences do not shrink the planar step.
                unit.z = 0;
                unit = unit.normalized * 3;
                Vector3 new_pos = mover.transform.localPosition;
                new_pos.x += unit.x * Time.deltaTime;
                new_pos.y += unit.y * Time.deltaTime * 0.6f;
                mover.transform.localPosition = new_pos;
                if (MyMath.Distance(tar_pos, mover.transform.position) < 0.1f)
                {
                    break;
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            anim.CrossFade("idle", 0.1f);
        }
    }
}
