/*
 * Runs a boss stage on each client, from the intro to the reward. On a loaded profile where the
 * chest already dropped, the boss is treated as dead and only the pedestal is placed; otherwise
 * the controller waits until every client has loaded. It then plays an intro that ignores input,
 * pans the camera toward the first boss and opens a skip prompt and the boss painting. Update
 * watches boss_list and calls bossDie once, which drops a gold chest, unlocks items and grants an
 * achievement. Skipping goes through an RPC and SkipStartAnim. RestoreState cuts the intro short
 * after a state restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex
{
    public class BossStageCtrl : MonoBehaviour, Observer, IStateSaveable
    {
        /// <summary>
        /// Landing spot for the gold chest after the boss dies. The pedestal goes 2.5 units right
        /// of it and 0.5 units up.
        /// </summary>
        public Transform born_gold_chest_pos;
        public GameObject gold_chest_prefab;

        private DDSystem ddSystem;
        /// <summary>
        /// Camera speed captured when the intro moves the camera, and restored by recoverInput and
        /// RestoreState. It stays 0 if the camera was never moved, and RestoreState checks for
        /// that.
        /// </summary>
        private float old_cam_speed;
        public float cam_move_speed = 11;
        /// <summary>
        /// Update moves the first live boss to index 0. bossDie, beginCamCtrl and
        /// UnlockBossAchievement all read boss_list[0].
        /// </summary>
        public List<Monster> boss_list;
        public BossType boss_type;
        /// <summary>
        /// One-shot latch so bossDie runs once. ChanegBoss clears it, and a loaded profile with a
        /// dropped chest sets it from the start.
        /// </summary>
        private bool isBossDie;
        public bool isNeed_boss_enter_InputCtrl = false;
        public Vector3 cam_boss_offset;
        /// <summary>
        /// Seconds after the intro starts before each boss's StartAnim is called.
        /// </summary>
        public float can_show_boss_start_anim_timer;
        /// <summary>
        /// Further seconds, counted after StartAnim, before the boss painting starts. It is never
        /// shorter than 0.7 s in effect.
        /// </summary>
        public float can_show_boss_painting_timer;
        public float cam_reset_timer; // 将镜头位置返回到英雄的时间
        public bool isNeedMoveCamera = true;
        /// <summary>
        /// Seconds recoverInput waits before giving input back to the game. SkipStartAnim lowers it
        /// to 0.5.
        /// </summary>
        public float recover_input_timer;
        public float boss_discover_timer;	// boss发现玩家后会放一个动画，当这个时间为0时则不放
        /// <summary>
        /// Seconds of ignored input in the intro before the skip tip appears and EXIT starts being
        /// listened for.
        /// </summary>
        public float can_skip_anim_timer;
        private BossStageUI bossStageUI;

        public bool isNeed_boss_die_InputCtrl = false;
        public float boss_die_recover_input_timer;
        /// <summary>
        /// Delay both before the chest drops and before the achievement is granted.
        /// </summary>
        public float born_gold_chest_timer;
        [SerializeField]
        private PedestalForBoss pedestalForBoss;
        /// <summary>
        /// Network chest created by BornChestOnStart. It is parked away from the stage until
        /// bornGoldChest drops it.
        /// </summary>
        private GameObject chest_obj;

        /// <summary>
        /// Handles are kept so that RestoreState can stop these coroutines by reference.
        /// SkipStartAnim stops them by name instead.
        /// </summary>
        private Coroutine beginCamCtrlCoroutine;
        private Coroutine OverCamCtrlCoroutine;

        /// <summary>
        /// Ensures this client sends the skip RPC only once.
        /// </summary>
        private bool isHadSkip = false;
        private bool isEndPainting = false;
        private bool isReturnUnlock;

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.bossStageCtrl = this;
            bossStageUI = GetComponent<BossStageUI>();

            // Resuming a stage whose boss already dropped its chest: no intro runs, bossDie never
            // fires, and the pedestal is snapped beside the existing chest.
            if (GameSettingMgr.singleton.isLoadProfile && ddSystem.profileMgr.isHadDropChest)
            {
                isBossDie = true;
                StartCoroutine(DelayBornPedestal());

                if (boss_type == BossType.Goblin_Fort)
                {
                    var boxCollider = GameObject.Find("wall_left")?.GetComponent<BoxCollider2D>();
                    if (boxCollider != null)
                    {
                        // Shifts the left wall's collider 100 units left and lets the camera go
                        // down to x = -100.
                        boxCollider.offset = new Vector2(-100, 0);
                        DDSystem.Instance.camCtrl.cam_min_x = -100;
                    }
                }
            }
            else
            {
                float boss_delay_timer = 0;
                OffLineDataMgr.singleton.SaveData();
                // When a profile is being loaded, the boss intro waits 1 s before starting;
                // otherwise it starts with no delay.
                if (GameSettingMgr.singleton.isLoadProfile) // 怪物生成的延迟时间
                {
                    boss_delay_timer = 1;
                }
                StartCoroutine(BossStartDelay(boss_delay_timer));


                // Only the master client creates the chest, because it is a network object created
                // through InstantiateMasterObject.
                if (PhotonNetwork.IsMasterClient)
                {
                    StartCoroutine(BornChestOnStartDelay());
                }
            }
        }

        protected virtual void OnEnable()
        {
            ND.LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        protected virtual void OnDisable()
        {
            ND.LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        IEnumerator BossStartDelay(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // Polls every 0.1 s until every client has loaded the scene. If that never happens,
            // the intro never starts.
            while (true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            if (isNeed_boss_enter_InputCtrl)
            {
                // Both coroutines are started by string name so that StopCoroutine with the same
                // name in SkipStartAnim can stop them. Unity's string overload only stops
                // coroutines started that way.
                beginCamCtrlCoroutine = StartCoroutine("beginCamCtrl");
                OverCamCtrlCoroutine = StartCoroutine("OverCamCtrl");
            }

            yield return new WaitForSeconds(0.3f);
            ddSystem.stageCtrl.PlayBossBGM();
        }

        IEnumerator DelayBornPedestal()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.1f);
                // break only leaves the foreach. The while keeps running for the component's
                // lifetime, snapping the pedestal 2.5 right and 0.5 up from any object whose name
                // contains "goldChest" every 0.1 s.
                foreach (Chest chest in FindObjectsOfType<Chest>())
                {
                    if (chest.name.Contains("goldChest"))
                    {
                        Vector3 chestPos = chest.transform.position + new Vector3(2.5f, 0.5f, 0);

                        if (pedestalForBoss != null)
                        {
                            pedestalForBoss.transform.position = chestPos;
                        }
                        break;
                    }
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Boss death is not checked after game over, nor before all clients have loaded.
            if (GameSettingMgr.singleton.isGameOver)
            {
                return;
            }
            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }
            if (!isBossDie)
            {
                // A null entry, a missing view or an inactive view counts as not dead yet and
                // stops the scan, as does the first live boss. Only a list whose entries are all
                // active and dead sets the latch. An empty list leaves the flag true, so bossDie
                // runs on the first eligible frame.
                bool isBossAllDie = true;
                Monster priorityBoss = null;
                foreach (Monster boss in boss_list)
                {
                    if (null != boss && null != boss.photonView && boss.photonView.isActived)
                    {
                        if (boss.IsAlive)
                        {
                            isBossAllDie = false;
                            priorityBoss = boss;
                            break;
                        }
                    }
                    else
                    {
                        isBossAllDie = false;
                        break;
                    }
                }
                // Moves the first live boss to the front, for example [A dead, B alive, C] becomes
                // [B, A, C], so later code aiming at boss_list[0] targets a living boss.
                if (priorityBoss != null)
                {
                    boss_list.Remove(priorityBoss);
                    boss_list.Insert(0, priorityBoss);
                }
                if (isBossAllDie)
                {
                    isBossDie = true;
                    bossDie();
                }
            }
        }


        /// <summary>
        /// Swaps in a new set of bosses and re-arms death detection, so this list can trigger
        /// bossDie again.
        /// </summary>
        public void ChanegBoss(List<Monster> boss)
        {
            Debug.LogWarning("ChanegBoss");
            boss_list = boss;
            isBossDie = false;
        }

        IEnumerator beginCamCtrl()
        {
            // IGNORE is set before the 0.8 s wait and again after it, so any layer set during the
            // wait is overwritten.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            yield return new WaitForSeconds(0.8f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

            bossStageUI.HideBossStatusUI();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (isNeedMoveCamera)
            {
                Hero playerHero = ddSystem.GetLocalPlayer();
                try
                {
                    // The camera offset is the vector from the stage entry to the first boss plus
                    // cam_boss_offset. For example, a boss at (20, 0) with the entry at (0, 0) and
                    // an offset of (0, 2) gives (20, 2). If the entry lookup throws, the local
                    // hero's position is used instead.
                    DDSystem.MainCamera.GetComponent<CameraCtrl>().follow_offset = boss_list[0].transform.position - ddSystem.stageCtrl.cur_stage.entry_way.transform.position + cam_boss_offset;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    DDSystem.MainCamera.GetComponent<CameraCtrl>().follow_offset = boss_list[0].transform.position - playerHero.transform.position + cam_boss_offset;
                }
                // The camera speed is saved before being overridden, so recoverInput or
                // RestoreState can put it back.
                old_cam_speed = DDSystem.MainCamera.GetComponent<CameraCtrl>().cam_move_speed;
                DDSystem.MainCamera.GetComponent<CameraCtrl>().cam_move_speed = cam_move_speed;
            }
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            // 在画展结束前给出跳过提示
            yield return new WaitForSeconds(can_skip_anim_timer);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            InputListeningSub.GetInstance().addObserver(this);
            bossStageUI.ShowTips();
            yield return new WaitForSeconds(1f);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
        }

        /// <summary>
        /// Only the release of the EXIT key acts, and only once. The RPC runs RpcSkipBossAnim on
        /// every client through ddSystem's view. obEvent.obj is cast to InputListeningData, and the
        /// cast throws for any other type.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.ButtomReleased)
            {
                if (isHadSkip == true)
                {
                    return;
                }
                if (((InputListeningData)obEvent.obj).input_key == InputController.KeyType.EXIT)
                {
                    ddSystem.photonView.RPC("RpcSkipBossAnim", RpcTarget.All);
                    isHadSkip = true;
                }
            }
        }

        /// <summary>
        /// Called both on skip and on destroy, so the subscription made in beginCamCtrl does not
        /// outlive the intro or the object.
        /// </summary>
        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Started by PaintingEnd only when boss_discover_timer &gt; 0. After that delay it sets
        /// input to IGNORE and plays each boss's discover animation.
        /// </summary>
        IEnumerator bossDiscover()
        {
            yield return new WaitForSeconds(boss_discover_timer);
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            foreach (Monster boss in boss_list)
            {
                boss.GetComponent<MonsterAnim>().discover();
            }
        }

        /// <summary>
        /// Intro timeline. For example, with a start-anim timer of 1, a painting timer of 3 and a
        /// reset timer of 2: StartAnim runs at 1 s, the painting starts at 4 s and the camera
        /// offset resets at 6 s. A painting timer under 0.7 makes the first wait finish at once.
        /// </summary>
        IEnumerator OverCamCtrl()
        {
            yield return new WaitForSeconds(can_show_boss_start_anim_timer);
            foreach (Monster boss in boss_list)
            {
                // Every entry in boss_list must carry a BossAI. The base StartAnim sets every hero
                // to idle.
                boss.GetComponent<BossAI>().StartAnim();
            }

            yield return new WaitForSeconds(can_show_boss_painting_timer - 0.7f);
            yield return new WaitForSeconds(0.7f);
            bossStageUI.StartBossPainting();
            if (isNeedMoveCamera)
            {
                yield return new WaitForSeconds(cam_reset_timer);
                DDSystem.MainCamera.GetComponent<CameraCtrl>().follow_offset = Vector3.zero;
            }
        }

        /// <summary>
        /// Restores the camera speed and GAME input after recover_input_timer. Two seconds later it
        /// forces GAME again only if the layer was left at Listener or IGNORE, so other layers such
        /// as menus are kept.
        /// </summary>
        IEnumerator recoverInput()
        {
            yield return new WaitForSeconds(recover_input_timer);
            if (isNeedMoveCamera)
            {
                DDSystem.MainCamera.GetComponent<CameraCtrl>().cam_move_speed = old_cam_speed;
            }
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;

            yield return new WaitForSeconds(2);
            if (ddSystem.inputCtrl.inputLayer == InputController.InputLayer.Listener || ddSystem.inputCtrl.inputLayer == InputController.InputLayer.IGNORE)
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            }
        }

        public bool IsEndPainting
        {
            get { return isEndPainting; }
        }
        [OPS.Obfuscator.Attribute.DoNotRename]
        public void PaintingEnd()
        {
            StartCoroutine(recoverInput());
            if (boss_discover_timer > 0)
            {
                StartCoroutine(bossDiscover());
            }

            foreach (Monster boss in boss_list)
            {
                boss.GetComponent<BossAI>().PaintingEnd();
            }
            isEndPainting = true;
        }

        /// <summary>
        /// Freezes player input for the death sequence. It waits a frame plus 0.5 s, caches the
        /// current layer, sets IGNORE and idles live heroes, then waits
        /// boss_die_recover_input_timer. On game over it switches to OverMenu unless PauseMenu is
        /// open; otherwise it restores the cached layer and saves the profile with a kill recorded.
        /// </summary>
        IEnumerator bossDieRecoverInput()
        {
            yield return null;
            yield return new WaitForSeconds(0.5f);
            var inputLayerCache = ddSystem.inputCtrl.inputLayer;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

            foreach (Hero hero in ddSystem.heros)
            {
                if (hero != null && hero.IsAlive)
                {
                    hero.ToIdleState();
                }
            }
            yield return new WaitForSeconds(boss_die_recover_input_timer);

            if (GameSettingMgr.singleton.isGameOver)
            {
                if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.PauseMenu)
                {
                    ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
                }
            }
            else
            {

                ddSystem.inputCtrl.inputLayer = inputLayerCache;
                ddSystem.profileMgr.IsKillMonster = true;
                ddSystem.profileMgr.SaveProfile(true);
            }
            DDSystem.MainCamera.GetComponent<CameraCtrl>().follow_offset = Vector3.zero;

            // Three frames pass after the camera reset before heroes become attackable again.
            // Shadow colliders are re-enabled for every non-null hero, dead or alive.
            yield return null;
            yield return null;
            yield return null;

            foreach (Hero hero in ddSystem.heros)
            {
                if (hero != null && hero.IsAlive)
                {
                    hero.SetIsCanBeAttacked(true);
                }

                if (hero != null)
                {
                    hero.ShadowCollider.enabled = true;
                }
            }
        }

        IEnumerator bornGoldChest()
        {
            // Creates the chest here if it was not created at start.
            if (chest_obj == null)
            {
                BornChestOnStart();
            }

            yield return new WaitForSeconds(born_gold_chest_timer);

            // Only the master drops the chest and the pedestal, using RpcFallToGround.
            if (PhotonNetwork.IsMasterClient)
            {
                Vector3 chestPos = born_gold_chest_pos.position;
                chest_obj.GetComponent<Chest>().RpcFallToGround(chestPos);

                // Uses the same 2.5 right and 0.5 up pedestal offset as DelayBornPedestal, so both
                // paths place the pedestal identically.
                Vector3 pedestalPos = chestPos + new Vector3(2.5f, 0.5f, 0);
                if (pedestalForBoss != null)
                {
                    pedestalForBoss.RpcFallToGround(pedestalPos);
                }
            }

            yield return new WaitForSeconds(1f);

            // One second after the drop, each remaining boss's items are unlocked.
            foreach (Monster boss in boss_list)
            {
                if (boss != null)
                {
                    boss.ItemUnLock();
                }
            }
        }

        /// <summary>
        /// On the master only, spawns the chest directly at born_gold_chest_pos and sets its
        /// position again two seconds later.
        /// </summary>
        IEnumerator BornGoldChestLoadProfile()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                GameObject goldChest_obj = PunGameLobbyCtrl.InstantiateMasterObject(gold_chest_prefab.name, born_gold_chest_pos.position, Quaternion.identity, 0);
                goldChest_obj.transform.position = born_gold_chest_pos.position;
                yield return new WaitForSeconds(2);
                goldChest_obj.transform.position = born_gold_chest_pos.position;

            }
        }

        void bossDie()
        {
            Debug.LogWarning("bossDie");
            // Camera focus, hero locking, chest drop and input recovery happen only when
            // isNeed_boss_die_InputCtrl is set. Hiding the UI, the unlock animation and the
            // achievement happen in every case.
            if (isNeed_boss_die_InputCtrl)
            {
                Hero playerHero = ddSystem.GetLocalPlayer();
                // The camera offset is the vector from the local hero to the first boss plus
                // cam_boss_offset.
                DDSystem.MainCamera.GetComponent<CameraCtrl>().follow_offset = boss_list[0].transform.position - playerHero.transform.position + cam_boss_offset;
                foreach (Hero hero in ddSystem.heros)
                {
                    if (hero != null && hero.IsAlive)
                    {
                        hero.GetComponent<Animator>().Play("idle", 0, 0f);
                        hero.SetIsCanBeAttacked(false);
                        // Heroes cannot be attacked for the recovery time plus 2 s. With a
                        // recovery timer of 3, for example, the lock lasts 5 s.
                        hero.CanBeAtackedLockTimer = boss_die_recover_input_timer + 2f;
                    }
                }

                StartCoroutine(bossDieRecoverInput());
                StartCoroutine(bornGoldChest());
            }
            bossStageUI.HideBossUI();
            StartCoroutine(DelayShowAnim());
            StartCoroutine(UnlockBossAchievement());
        }

        /// <summary>
        /// Gathers every boss's unlock lists. Bosses whose entity was already unlocked get their
        /// items unlocked again with no animation. A newly unlocked entity is recorded with its
        /// items, and only then does the animation play after 1 s, showing the combined lists of
        /// all bosses.
        /// </summary>
        private IEnumerator DelayShowAnim()
        {
            if (isReturnUnlock)
            {
                yield break;
            }

            List<Props> unLockPropsList = new List<Props>();
            List<Equipment> unLockEquipList = new List<Equipment>();
            bool hadUnLcoked = false;
            bool isCanNextStep = true;
            foreach (var monster in boss_list)
            {
                if (monster == null)
                {
                    continue;
                }

                if (monster.unLockPropsList != null && monster.unLockPropsList.Count > 0)
                {
                    unLockPropsList.AddRange(monster.unLockPropsList);
                }

                if (monster.unLockEquipList != null && monster.unLockEquipList.Count > 0)
                {
                    unLockEquipList.AddRange(monster.unLockEquipList);
                }

                // This condition holds whenever at least one of the two lists is non-empty.
                if ((monster.unLockPropsList.Count == 0 && monster.unLockEquipList.Count != 0) || (monster.unLockPropsList.Count != 0 && monster.unLockEquipList.Count == 0) || (monster.unLockPropsList.Count != 0 && monster.unLockEquipList.Count != 0))
                {
                    // A boss named "Goblin_King", for example, counts as already unlocked if any
                    // Goblin entity is. "Goblin_Fortress_ChineseNewYear" is checked under its own
                    // monsterData.Name.
                    if (!monster.name.Equals("Goblin_Fortress_ChineseNewYear") && monster.name.Contains("Goblin"))
                    {
                        hadUnLcoked = ddSystem.gameDataMgr.GetIsHadUnLockContainsEntity("Goblin");
                    }
                    else
                    {
                        hadUnLcoked = ddSystem.gameDataMgr.GetIsHadUnLockEntity(monster.monsterData.Name);
                    }
                    if (hadUnLcoked)
                    {
                        if (monster.unLockPropsList.Count > 0 || monster.unLockEquipList.Count > 0)
                        {
                            ddSystem.propsMgr.UnLockProps(monster.unLockPropsList);
                            ddSystem.equipMgr.UnLockEquipAndSave(monster.unLockEquipList);
                        }
                    }
                    else
                    {
                        isCanNextStep = false;
                        ddSystem.gameDataMgr.UnLockEntity(monster.monsterData.Name);
                        ddSystem.propsMgr.UnLockProps(monster.unLockPropsList);
                        ddSystem.equipMgr.UnLockEquipAndSave(monster.unLockEquipList);
                    }
                }
            }

            if (isCanNextStep)
            {
                yield break;
            }

            yield return new WaitForSeconds(1f);
            // The animation object is placed 10 units further along z than the camera's local
            // position.
            if (unLockPropsList.Count > 0 || unLockEquipList.Count > 0)
            {
                GameObject unlockAnim = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UnlockAnim"));
                Vector3 tmpPos = DDSystem.MainCamera.transform.localPosition;
                tmpPos.z += 10f;
                unlockAnim.transform.localPosition = tmpPos;
                unlockAnim.GetComponent<UnLockItemEvent>().Show(unLockPropsList, unLockEquipList);
                unlockAnim.GetComponent<Animator>().Play("unlock");
            }
        }

        /// <summary>
        /// On the master, waits 1 s, then polls every 1 s until all clients have loaded, waits
        /// another 2 s, and only then creates the chest.
        /// </summary>
        IEnumerator BornChestOnStartDelay()
        {
            yield return new WaitForSeconds(1f);
            while (true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(2f);
            BornChestOnStart();
        }

        void BornChestOnStart()
        {
            if (gold_chest_prefab != null)
            {
                // The chest is created at (1000, 1000) and stays there until bornGoldChest drops
                // it. IsNeedSave is set on it.
                chest_obj = PunGameLobbyCtrl.InstantiateMasterObject((gold_chest_prefab).name, new Vector3(1000f, 1000f, 0), Quaternion.identity, 0);
                chest_obj.transform.position = new Vector3(1000f, 1000f, 0);
                Debug.Log("Boss Born Chest");
                Chest chest = chest_obj.GetComponent<Chest>();
                if (chest != null)
                {
                    chest.IsNeedSave = true;
                }
            }
        }

        /// <summary>
        /// After born_gold_chest_timer, grants achievements according to boss_list[0]'s AI type.
        /// Checks run in order and the first match wins; since is also matches derived types, an
        /// earlier base-type branch would take precedence. Some types grant two or three
        /// achievements, and the Bull only grants one when it is not the spring festival variant.
        /// </summary>
        IEnumerator UnlockBossAchievement()
        {
            yield return new WaitForSeconds(born_gold_chest_timer);

            BossAI boss = boss_list[0].GetComponent<BossAI>();
            if (boss is GoblinKing_AI)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.King_Slayer);
            }
            else if (boss is AI_Boss_GoblinFortress || boss is AI_Boss_GoblinFortress_NewYear)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Siege);
            }
            else if (boss is AI_Boss_Slime_King)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Grume_EVERYWHERE);
            }
            else if (boss is AI_Boss_The_Puppy)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Crisis_of_Dinosaur);
            }
            else if (boss is AI_Boss_DevilSpider)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Spider_Killer);
            }
            else if (boss is AI_Boss_Big_Head)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Gardener);
            }
            else if (boss is AI_Boss_MoleShark)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Beware_of_sharks);
            }
            else if (boss is AI_Boss_Great_Golem)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.As_firm_as_a_rock);
            }
            else if (boss is AI_Boss_Cyclops || boss is AI_Boss_Cyclops_ChristmasParty)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Leader_of_the_fools);
            }
            else if (boss is AI_Boss_DeathLord)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.The_Conquerer_of_Death);
            }
            else if (boss is AI_Boss_DeathLord_II_P2)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Asura);
            }
            else if (boss is AI_Boss_Bloody_Yaksha)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Cursed_kanata);
            }
            else if (boss is AI_Boss_Crazy_Yaksha)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Ghost_from_the_east);
            }
            else if (boss is AI_Boss_Death_Dragon)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Dragon_Slayer);
            }
            else if (boss is AI_Boss_GhostGeneral)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Silver_Conquerer);
            }
            else if (boss is AI_Boss_Beettarius_C || boss is AI_Boss_Beettarius_D)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Nightmare_Crasher);
            }
            else if (boss is AI_Boss_DemonLord_Final)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.The_Regicides);
            }
            else if (boss is AI_Boss_EvilEarl_P3)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.The_Regicides);
                ddSystem.achievementMgr.GainAchievement(AchievementType.Uncover_inside_story);
            }
            else if (boss is AI_Boss_EvilHunter_P2)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.The_Regicides);
                ddSystem.achievementMgr.GainAchievement(AchievementType.Victory_over_self);
                ddSystem.achievementMgr.GainAchievement(AchievementType.Uncover_inside_story);
            }
            else if (boss is AI_Boss_DeathSpiritFinal_MainBody)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.The_Terminator);
            }
            else if (boss is AI_Boss_FishGuard)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Fish_Guard);
            }
            else if (boss is AI_Boss_FishPrincess || boss is AI_Boss_FishPet)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.FishPrincess);
            }
            else if (boss is AI_Boss_WoodKnight)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Wood_Knight);
            }
            else if (boss is AI_Boss_Red_Dragon)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Red_Dragon);
            }
            else if (boss is AI_Boss_Ice_Cyclops)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.IceCyclops);
            }
            else if (boss is AI_Boss_Ancient_Trolls)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.RockReal);
            }
            else if (boss is AI_Boss_Asura)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Samurai_Asura);
            }
            else if(boss is AI_Boss_PigKing)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.PigKing);
            }
            else if(boss is AI_Boss_PigKingRed)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.PigKingRed);
            }
            else if(boss is AI_Boss_RuinKing)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.RuinKing);
            }
            else if(boss is AI_Boss_Lilith)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Lilith);
            }
            else if(boss is AI_Boss_God)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.God);
            }
            else if(boss is AI_Boss_IceElement)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.IceElement);
            }
            else if(boss is AI_Boss_Rollingmon)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Rollingmon);
            }
            else if(boss is AI_Boss_Bull)
            {
                if (!((AI_Boss_Bull)boss).isChineseSpringFestivalBull)
                {
                    ddSystem.achievementMgr.GainAchievement(AchievementType.FireHoof);
                }
            }
            else if(boss is AI_Boss_GoblinFort)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Goblinzilla);
            }
            else if (boss is AI_Boss_Hideyoshi)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Hideyoshi);
            }
        }

        /// <summary>
        /// Resets the skip confirm count and unsubscribes from input, so a destroyed controller is
        /// never notified.
        /// </summary>
        private void OnDestroy()
        {
            ddSystem.ResetSkipConfirmNum();
            ClearSelfFromSub();
        }

        public void SkipStartAnim()
        {
            // Any recoverInput started after this returns input after only 0.5 s.
            recover_input_timer = 0.5f;

            bossStageUI.StopBossPainting();
            // Stops the intro by name, matching how BossStartDelay started it. The painting is
            // stopped for each boss, the camera offset is reset and the input subscription is
            // dropped.
            StopCoroutine("beginCamCtrl");
            StopCoroutine("OverCamCtrl");

            foreach (Monster boss in boss_list)
            {
                boss.GetComponent<BossAI>().StopPainting();
            }

            if (isNeedMoveCamera)
            {
                DDSystem.MainCamera.GetComponent<CameraCtrl>().follow_offset = Vector3.zero;
            }

            ClearSelfFromSub();
        }
        public void SetSaveState(TorritroStateObject saveDict)
        {
            // Only the identifying path and key are saved. This controller keeps no stage progress
            // in the save.
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(this.GetRootObject())));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {

        }
        /// <summary>
        /// After a restore, disables the intro. The begin handle stays non-null once the intro has
        /// started, even after it finishes, so any later restore also runs the skip steps, restores
        /// a captured camera speed and turns off further camera moves.
        /// </summary>
        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            isNeed_boss_enter_InputCtrl = false;
            if (beginCamCtrlCoroutine != null)
            {
                StopCoroutine(beginCamCtrlCoroutine);
                isHadSkip = true;
                SkipStartAnim();
                if (isNeedMoveCamera && old_cam_speed > 0)
                {
                    DDSystem.MainCamera.GetComponent<CameraCtrl>().cam_move_speed = old_cam_speed;
                }
                isNeedMoveCamera = false;
            }
            if (OverCamCtrlCoroutine != null)
            {
                StopCoroutine(OverCamCtrlCoroutine);
            }
        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}
