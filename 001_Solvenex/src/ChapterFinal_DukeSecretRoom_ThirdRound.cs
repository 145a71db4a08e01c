/*
 * Runs the third-round ending in the final secret room as a networked cutscene. Start freezes
 * input, hides the game UI, takes ownership away from bag items, saves progress and walks each
 * locally owned hero toward the portal. Each walk reports to the master client through
 * OnEventHeroArrived, and once every hero has reported, the master broadcasts OnEventControlAnim
 * so all clients play the AnimTimer timeline. That timeline ends with the heroes collapsing and an
 * OnEventAnimEnd broadcast, which changes scene once enough players have finished.
 * OnEventToNewLevel can cut the timeline short, through alternating Left/Right presses in onNotify
 * or a soul gem breaking in Nightmare mode; ToNewLevelAnimTimer then plays instead and hands
 * control back without a scene change.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class ChapterFinal_DukeSecretRoom_ThirdRound : MonoBehaviourPun, Observer
    {
        public ChapterFinal_DeathNpc npc_death;
        public GameObject portal;
        public GameObject astonish_tip_prefab;
        public List<DictionaryOfGameLanguageAndString> death_dialog;
        public AnimationClip becontrol_anim_clip;
        public AnimationClip normal_anim_clip;
        DDSystem ddSystem;

        /// <summary>
        /// Which arrow press onNotify expects next: UP means either arrow is accepted, RIGHT means
        /// only Right counts, LEFT means only Left counts.
        /// </summary>
        [DoNotRenameAttribute]
        DIR dir = DIR.UP;
        /// <summary>
        /// Counted presses left; OnEventToNewLevel is broadcast once it falls below zero, so 11
        /// alternating presses are needed (10 down to -1).
        /// </summary>
        int awake_times = 10;

        /// <summary>
        /// OnEventAnimEnd calls received on this client, compared against the configured player
        /// count.
        /// </summary>
        int anim_end_num;

        /// <summary>
        /// Arrival reports counted by the master client only.
        /// </summary>
        int arrive_num;

        /// <summary>
        /// Makes OnEventToNewLevel run once even though every qualifying press and every client can
        /// trigger it.
        /// </summary>
        bool isHadStartToNewLevelAnim = false;

        /// <summary>
        /// Weapons dropped during the timeline, each mapped to the hero it came from, so PickupItem
        /// can hand them back; created on first drop.
        /// </summary>
        Dictionary<Item, Hero> item_dict;

        public GameObject tips_obj_prefab;
        GameObject tips_obj;
        public List<DictionaryOfGameLanguageAndString> wakeUp_death_dialog;
        public List<DictionaryOfGameLanguageAndString> wakeUp_hero_dialog;

        /// <summary>
        /// Every client runs this on scene load, but only heroes this client owns are walked, so
        /// each hero sends exactly one arrival report.
        /// </summary>
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if (ddSystem.heros[i].IsOwner == true)
                {
                    // Target near (2, 0.3) with random jitter, landing anywhere in x 1..3 and y
                    // -0.2..0.8 so heroes don't stack.
                    Vector3 pos = new Vector3(2, 0.3f, 0);
                    pos.x = pos.x + UnityEngine.Random.Range(-1f, 1f);
                    pos.y = pos.y + UnityEngine.Random.Range(-0.5f, 0.5f);
                    StartCoroutine(herosToPotar(ddSystem.heros[i].NetId, pos));
                }
            }
            UIMgr.Instance.gameUI.Hide();
            UIMgr.Instance.bloodEdg.Hide();
            UIMgr.Instance.tipBoxMgr.HideAll();
            // Ownership is given back with ChangeAllBagItemOwnerToBagOwner only in
            // ToNewLevelAnimTimer.
            ddSystem.bagMgr.ChangeAllBagItemOwnerToNull();
            GameRoundUpSub.GetInstance().GameRoundUp(3);
            // The seed is taken from the first hero in the list, so this needs at least one hero.
            ddSystem.gameDataMgr.SetEvilHunterAppearanceSeed(
                ddSystem.heros[0].GetComponent<HumanAppearance>().DNA
            );
            
            ddSystem.profileMgr.SaveProfile(false);

            ddSystem.gameDataMgr.SaveData();
            GameDataPersistance.SaveData();

            // Keeps the stage object across the next scene load; AnimTimer later moves it to y
            // 200.
            DontDestroyOnLoad(GameObject.Find("stage"));
        }

        //解锁挑战者盔甲
        private bool UnlockChallengeEquip()
        {
            // Unlocks two armors only during a daily task and only if the golden one is still
            // locked; true tells callers to wait 2 seconds for the unlock animation, and any
            // exception is logged and treated as no unlock.
            try
            {
                if (!DailyTaskMgr.Instance.IsDailyTask) return false;
                if (!ddSystem.equipMgr.IsUnLock("Challenger Golden Armor"))
                {
                    GameObject anim = GameObject.Instantiate(Resources.Load<GameObject>("UnlockAnim"));
                    // Places the animation 10 units further along z than the main camera so it is
                    // in front of the view.
                    Vector3 pos = DDSystem.MainCamera.transform.localPosition;
                    pos.z += 10;
                    anim.transform.localPosition = pos;

                    List<Equipment> equipList = new List<Equipment>();
                    equipList.Add(ddSystem.equipMgr.getEquipmentCloneAndInit("Challenger Armor"));
                    equipList.Add(ddSystem.equipMgr.getEquipmentCloneAndInit("Challenger Golden Armor"));
                    anim.GetComponent<UnLockItemEvent>().Show(null, equipList);
                    anim.GetComponent<Animator>().Play("unlock");
                    ddSystem.equipMgr.UnLockEquipAndSave(equipList);
                    return true;
                }
                else return false;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        //動畫結束（服務器廣播）
        [PunRPC]
        protected void OnEventAnimEnd(bool isCanChangeScene = true)
        {
            // In local multiplayer every call changes scene at once; online, the change waits
            // until calls reach player_num, e.g. 2 of 2.
            anim_end_num++;
            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                StartCoroutine(DelaySceneChange(isCanChangeScene));
                return;
            }
            if (anim_end_num >= GameSettingMgr.singleton.player_num)
            {
                StartCoroutine(DelaySceneChange(isCanChangeScene));
            }
        }

        //英雄落地動畫結束（服務器主機統計）
        [PunRPC]
        protected void OnEventHeroArrived()
        {
            // Only the master counts; the first time arrive_num reaches heros.Count, and on any
            // later report, the whole room is told to start the timeline.
            if (PhotonNetwork.IsMasterClient)
            {
                arrive_num++;
                if (arrive_num < ddSystem.heros.Count) return;
                photonView.RPC("OnEventControlAnim", RpcTarget.All);
            }
        }

        //所有人控制時間軸（服務器廣播）
        [PunRPC]
        protected void OnEventControlAnim()
        {
            // Started by name so ToNewLevelAnimTimer can stop it with StopCoroutine("AnimTimer").
            StartCoroutine("AnimTimer");
        }

        //進入盜賊結局（服務器廣播）
        [PunRPC]
        protected void OnEventToNewLevel()
        {
            UnityEngine.Debug.LogWarning("OnEventToNewLevel");
            if (isHadStartToNewLevelAnim == true) return;
            isHadStartToNewLevelAnim = true;
            StartCoroutine(ToNewLevelAnimTimer());
        }

        //場景切換
        IEnumerator DelaySceneChange(bool isCanChangeScene = true)
        {
            // Soul gems are taken from every hero's bag and destroyed even when no scene change
            // follows.
            foreach (Hero h in ddSystem.heros)
            {
                Item item = ddSystem.bagMgr.GetBagSystem(h.NetId).GetTreasureByType(Props.TreasureCategory.SoulsGem);
                if (item != null)
                {
                    ddSystem.bagMgr.GetBagSystem(h.NetId).RemoveProps((Props)item);
                    item.DestorySelf();
                }
            }
            yield return new WaitForSeconds(1f);
            ddSystem.audioMgr.stopSoundEffect("story_demon_power");

            if (isCanChangeScene)
            {
                // Round 3 goes to the statistics screen, any other round to the ending cutscene.
                if (ddSystem.gameDataMgr.GetGameRound() == 3)
                {
                    UIMgr.Instance.sceneChange.ChangeSceneOnServer(SceneChange.LoadScene.StatisticsUI);
                }
                else
                { UIMgr.Instance.sceneChange.ChangeSceneOnServer(SceneChange.LoadScene.CG_End); }
            }
        }

        //英雄往Potar移動
        IEnumerator herosToPotar(int h_netId, Vector3 h_to_pos)
        {
            // Two frame waits give the heroes time to initialise before their components are used.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame(); //Wait Two Frame for Hero Awake
            UIMgr.Instance.gameUI.Hide();
            UIMgr.Instance.tipBoxMgr.Hide();
            // Polls every 0.1 seconds until the stage controller reports that all clients have
            // loaded this scene.
            while (true) //Wait until all client loaded this scene
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver) break;
                yield return new WaitForSeconds(0.1f);
            }
            Hero h = PhotonView.Find(h_netId).GetComponent<Hero>();
            HeroAnim h_anim = PhotonView.Find(h_netId).GetComponent<HeroAnim>();
            // Raised cap so the walk is not slowed by the normal speed limit; AnimTimer restores
            // it with ResetMaxEstimatespeed.
            h.MaxEstimatespeed = 20;
            h.BroadcastMessage("ToNextStageOver");
            ddSystem.camCtrl.follow_offset = new Vector3(5, 0, 0);
            float timer = 0;
            // The walk gives up after 10 seconds; a hero that never gets within 0.1 of the target
            // then reports arrival anyway.
            while (timer < 10)
            {
                // For the first 3 seconds every hero, not only the owned one, plays the move
                // animation, so remote heroes look like they walk too.
                if (timer < 3)//Other Hero Anim
                {
                    for (int i = 0; i < ddSystem.heros.Count; i++)
                    {
                        ddSystem.heros[i].GetComponent<HeroAnim>().move();
                    }
                }
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                h_anim.move();
                h.changeDir(1);
                // Vertical difference is doubled before normalising, then the step is scaled to
                // length 3. Example: hero at (0,0), target (2,0.3): shift (2,0.6) has length about
                // 2.09, giving offsets about (2.87, 0.86).
                Vector3 shift = h_to_pos - h.transform.position;
                shift.y *= 2;
                shift.z = 0;
                shift = shift.normalized * 3;
                h.moveHandler.offset_x = shift.x;
                h.moveHandler.offset_y = shift.y;
                // Arrival threshold is 0.1 units; after stopping, the hero pauses 0.5 seconds
                // before reporting to the master.
                if (MyMath.Distance(h_to_pos, h.transform.position) < 0.1f)
                {
                    h.ToIdleState();
                    yield return new WaitForSeconds(0.5f);
                    photonView.RPC("OnEventHeroArrived", RpcTarget.MasterClient);
                    yield break;
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            photonView.RPC("OnEventHeroArrived", RpcTarget.MasterClient);
        }

        //時間軸
        IEnumerator AnimTimer()
        {
            yield return new WaitForSeconds(1f);
            portal.GetComponent<Animator>().Play("portalAppear", 0, 0);
            yield return new WaitForSeconds(0.5f);
            foreach (Hero h in ddSystem.heros)
            {
                h.ToIdleState();
                h.ResetMaxEstimatespeed();

                GameObject astonish_Tip = GameObject.Instantiate(astonish_tip_prefab);
                GameObjectProcessor.ChangeObjectSortingLayer(astonish_Tip, "Effect");
                // Stripping "(Clone)" makes the instance's name match the prefab's, which the
                // later tip.transform.Find(astonish_tip_prefab.name) calls rely on.
                astonish_Tip.transform.name = astonish_Tip.transform.name.Replace("(Clone)", "");
                astonish_Tip.transform.parent = h.tip;
                astonish_Tip.transform.localPosition = Vector3.zero;
                astonish_Tip.GetComponent<Animator>().Play("dialogBox_appear");
            }
            yield return new WaitForSeconds(0.5f);
            // Three passes 0.5 seconds apart (turn_timer reaches 3 and breaks), each giving every
            // owned hero an 80% chance to turn.
            int turn_timer = 0;
            while (true)
            {
                foreach (Hero h in ddSystem.heros)
                {
                    if (h.IsOwner == true)
                    {
                        if (UnityEngine.Random.Range(0, 100) < 80)
                            h.moveHandler.needTurn = true;
                    }
                }
                if (++turn_timer > 2) break;
                yield return new WaitForSeconds(0.5f);
            }
            yield return new WaitForSeconds(0.5f);

            foreach (Hero h in ddSystem.heros)
            {
                h.tip.transform.Find(astonish_tip_prefab.name).gameObject.GetComponent<Animator>().CrossFade("dialogBox_disappear", 0.1f);
                h.changeDir(1);
            }
            yield return new WaitForSeconds(3.5f);
            foreach (Hero h in ddSystem.heros)
            {
                h.tip.transform.Find(astonish_tip_prefab.name).gameObject.GetComponent<Animator>().Play("dialogBox_appear", 0, 0);
            }
            yield return new WaitForSeconds(1f);
            foreach (Hero h in ddSystem.heros) //向左走退後
            {
                HeroAnim anim = h.GetComponent<HeroAnim>();
                anim.animator.speed = 0.7f;
                anim.move();
            }
            // Heroes back away left at 0.7 units per second for about 1 second, with the walk
            // animation slowed to match.
            float moveBack_timer = 0;
            while (moveBack_timer <= 1f)
            {
                moveBack_timer += Time.deltaTime;
                foreach (Hero h in ddSystem.heros)
                {
                    Transform trans = h.transform;
                    Vector3 pos = trans.localPosition;
                    pos.x -= 0.7f * Time.deltaTime;
                    trans.localPosition = pos;
                }
                yield return new WaitForEndOfFrame();
            }
            foreach (Hero h in ddSystem.heros)
            {
                h.GetComponent<HeroAnim>().animator.speed = 1;
                h.tip.transform.Find(astonish_tip_prefab.name).gameObject.GetComponent<Animator>().CrossFade("dialogBox_disappear", 0.1f);
                h.ToIdleState();
            }
            yield return new WaitForSeconds(0.5f);

            Hero h1 = ddSystem.heros[0];
            //假死神對話
            int dialog_index = 0;
            // The first three lines are spoken before the attack, so death_dialog needs at least
            // three entries; the rest follow after it.
            while (dialog_index < 3)
            {
                npc_death.Talking(death_dialog[dialog_index][GameSettingMgr.singleton.language]);
                yield return new WaitForSeconds(3.5f);
                npc_death.EndTalking();
                dialog_index++;
            }
            npc_death.GetComponent<Animator>().CrossFade("attack0", 0);
            yield return new WaitForSeconds(4);
            foreach (Hero h in ddSystem.heros)
            {
                h.tip.transform.Find(astonish_tip_prefab.name).gameObject.GetComponent<Animator>().Play("dialogBox_appear", 0, 0);
            }
            yield return new WaitForSeconds(1f);
            foreach (Hero h in ddSystem.heros)
            {
                h.tip.transform.Find(astonish_tip_prefab.name).gameObject.GetComponent<Animator>().CrossFade("dialogBox_disappear", 0.1f);
                h.ToIdleState();
            }
            yield return new WaitForSeconds(0.5f);
            while (dialog_index < death_dialog.Count)
            {
                npc_death.Talking(death_dialog[dialog_index][GameSettingMgr.singleton.language]);
                yield return new WaitForSeconds(3.5f);
                npc_death.EndTalking();
                dialog_index++;
            }

            yield return new WaitForSeconds(0.5f);

            // Demons keep their weapons; other heroes drop them and get the controlled clip as
            // their die state, which ToNewLevelAnimTimer swaps back to normal_anim_clip.
            foreach (Hero h in ddSystem.heros)
            {//Drop Weapon
                if (h.IsDemon == false)
                {
                    this.DropItem(h.Weapon, h);
                    h.EmptyHand();
                    h.GetComponent<HeroAnim>().ChangeStateClip("die", becontrol_anim_clip);
                }
            }

            yield return new WaitForSeconds(0.5f);
            foreach (Hero h in ddSystem.heros)
            {
                HeroAnim anim = h.GetComponent<HeroAnim>();
                anim.animator.speed = 0.5f;
                anim.move();
            }
            float moveForward_timer = 0;
            while (moveForward_timer <= 2.5f)
            {
                moveForward_timer += Time.deltaTime;
                foreach (Hero h in ddSystem.heros)
                {
                    Transform trans = h.transform;
                    Vector3 pos = trans.localPosition;
                    pos.x += 0.8f * Time.deltaTime;
                    trans.localPosition = pos;
                }
                // In Nightmare mode, after 0.8 seconds the first hero found holding a soul gem
                // breaks it and starts the wake-up branch on this client alone; setting the timer
                // to 3 ends the walk loop and break leaves the hero loop.
                if(moveForward_timer > 0.8f && GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
                {
                    foreach (Hero h in ddSystem.heros)
                    {
                        Item item = ddSystem.bagMgr.GetBagSystem(h.NetId).GetTreasureByType(Props.TreasureCategory.SoulsGem);
                        Debug.LogWarning(item);
                        if(item != null)
                        {
                            item.GetComponent<SoulsGem>().Break(h.transform.localPosition);
                            OnEventToNewLevel();
                            moveForward_timer = 3;
                            break;
                        }
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            foreach (Hero h in ddSystem.heros)
            {
                h.ToIdleState();
            }
            yield return new WaitForSeconds(0.5f);
            foreach (Hero h in ddSystem.heros) //摔倒
            {
                h.GetComponent<HeroAnim>().animator.CrossFade("die", 0.1f);
            }
            yield return new WaitForSeconds(2.5f);
            ddSystem.camCtrl.GetComponent<CameraEffectCtrl>().blurCamera(true);
            yield return new WaitForSeconds(1f);

            // Heroes are moved under the system object before the stage list is destroyed below.
            foreach (Hero h in ddSystem.heros)
            { h.transform.parent = this.ddSystem.transform; }
            if (UnlockChallengeEquip())
                yield return new WaitForSeconds(2f);

            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);
            yield return new WaitForSeconds(1f);
            ddSystem.stageCtrl.DestroyStageListObj();
            // Broadcast with true so every client counts it and, once all have finished, changes
            // scene.
            photonView.RPC("OnEventAnimEnd", RpcTarget.All, true);

            yield return new WaitForSeconds(0.5f);
            // Moves the stage kept by DontDestroyOnLoad far up, 200 units.
            GameObject.Find("stage").transform.position = new Vector3(0, 200, 0);
        }

        [DoNotRenameAttribute]
        void DropItem(Item item, Hero h)
        {
            if (ddSystem == null)
            {
                return;
            }
            if (h == null)
            {
                return;
            }
            if (item == null)
            {
                return;
            }
            // The item goes on the current stage's item layer and gets its effect child switched
            // on; it needs a DropEntity and a child named item_effect.
            item.transform.parent = this.ddSystem.stageCtrl.cur_stage.item_layer;
            item.GetComponent<DropEntity>().Drop(h.transform.localPosition);
            item.transform.Find("item_effect").gameObject.SetActive(true);

            if (item_dict == null)
                item_dict = new Dictionary<Item, Hero>();
            // Dictionary.Add throws if the same item is recorded twice.
            item_dict.Add(item, h);
        }

        void PickupItem()
        {
            // Only the master hands back the recorded weapons, each to the hero it was dropped
            // from; item_dict must have been created by a drop first.
            if (PhotonNetwork.IsMasterClient == false) return;

            Debug.LogWarning(item_dict.Count);
            foreach (Item i in item_dict.Keys)
            {
                i.PickUpOnServer(item_dict[i].NetId, 0);
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.ButtomWasPressed)
            {
                // obj is cast to InputListeningData without a check, so any other payload throws.
                InputController.KeyType key = ((InputListeningData)obEvent.obj).input_key;
                // Pressing the same arrow twice in a row does nothing, e.g. Left then Left counts
                // once; Left, Right, Left counts three times.
                if (dir == DIR.UP)
                {
                    if (key == InputController.KeyType.Left)
                    {
                        dir = DIR.RIGHT;
                        awake_times--;
                    }
                    else if (key == InputController.KeyType.Right)
                    {
                        dir = DIR.LEFT;
                        awake_times--;
                    }
                }
                else if (dir == DIR.LEFT && key == InputController.KeyType.Left)
                {
                    dir = DIR.RIGHT;
                    awake_times--;
                }
                else if (dir == DIR.RIGHT && key == InputController.KeyType.Right)
                {
                    dir = DIR.LEFT;
                    awake_times--;
                }

                Debug.LogWarning("awake_times : " + awake_times);
                // Any press while the count is below zero sends the RPC again;
                // isHadStartToNewLevelAnim turns repeats into no-ops.
                if (awake_times < 0)
                {
                    photonView.RPC("OnEventToNewLevel", RpcTarget.All);
                }
            }
        }

        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }

        IEnumerator ToNewLevelAnimTimer()
        {
            // Ends the timeline and undoes its effects: die clip back to normal, skill clip
            // cleared, heroes set to idle.
            StopCoroutine("AnimTimer");
            foreach (Hero h in ddSystem.heros)
            {
                h.GetComponent<Animator>().Play("idle", 0);
                h.GetComponent<HeroAnim>().ChangeStateClip("die", normal_anim_clip);
                h.GetComponent<HeroAnim>().ChangeStateClip("skill", null);
            }

            yield return new WaitForSeconds(0.8f);

            foreach (Hero h in ddSystem.heros)
            {
                h.tip.transform.Find(astonish_tip_prefab.name).gameObject.GetComponent<Animator>().Play("dialogBox_appear", 0, 0);
            }
            yield return new WaitForSeconds(0.5f);

            //對話
            Hero h1 = ddSystem.heros[0];
            int dialog_index = 0;
            while (dialog_index < wakeUp_death_dialog.Count)
            {
                npc_death.Talking(wakeUp_death_dialog[dialog_index][GameSettingMgr.singleton.language]);
                // All lines but the last wait 3.5 seconds; the last waits only 1 second before the
                // monster is hidden.
                if(dialog_index < (wakeUp_death_dialog.Count - 1))
                    yield return new WaitForSeconds(3.5f);
                else
                    yield return new WaitForSeconds(1.0f);
                dialog_index++;
            }
            portal.GetComponent<ChapterFinal_portal>().HideMonster();
            yield return new WaitForSeconds(3);

            portal.GetComponent<Animator>().Play("portalDisappear", 0, 0);

            foreach (Hero h in ddSystem.heros)
            {
                h.NoumenonTransform.Find("energyBall").gameObject.GetComponent<Animator>().Play("disappear", 0, 0);
            }

            yield return new WaitForSeconds(1);

            dialog_index = 0;
            while (dialog_index < wakeUp_hero_dialog.Count)
            {
                h1.Talking(wakeUp_hero_dialog[dialog_index][GameSettingMgr.singleton.language]);
                yield return new WaitForSeconds(1f);
                dialog_index++;
            }

            UIMgr.Instance.tipBoxMgr.Show();
            

            yield return new WaitForSeconds(0.5f);
            
            // Reverses the ownership clearing done in Start.
            ddSystem.bagMgr.ChangeAllBagItemOwnerToBagOwner();

            foreach (Hero h in ddSystem.heros)
            {
                h.tip.transform.Find(astonish_tip_prefab.name).gameObject.GetComponent<Animator>().CrossFade("dialogBox_disappear", 0.1f);
            }

            UIMgr.Instance.gameUI.Show();
            UIMgr.Instance.bloodEdg.Show();
            //到時間切場景
            photonView.RPC("OnEventAnimEnd", RpcTarget.All, false);
            if (UnlockChallengeEquip())
                yield return new WaitForSeconds(2f);
            // Input was ignored since Start; control returns to the player only after any unlock
            // animation wait.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
        }
    }

}
