/*
 * Runs a PVP stage scene from loading through to the start of play. Awake binds the scene's stage
 * to the stage controller. Start blocks input, saves the profile, records the scene name and
 * launches DelayRecoverInput, then reports the scene as loaded: after half a second for local
 * play, or through the network for online play. DelayRecoverInput keeps only the child node for
 * the chosen mode, waits for heroes, bags and the network view, reads the mode parameters, places
 * the heroes, freezes monster AI and asks the master client to count ready players. Once
 * RpcCountPlayerNum has counted everyone, RpcUnCover lifts the loading cover and StartGameAnim
 * plays the intro, starts the mode and hands input back to the game.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class PVPStageCtrl : MonoBehaviour
    {
        private DDSystem ddSystem;
        /// <summary>
        /// The parameter source, found under the kept mode node in DelayRecoverInput. It is null
        /// until then.
        /// </summary>
        [System.NonSerialized]
        public PVP_InitPara_Ctrl initParaCtrl;
        /// <summary>
        /// Set to true in RpcUnCover, once the cover starts to lift.
        /// </summary>
        [System.NonSerialized]
        public bool isCanResetParam = false;
        /// <summary>
        /// Paired by index with used_game_mode_things_list: entry i gives the name of the node kept
        /// when mode i is selected.
        /// </summary>
        public List<GameMode> used_game_mode_list;
        [HideInInspector]
        public List<Transform> used_game_mode_things_list;
        /// <summary>
        /// Ready-player count kept on the master. Online play adds one per RPC call; local play
        /// jumps straight to the configured player number.
        /// </summary>
        private int readyPlayerNum;
        /// <summary>
        /// The child of stage/entity/pvp kept for this match. NodeEnabled sets it, and it is read
        /// right after.
        /// </summary>
        [System.NonSerialized]
        public Transform modeTrans;

        void Awake()
        {
            // Both lookups expect scene objects named "system" and "stage" to exist when Awake
            // runs.
            GameObject system_obj = GameObject.Find("system");
            ddSystem = system_obj.GetComponent<DDSystem>();

            GameStage cur_stage = GameObject.Find("stage").GetComponent<GameStage>();
            ddSystem.stageCtrl.setCurrentStage(cur_stage);
            UITextCtrl.Instance.GetComponent<UIChangeLanguageCtrl>().SpawnUIInGameObj();
        }


        void Start()
        {

            // Awake normally sets ddSystem; this lookup runs only if it did not.
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            UIMgr.Instance.sceneChange.Default();
            // Input stays ignored until the end of StartGameAnim.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

            ddSystem.profileMgr.SaveProfile(false);

            ddSystem.profileMgr.StageName = SceneManager.GetActiveScene().name;

            // StartCoroutine runs DelayRecoverInput synchronously up to its first yield, so
            // NodeEnabled has already set modeTrans when this call returns.
            StartCoroutine(DelayRecoverInput());
            Camera.main.orthographicSize = 8;

            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.loading_scene_str[GameSettingMgr.singleton.language], Color.yellow);
            // Local games simulate every client loading after a short delay. Online games report
            // this one client and leave the rest to the network.
            if(GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                StartCoroutine(DelayLoadSceneOverOnLocalPlay());
            }
            else
            {
                ddSystem.stageCtrl.OneClientLoadSceneOver();
            }
      
        }

        private IEnumerator DelayLoadSceneOverOnLocalPlay()
        {
            yield return new WaitForSeconds(0.5f);
            ddSystem.stageCtrl.EveryClientsLoadSceneOver();
        }

        private IEnumerator DelayRecoverInput()
        {
            UIMgr.Instance.sceneChange.Default();

            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }

            // Must run before modeTrans is read on the next line, because it sets modeTrans.
            NodeEnabled();

            PossibleChoiceObject possibleObj = modeTrans.GetComponentInChildren<PossibleChoiceObject>();
            // If the kept node contains a choice object, parameters are read only after it has
            // finished and made its selection.
            while (possibleObj != null && !possibleObj.IsComplete)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();

            while (true)
            {
                // The loop ends only when the hero and bag counts both reach the configured player
                // number and the network view reports active.
                bool isJobComplete = true;

                // 检测角色是否创建完毕
                if (ddSystem.heros.Count < GameSettingMgr.singleton.player_num
                    || ddSystem.bagMgr.GetBagLsitCount < GameSettingMgr.singleton.player_num)
                {
                    isJobComplete = false;
                }

                // 防止连接瞬间的卡带行为
                if (ddSystem.photonView.isActived && isJobComplete)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            // 取参数
            if (possibleObj == null)
            {
                // Without a choice object, the first PVP_InitPara_Ctrl under the mode node is
                // used. With one, the last matching object in the selected list wins, and the node
                // search below is the fallback.
                initParaCtrl = modeTrans.GetComponentInChildren<PVP_InitPara_Ctrl>();
            }
            else
            {
                foreach (GameObject o in possibleObj.SelectedObject.obj_list)
                {
                    if (o != null && o.GetComponent<PVP_InitPara_Ctrl>() != null)
                    {
                        initParaCtrl = o.GetComponent<PVP_InitPara_Ctrl>();
                    }
                }
            }

            if (initParaCtrl == null)
            {
                initParaCtrl = modeTrans.GetComponentInChildren<PVP_InitPara_Ctrl>();
            }

            var positionDataMgr = this.GetComponent<PVP_PositionDataMgr>();

            // Parameters are pushed into the position manager on this object before the PVP
            // manager initialises the mode.
            initParaCtrl.InitPara(positionDataMgr);


            // 初始化参数
            ddSystem.pvpMgr.InitMode();

            // Two frame waits separate mode initialisation from clearing all bags.
            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            ddSystem.bagMgr.ClearAllBag(false);

            Vector3 cam_pos = Camera.main.transform.position;
            Debug.LogWarning(initParaCtrl);

            Vector3 pos = this.ddSystem.pvpMgr.pvpMode.positionDataMgr.GetCameraPosition(0);
            cam_pos.x = pos.x;
            cam_pos.y = pos.y;

            UIMgr.Instance.gameUI.Show();
            UIMgr.Instance.tipBoxMgr.HideAll();
            UIMgr.Instance.bossUICtrl.HideBossStatus();

            // Waits for the mode to finish handing out initial equipment before heroes are placed.
            while (true)
            {
                if (ddSystem.pvpMgr.pvpMode.IsGetEquipOver())
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();

            for (int i = 0; i < ddSystem.heros.Count; ++i)
            {
                Hero h = ddSystem.heros[i];
                // Each hero is moved to the spawn point for its PlayerIndex.
                ddSystem.pvpMgr.pvpMode.positionDataMgr.SetPlayerBornTransfrom(h, h.PlayerIndex);

                // A curHP of 0 means the hero keeps its own HP.
                if(initParaCtrl.curHP != 0)
                {
                    h.propertiesInspector.CurrentHp = initParaCtrl.curHP;
                }

                Outline move_target_outline = h.transform.Find("noumenon").gameObject.AddComponent<Outline>();
                // The outline colour comes from the loop index, so the order of ddSystem.heros
                // decides each hero's colour.
                move_target_outline.color = (Outline.OutlineColorType)i;
                move_target_outline.owner_photonview = h.photonView;
                move_target_outline.isCharacter = true;

                // Position sync stays off during the intro and is turned back on at the end of
                // StartGameAnim.
                h.IsSyncPos = false;
            }

            // Monsters stay frozen during the intro and are resumed 3.2 seconds after the mode
            // starts.
            MonsterAICtrl(true);

            // Each client sends this to the master once its own setup is finished.
            ddSystem.photonView.RPC("RpcPVPCountPlayerNum", Photon.Pun.RpcTarget.MasterClient);
        }

        /// <summary>
        /// Master only. In local play all players count as ready at once. Online, each call counts
        /// one client: with player_num 2, the second call sends RpcPVPUnCover to everyone. Other
        /// game types leave the count unchanged.
        /// </summary>
        public void RpcCountPlayerNum()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                readyPlayerNum = GameSettingMgr.singleton.player_num;
            }
            else if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                ++readyPlayerNum;
            }

            if (readyPlayerNum >= GameSettingMgr.singleton.player_num)
            {
                ddSystem.photonView.RPC("RpcPVPUnCover", Photon.Pun.RpcTarget.All);
            }
        }

        /// <summary>
        /// Timeline: the cover lifts after 0.8 seconds, and the intro starts 0.6 seconds after
        /// that.
        /// </summary>
        public IEnumerator RpcUnCover()
        {
            yield return new WaitForSeconds(0.8f);

            isCanResetParam = true;

            UIMgr.Instance.sceneChange.UnCover();
            if (GameSettingMgr.singleton.isTest)
            {
                UIMgr.Instance.sceneChange.SetTipsStr("", Color.yellow);
            }



            yield return new WaitForSeconds(0.6f);

            StartCoroutine(StartGameAnim());
        }

        private IEnumerator StartGameAnim()
        {

            yield return new WaitForEndOfFrame();
            ddSystem.camCtrl.StartPVPModeCameraMove(false);

            yield return new WaitForSeconds(3.0f);

            Vector3 offset_pos = Vector3.zero;

            // For the Wolf status, head tips and HP bars are shifted by (0.5, 0.5).
            if (ddSystem.pvpMgr.pvpMode is PVPSpecialStatusMode)
            {
                if (((PVPSpecialStatusMode)ddSystem.pvpMgr.pvpMode).GetStatusType() == PVPSpecialStatusMode.StatusType.Wolf)
                {
                    offset_pos = new Vector3(0.5f, 0.5f, 0.0f);
                }
            }




            // A snapshot of the hero list is iterated because the loop yields across many frames.
            List<Hero> cpy_heros = new List<Hero>();

            foreach (Hero h in ddSystem.heros)
            {
                cpy_heros.Add(h);
            }

            foreach (Hero h in cpy_heros)
            {
                HeadTips.PlayerNum pn = (HeadTips.PlayerNum)h.PlayerIndex;

                GameObject head_tip = (GameObject)Instantiate(Resources.Load("UI/UI_head_tips"));
                // Any existing head tip is replaced. The "(Clone)" suffix is removed so a later
                // Find("head_tips") matches the new object.
                Transform found = h.tip.Find("head_tips");
                if (found != null)
                {
                    Destroy(found.gameObject);
                }

                head_tip.transform.parent = h.tip;
                head_tip.transform.name = head_tip.transform.name.Replace("(Clone)", "");
                // Reparenting keeps the world transform, so the local scale is restored from the
                // prefab.
                head_tip.transform.localScale = ((GameObject)Resources.Load("UI/UI_head_tips")).transform.localScale;

                head_tip.transform.localPosition = new Vector3(0, 2, 0) + offset_pos;
 
                HeadTips headTips = head_tip.GetComponent<HeadTips>();

                Vector3 turn_scale = head_tip.transform.localScale;
                Vector3 normal_scale = head_tip.transform.localScale;
                // turn_scale mirrors the tip on x for heroes facing the other way.
                turn_scale.x = -1;

                headTips.normal_vec = normal_scale;
                headTips.turn_vec = turn_scale;
                headTips.SetTips(pn, h.transform);
                yield return new WaitForEndOfFrame();

                float move_timer;

                move_timer = 0.3f;
                while (move_timer > 0)
                {
                    move_timer -= Time.deltaTime;
                    if (move_timer <= 0)
                    {
                        move_timer = 0;
                    }

                    // Drop-in animation: when move_timer is just under 0.3, cos is about 1 and y
                    // is about 0.43. When move_timer reaches 0, cos(π/2) is 0 and y returns to 2.
                    float y = 2 - Mathf.Cos((1 - move_timer / 0.3f) * Mathf.PI * 0.5f) * 1.57f;
                    head_tip.transform.localPosition = new Vector3(0, y, 0) + offset_pos;
                    yield return new WaitForEndOfFrame();
                }

                move_timer = 0.3f;
                while (move_timer > 0)
                {
                    move_timer -= Time.deltaTime;
                    if (move_timer <= 0)
                    {
                        move_timer = 0;
                    }
                    // Pulse animation: scale starts at 1, peaks at 1.5 when move_timer is 0.15,
                    // and ends back at 1.
                    float scale = (1 + Mathf.Sin(move_timer / 0.3f * Mathf.PI) * 0.5f);
                    headTips.normal_vec = new Vector3(scale, scale, 1);
                    headTips.turn_vec = new Vector3(-scale, scale, 1);
                    yield return new WaitForEndOfFrame();
                }

                // Restores the exact scales saved before the pulse.
                headTips.normal_vec = normal_scale;
                headTips.turn_vec = turn_scale;

                yield return new WaitForSeconds(0.1f);
            }

            foreach(Hero h in ddSystem.heros)
            {
                // HP bars are added only after every head tip has played its animation.
                h.AddHpBar(offset_pos);
            }

            yield return new WaitForSeconds(0.1f);
            ddSystem.camCtrl.StartPVPModeCameraMove(true);
            yield return new WaitForSeconds(0.5f);
            // The mode starts after the second camera move has had half a second to run.
            ddSystem.pvpMgr.StartPVPMode();

            yield return new WaitForSeconds(3.2f);
            MonsterAICtrl(false);
            foreach (Hero h in ddSystem.heros)
            {
                h.IsSyncPos = true;
            }
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
        }

        /// <summary>
        /// Covers monsters on both the monster layer and the other layer. Stopping passes
        /// int.MaxValue; resuming passes 0.
        /// </summary>
        public void MonsterAICtrl(bool isStop)
        {
            List<MonsterAI> monster_list = new List<MonsterAI>();
            monster_list.AddRange(ddSystem.stageCtrl.cur_stage.monster_layer.GetComponentsInChildren<MonsterAI>());
            monster_list.AddRange(ddSystem.stageCtrl.cur_stage.other_layer.GetComponentsInChildren<MonsterAI>());
 
            foreach(MonsterAI ma in  monster_list)
            {
                if(isStop)
                    ma.stopAI(int.MaxValue); // 用大数代替
                else
                    ma.resumeAI(0);
            }
        }

        void NodeEnabled()
        {
            // Falls back to the first entry's node name when the selected mode is not in
            // used_game_mode_list.
            string obj_name = used_game_mode_things_list[0].name;

            for (int i = 0; i < used_game_mode_list.Count; ++i)
            {
                if(used_game_mode_list[i] == GameSettingMgr.singleton.gameMode)
                {
                    obj_name = used_game_mode_things_list[i].name;
                    break;
                }
            }

            Transform entity_trans = GameObject.Find("stage/entity/pvp").transform;
            // Every child of stage/entity/pvp with a different name is hidden and deleted after i
            // + 3 seconds. modeTrans starts as the first child and is replaced by the match, so if
            // no child matches it stays the first child.
            for (int i = 0; i < entity_trans.childCount; ++i)
            {
                Transform child_trans = entity_trans.GetChild(i);
                if (null == modeTrans)
                {
                    modeTrans = child_trans;
                }
                if (child_trans.name != obj_name)
                {
                    StartCoroutine(DeleteNode(child_trans, i + 3));
                }
                else
                {
                    modeTrans = child_trans;
                }
            }
        }

        /// <summary>
        /// Maps a PVP mode to a node name. Any other mode is logged as an error and gets an empty
        /// string.
        /// </summary>
        public string GetNodeName(GameMode m)
        {
            switch (m)
            {
                case GameMode.PVP_Butcher:
                    return "butcher";
                case GameMode.PVP_Wealthy:
                    return "wealthy";
                case GameMode.PVP_Survival:
                    return "survival";
                case GameMode.PVP_ActiveProps:
                    return "activeProps";
                case GameMode.PVP_SameWeapon:
                    return "sameWeapon";
                case GameMode.PVP_SpecialStatus:
                    return "specialStatus";
                default:
                    Debug.LogError(m);
                    break;
            }
            return "";
        }

        private IEnumerator DeleteNode(Transform trans, float delayTime)
        {
            // Moves the node far out of view right away, since deletion happens later.
            trans.localPosition = new Vector3(500, 500, 0);

            // The list is captured before the loop detaches these objects, so they can still be
            // found and destroyed after they leave the node.
            Photon.Pun.PhotonView[] remove_obj_list = trans.GetComponentsInChildren<Photon.Pun.PhotonView>(true);
            foreach (Photon.Pun.PhotonView obj in trans.GetComponentsInChildren<Photon.Pun.PhotonView>(true))
            {
                Component obj_com = obj;
                Entity e = obj_com.GetComponent<Entity>();
                if (null != e)
                {
                    // Entities being detached get a ResetSyncPosTimer of 30.
                    e.ResetSyncPosTimer = 30;
                }

                obj_com.transform.parent = null;
            }

            {
                PossibleChoiceObject pco = trans.GetComponentInChildren<PossibleChoiceObject>();
                if (null != pco)
                {
                    // Stops any pending choice initialisation inside a node that is being deleted.
                    pco.StopInit();
                }
            }

            yield return new WaitForSeconds(delayTime);

            // Destroys the detached objects that still exist after the delay, then the node
            // itself.
            foreach (Photon.Pun.PhotonView o in remove_obj_list)
            {
                if (null != o)
                {
                    Destroy(o.gameObject);
                }
            }
            Destroy(trans.gameObject);
        }
    }
}
