/*
 * Runs the networked cutscene that ends the final chapter's second round: the heroes walk to a
 * spot, a portal opens, an NPC speaks, the heroes drop their weapons and fall, and the game moves
 * to the next scene. Start locks input, saves progress and starts one walk coroutine per hero on
 * every client. Each hero's owner reports its arrival to the master client. Once every hero has
 * arrived, the master tells every client to play AnimTimer. At the end of AnimTimer each client
 * broadcasts OnEventAnimEnd, and the scene change starts when enough of these arrive, or at once
 * in local multiplayer.
 */
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
public class ChapterFinal_DukeSecretRoom_SecondRound : MonoBehaviourPun
    {
        public ChapterFinal_DeathNpc npc_death;
        public GameObject portal;
        public GameObject astonish_tip_prefab;
        /// <summary>
        /// Lines spoken by npc_death, each looked up by the current GameSettingMgr language.
        /// AnimTimer reads indices 0 to 2 without a bounds check, so this list needs at least three
        /// entries.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> death_dialog;
        /// <summary>
        /// Replies spoken only by the first hero. An index past the end of this list skips that
        /// reply instead of failing.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> hero_dialog;
        private DDSystem ddSystem;
        private UIMgr uiMgr;
        /// <summary>
        /// Clip put into each hero's die state before the heroes fall, so the later CrossFade to
        /// "die" plays this clip.
        /// </summary>
        public AnimationClip becontrol_anim_clip;
        /// <summary>
        /// Number of OnEventAnimEnd calls received on this client. Outside local multiplayer it is
        /// compared with the player count.
        /// </summary>
        private int anim_end_num;
        /// <summary>
        /// Number of arrival reports. It is incremented only on the master client and never reset.
        /// </summary>
        private int arrive_num;

        private void Start()
        {
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            this.uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            // Input is ignored for the whole cutscene. herosToPotar also sets this again on every
            // frame while the heroes walk.
            this.ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            for (int i = 0; i < this.ddSystem.heros.Count; i++)
            {
                this.ddSystem.heros[i].IsChapterEntity = true;
                // The target is (2, 0.3) shifted by up to ±1 in x and ±0.5 in y, so it lands
                // within x 1..3 and y -0.2..0.8. For example, rolls of 0.4 and -0.1 give (2.4,
                // 0.2, 0).
                Vector3 to_pos = new Vector3(2f, 0.3f, 0f);
                to_pos.x += Random.Range(-1f, 1f);
                to_pos.y += Random.Range(-0.5f, 0.5f);
                // The coroutine takes the hero's network id and looks the hero up again through
                // PhotonView.Find once loading has finished.
                this.StartCoroutine(this.herosToPotar(this.ddSystem.heros[i].NetId, to_pos));
            }
            this.uiMgr.gameUI.Hide();
            this.uiMgr.bloodEdg.Hide();
            this.uiMgr.tipBoxMgr.HideAll();
            this.ddSystem.bagMgr.ClearAllBag(false);
            GameRoundUpSub.GetInstance().GameRoundUp(2);
            // The seed comes from heros[0]'s appearance DNA, so the hero list must not be empty at
            // this point.
            this.ddSystem.gameDataMgr.SetEvilHunterAppearanceSeed(this.ddSystem.heros[0].GetComponent<HumanAppearance>().DNA);
            // Profile, game data and persistence are all saved before the cutscene plays, so this
            // progress is already written when it starts.
            this.ddSystem.profileMgr.SaveProfile(false);
            this.ddSystem.gameDataMgr.SaveData();
            GameDataPersistance.SaveData();
            // Keeps the stage object alive across the coming scene load. AnimTimer later moves it
            // to y = 200 instead of destroying it.
            DontDestroyOnLoad(GameObject.Find("stage"));
        }

        /// <summary>
        /// Shows and saves the two challenger armors, but only while a daily task is active and the
        /// golden armor is still locked. It returns true only when the unlock was shown, which
        /// makes AnimTimer wait two extra seconds. Any exception is logged and treated as false, so
        /// the cutscene continues.
        /// </summary>
        private bool UnlockChallengeEquip()
        {
            try
            {
                if (!DailyTaskMgr.Instance.IsDailyTask)
                    return false;
                if (!this.ddSystem.equipMgr.IsUnLock("Challenger Golden Armor"))
                {
                    GameObject unlockAnimPrefab = Resources.Load<GameObject>("UnlockAnim");
                    GameObject unlockAnim = Object.Instantiate(unlockAnimPrefab);
                    // The animation is placed 10 units further along z than the camera's local
                    // position.
                    Vector3 localPosition = DDSystem.MainCamera.transform.localPosition;
                    localPosition.z += 10f;
                    unlockAnim.transform.localPosition = localPosition;
                    List<Equipment> unlockedEquips = new List<Equipment>();
                    unlockedEquips.Add(this.ddSystem.equipMgr.getEquipmentCloneAndInit("Challenger Armor"));
                    unlockedEquips.Add(this.ddSystem.equipMgr.getEquipmentCloneAndInit("Challenger Golden Armor"));
                    unlockAnim.GetComponent<UnLockItemEvent>().Show(null, unlockedEquips);
                    unlockAnim.GetComponent<Animator>().Play("unlock");
                    // Both armors are unlocked and saved together, so on later runs the IsUnLock
                    // check above returns false and the animation is not shown again.
                    this.ddSystem.equipMgr.UnLockEquipAndSave(unlockedEquips);
                    return true;
                }
                return false;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// At the end of AnimTimer every client sends this to all clients, so each client receives
        /// one call per client. In local multiplayer each call starts a scene change at once.
        /// Otherwise a call starts it only once the count has reached player_num: with player_num
        /// 2, the first call does nothing and the second starts DelaySceneChange.
        /// </summary>
        [PunRPC]
        protected void OnEventAnimEnd()
        {
            this.anim_end_num++;
            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                this.StartCoroutine(this.DelaySceneChange());
            }
            else if (this.anim_end_num >= GameSettingMgr.singleton.player_num)
            {
                this.StartCoroutine(this.DelaySceneChange());
            }
        }

        /// <summary>
        /// Does anything only on the master client. It counts arrival reports and, once the count
        /// reaches the hero count, sends OnEventControlAnim to all clients, the master included.
        /// </summary>
        [PunRPC]
        protected void OnEventHeroArrived()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                this.arrive_num++;
                if (this.arrive_num < this.ddSystem.heros.Count)
                    return;
                this.photonView.RPC("OnEventControlAnim", RpcTarget.All);
            }
        }

        /// <summary>
        /// Each client that receives this plays its own copy of the AnimTimer sequence.
        /// </summary>
        [PunRPC]
        protected void OnEventControlAnim()
        {
            this.StartCoroutine(this.AnimTimer());
        }

        /// <summary>
        /// Waits one second, removes the energyBall object if one exists, then loads the statistics
        /// screen when the stored round is 3 and the CG_End scene otherwise.
        /// </summary>
        private IEnumerator DelaySceneChange()
        {
            yield return new WaitForSeconds(1f);
            GameObject energyBall = GameObject.Find("energyBall");
            if (energyBall != null)
            {
                Object.Destroy(energyBall);
            }
            if (this.ddSystem.gameDataMgr.GetGameRound() == 3)
            {
                this.uiMgr.sceneChange.ChangeSceneOnServer(SceneChange.LoadScene.StatisticsUI);
            }
            else
            {
                this.uiMgr.sceneChange.ChangeSceneOnServer(SceneChange.LoadScene.CG_End);
            }
            yield break;
        }

        /// <summary>
        /// Walks one hero to its target and then reports the arrival. Every client runs one of
        /// these per hero, but only the hero's owner sends the report, so the master receives one
        /// report per hero.
        /// </summary>
        private IEnumerator herosToPotar(int h_netId, Vector3 h_to_pos)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            this.uiMgr.gameUI.Hide();
            // Polls every 0.1 s until every client has finished loading the scene. No hero moves
            // before then.
            while (!this.ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                yield return new WaitForSeconds(0.1f);
            }
            Hero h = PhotonView.Find(h_netId).GetComponent<Hero>();
            HeroAnim h_anim = PhotonView.Find(h_netId).GetComponent<HeroAnim>();
            h.MaxEstimatespeed = 20f;
            h.BroadcastMessage("ToNextStageOver");
            this.ddSystem.camCtrl.follow_offset = new Vector3(5f, 0f, 0f);
            float timer = 0f;
            // Hard cap of 10 s. If the hero never gets within 0.1 of its target, it reports
            // arrival once the cap is reached.
            while (timer < 10f)
            {
                // During the first 3 s, each of these coroutines triggers the move animation on
                // every hero, not only on its own hero.
                if (timer < 3f)
                {
                    for (int i = 0; i < this.ddSystem.heros.Count; i++)
                    {
                        this.ddSystem.heros[i].GetComponent<HeroAnim>().move();
                    }
                }
                this.ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
                h_anim.move();
                h.changeDir(1);
                // Steering direction toward the target, with y doubled and z dropped, scaled to
                // length 3 and given to the move handler as its offset. From (0, 0.3) to (2, 0.3)
                // the gap is (2, 0), which becomes (3, 0). From (2, 0) the y gap of 0.3 becomes
                // 0.6, and the offset becomes (0, 3).
                Vector3 normalized = h_to_pos - h.transform.position;
                normalized.y *= 2f;
                normalized.z = 0f;
                normalized = normalized.normalized * 3f;
                h.moveHandler.offset_x = normalized.x;
                h.moveHandler.offset_y = normalized.y;
                // Arrival means a distance below 0.1. The hero then switches to idle and waits 0.5
                // s before its owner reports.
                if (MyMath.Distance(h_to_pos, h.transform.position) < 0.1f)
                {
                    h_anim.animator.CrossFadeInFixedTime("idle", 0.1f);
                    yield return new WaitForSeconds(0.5f);
                    if (h.IsOwner)
                    {
                        this.photonView.RPC("OnEventHeroArrived", RpcTarget.MasterClient, new object[0]);
                    }
                    yield break;
                }
                // The timer advances by frame time, so the 3 s and 10 s limits hold at any frame
                // rate.
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // This is reached only after the 10 s cap. The report is still sent, so the master's
            // count can reach the hero total.
            if (h.IsOwner)
            {
                this.photonView.RPC("OnEventHeroArrived", RpcTarget.MasterClient, new object[0]);
            }
            yield break;
        }

        /// <summary>
        /// Plays the scripted sequence on each client, using fixed waits between steps: portal,
        /// surprise tips, turning, retreat, dialogue, attack, weapon drop, forward walk, fall,
        /// blur, the optional unlock, the screen cover and finally the end report.
        /// </summary>
        private IEnumerator AnimTimer()
        {
            yield return new WaitForSeconds(1f);
            this.portal.GetComponent<Animator>().Play("portalAppear", 0, 0f);
            yield return new WaitForSeconds(0.5f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                hero.ToIdleState();
                GameObject astonishTip = Object.Instantiate<GameObject>(this.astonish_tip_prefab);
                GameObjectProcessor.ChangeObjectSortingLayer(astonishTip, "Effect", null, -1);
                // The clone suffix is removed so that later steps can find this tip under hero.tip
                // by the prefab's name.
                astonishTip.transform.name = astonishTip.transform.name.Replace("(Clone)", "");
                astonishTip.transform.parent = hero.tip;
                astonishTip.transform.localPosition = Vector3.zero;
                astonishTip.GetComponent<Animator>().Play("dialogBox_appear");
            }
            yield return new WaitForSeconds(0.5f);
            // Runs three rounds, 0.5 s apart, with no wait after the last one. In each round,
            // every hero owned by this client turns with an 80% chance (a roll of 0..99 below 80).
            for (int i = 0; i <= 2; i++)
            {
                foreach (Hero hero in this.ddSystem.heros)
                {
                    if (hero.IsOwner && Random.Range(0, 100) < 80)
                    {
                        hero.moveHandler.needTurn = true;
                    }
                }
                if (i == 2)
                    break;
                yield return new WaitForSeconds(0.5f);
            }
            yield return new WaitForSeconds(0.5f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                (hero.tip.transform.Find(this.astonish_tip_prefab.name)).gameObject.GetComponent<Animator>().CrossFade("dialogBox_disappear", 0.1f);
                hero.changeDir(1);
            }
            yield return new WaitForSeconds(3.5f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                (hero.tip.transform.Find(this.astonish_tip_prefab.name)).gameObject.GetComponent<Animator>().Play("dialogBox_appear", 0, 0f);
            }
            yield return new WaitForSeconds(1f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                HeroAnim heroAnim = hero.GetComponent<HeroAnim>();
                heroAnim.animator.speed = 0.7f;
                heroAnim.move();
            }
            float moveBack_timer = 0f;
            // Slides every hero left at 0.7 units per second until the timer passes 1 s, a total
            // of roughly 0.7 units.
            while (moveBack_timer <= 1f)
            {
                moveBack_timer += Time.deltaTime;
                foreach (Hero movingHero in this.ddSystem.heros)
                {
                    Transform heroTransform = movingHero.transform;
                    Vector3 localPosition = heroTransform.localPosition;
                    localPosition.x -= 0.7f * Time.deltaTime;
                    heroTransform.localPosition = localPosition;
                }
                yield return new WaitForEndOfFrame();
            }
            foreach (Hero hero in this.ddSystem.heros)
            {
                hero.GetComponent<HeroAnim>().animator.speed = 1f;
                (hero.tip.transform.Find(this.astonish_tip_prefab.name)).gameObject.GetComponent<Animator>().CrossFade("dialogBox_disappear", 0.1f);
                hero.ToIdleState();
            }
            yield return new WaitForSeconds(0.5f);
            // Only the first hero speaks. Each line stays on screen for 3.5 s.
            Hero hero_1 = this.ddSystem.heros[0];
            int dialog_index = 0;
            while (dialog_index < 2)
            {
                this.npc_death.Talking(this.death_dialog[dialog_index][GameSettingMgr.singleton.language], true, false, false);
                yield return new WaitForSeconds(3.5f);
                this.npc_death.EndTalking();
                if (this.hero_dialog.Count > dialog_index)
                {
                    hero_1.Talking(this.hero_dialog[dialog_index][GameSettingMgr.singleton.language], true, false, false);
                    yield return new WaitForSeconds(3.5f);
                    hero_1.EndTalking();
                }
                dialog_index++;
            }
            this.npc_death.Talking(this.death_dialog[dialog_index][GameSettingMgr.singleton.language], true, false, false);
            yield return new WaitForSeconds(3.5f);
            this.npc_death.EndTalking();
            this.npc_death.GetComponent<Animator>().CrossFade("attack0", 0f);
            yield return new WaitForSeconds(4f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                (hero.tip.transform.Find(this.astonish_tip_prefab.name)).gameObject.GetComponent<Animator>().Play("dialogBox_appear", 0, 0f);
            }
            yield return new WaitForSeconds(1f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                (hero.tip.transform.Find(this.astonish_tip_prefab.name)).gameObject.GetComponent<Animator>().CrossFade("dialogBox_disappear", 0.1f);
                hero.ToIdleState();
            }
            yield return new WaitForSeconds(0.5f);
            // The hero's reply at index 2 comes after the attack. Its EndTalking is called at the
            // top of the loop below, and that loop runs only when death_dialog has more than three
            // entries.
            if (this.hero_dialog.Count > dialog_index)
            {
                hero_1.Talking(this.hero_dialog[dialog_index][GameSettingMgr.singleton.language], true, false, false);
                yield return new WaitForSeconds(3.5f);
            }
            dialog_index++;
            // Lines from index 3 onward follow the same pattern: the NPC speaks, then the hero
            // replies if a reply exists.
            while (dialog_index < this.death_dialog.Count)
            {
                hero_1.EndTalking();
                this.npc_death.Talking(this.death_dialog[dialog_index][GameSettingMgr.singleton.language], true, false, false);
                yield return new WaitForSeconds(3.5f);
                this.npc_death.EndTalking();
                if (this.hero_dialog.Count > dialog_index)
                {
                    hero_1.Talking(this.hero_dialog[dialog_index][GameSettingMgr.singleton.language], true, false, false);
                    yield return new WaitForSeconds(3.5f);
                    hero_1.EndTalking();
                }
                dialog_index++;
            }
            yield return new WaitForSeconds(0.5f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                // Each hero's weapon is dropped before the hand is emptied. The die state's clip
                // is then replaced, so the CrossFade to "die" further down plays
                // becontrol_anim_clip.
                this.DropItem(hero.Weapon, hero);
                hero.EmptyHand();
                hero.GetComponent<HeroAnim>().ChangeStateClip("die", this.becontrol_anim_clip);
            }
            yield return new WaitForSeconds(0.5f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                HeroAnim heroAnim = hero.GetComponent<HeroAnim>();
                heroAnim.animator.speed = 0.5f;
                heroAnim.move();
            }
            float moveForward_timer = 0f;
            // Walks all heroes right at 0.8 units per second until the timer passes 2.5 s, roughly
            // 2 units in total.
            while (moveForward_timer <= 2.5f)
            {
                moveForward_timer += Time.deltaTime;
                foreach (Hero walkingHero in this.ddSystem.heros)
                {
                    Transform heroTransform = walkingHero.transform;
                    Vector3 localPosition = heroTransform.localPosition;
                    localPosition.x += 0.8f * Time.deltaTime;
                    heroTransform.localPosition = localPosition;
                }
                yield return new WaitForEndOfFrame();
            }
            foreach (Hero hero in this.ddSystem.heros)
            {
                hero.ToIdleState();
            }
            yield return new WaitForSeconds(0.5f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                hero.GetComponent<HeroAnim>().animator.CrossFade("die", 0.1f);
            }
            yield return new WaitForSeconds(2.5f);
            this.ddSystem.camCtrl.GetComponent<CameraEffectCtrl>().blurCamera(true);
            yield return new WaitForSeconds(1f);
            foreach (Hero hero in this.ddSystem.heros)
            {
                // The heroes are moved under the system object's transform before the stage
                // objects are destroyed below.
                hero.transform.parent = this.ddSystem.transform;
            }
            // Adds two seconds to the wait only when the unlock animation was shown.
            if (this.UnlockChallengeEquip())
            {
                yield return new WaitForSeconds(2f);
            }
            this.uiMgr.sceneChange.Cover(SceneChange.LoadScene.Null);
            yield return new WaitForSeconds(1f);
            this.ddSystem.stageCtrl.DestroyStageListObj();
            // Each client sends this to all clients. These are the calls that OnEventAnimEnd
            // counts against player_num.
            this.photonView.RPC("OnEventAnimEnd", RpcTarget.All, new object[0]);
            yield return new WaitForSeconds(0.5f);
            // The stage kept alive in Start is moved to y = 200 instead of being destroyed.
            GameObject.Find("stage").transform.position = new Vector3(0f, 200f, 0f);
            yield break;
        }

        /// <summary>
        /// Moves the item into the current stage's item layer on every client. Only the master
        /// client runs the drop from the hero's local position. The item's item_effect child is
        /// then turned on.
        /// </summary>
        [DoNotRenameAttribute]
        private void DropItem(Item item, Hero h)
        {
            item.transform.parent = this.ddSystem.stageCtrl.cur_stage.item_layer;
            if (PhotonNetwork.IsMasterClient)
            {
                item.GetComponent<DropEntity>().Drop(h.transform.localPosition);
            }
            item.transform.Find("item_effect").gameObject.SetActive(true);
        }
    }
}
