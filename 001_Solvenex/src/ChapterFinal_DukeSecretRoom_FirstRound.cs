/*
 * Runs the duke secret room ending of the first round across Photon clients. Start hides the game
 * UI, clears bags, saves progress and walks each locally owned hero to a random spot. Each
 * finished walk sends OnEventHeroArrived, which the master counts before telling every client to
 * spawn daggers. Each client then kills the heroes with daggers, walks the mysterious NPC in,
 * swaps it for the earl, plays the earl's dialog, clears the stage and broadcasts OnEventAnimEnd;
 * once enough of those arrive, the scene changes after all stages are destroyed. dagger_list is
 * indexed in step with ddSystem.heros.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class ChapterFinal_DukeSecretRoom_FirstRound : MonoBehaviourPun
  {
    public GameObject npcMysterious;
    public GameObject npcEarl;

    public GameObject flying_dagger;
    private float dagger_speed = 12;
    List<GameObject> dagger_list;

    private DDSystem ddSystem;
    private UIMgr uiMgr;

    public List<DictionaryOfGameLanguageAndString> earl_dialog;
    private int m_currentEarlDialogIndex = 0;

    int anim_end_num = 0;
    int arrive_num = 0;

    /// <summary>
    /// Post-increment returns the current sentence in the selected language and then advances;
    /// callers check IsEndEarlDialog first, since past the end the index is out of range.
    /// </summary>
    public string NextEarlSentence()
    {
      return earl_dialog[m_currentEarlDialogIndex++][GameSettingMgr.singleton.language];
    }

    public bool IsEndEarlDialog()
    {
      if (m_currentEarlDialogIndex >= earl_dialog.Count)
      {
        return true;
      }
      return false;
    }

    public bool IsHasEarlDialog()
    {
      if (earl_dialog.Count > 0)
      {
        return true;
      }
      return false;
    }
    void Start()
    {
      ddSystem = GameObject.Find ("system").GetComponent<DDSystem>();
      uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr> ();
      ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

			dagger_list = new List<GameObject>();

      npcMysterious.GetComponent<Entity>().IsChapterEntity = true;
      npcEarl.GetComponent<Entity>().IsChapterEntity = true;

      // Only the owner drives its hero. Target x falls in 0.5 to 2.5 and y in 0 to 1, because both
      // float bounds of Random.Range are inclusive.
      for (int i = 0; i < ddSystem.heros.Count; i++){
        if (ddSystem.heros[i].IsOwner){
          Vector3 target_pos = new Vector3(1.5f, 0.5f, 0);
          target_pos.x += UnityEngine.Random.Range(-1, 1f);
          target_pos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
          StartCoroutine(herosToPotar(ddSystem.heros[i].NetId, target_pos));
        }
      }

      uiMgr.gameUI.Hide();
      uiMgr.bloodEdg.Hide();
			uiMgr.tipBoxMgr.HideAll ();
			ddSystem.bagMgr.ClearAllBag(false);  //the first round is over

      GameRoundUpSub.GetInstance().GameRoundUp(1);
			ddSystem.profileMgr.SaveProfile(false);
      ddSystem.gameDataMgr.SaveData();
      GameDataPersistance.SaveData();

      // Keeps the stage alive through the scene load; DelaySceneChange and EarlTalkingTimer later
      // find it by name and move it away.
      DontDestroyOnLoad(GameObject.Find("stage"));
    }

		/// <summary>
		/// Returns true only during a daily task while the golden armor is still locked; it then
		/// plays the unlock animation 10 units along z from the camera and unlocks both challenger
		/// armors. Any exception is logged and counted as false, so the ending still goes on.
		/// </summary>
		private bool UnlockChallengeEquip()
    {
      try{
        if (!DailyTaskMgr.Instance.IsDailyTask){
          return false;
        }

        if (!ddSystem.equipMgr.IsUnLock("Challenger Golden Armor")){
          GameObject anim = (GameObject)Instantiate(Resources.Load<GameObject>("UnlockAnim"));
          Vector3 cam_pos = DDSystem.MainCamera.transform.localPosition;
          cam_pos.z += 10;
          anim.transform.localPosition = cam_pos;

          List<Equipment> equipment_list = new List<Equipment>();
          equipment_list.Add( ddSystem.equipMgr.getEquipmentCloneAndInit("Challenger Armor"));
          equipment_list.Add(ddSystem.equipMgr.getEquipmentCloneAndInit("Challenger Golden Armor"));
          anim.GetComponent<UnLockItemEvent>().Show(null, equipment_list);
          anim.GetComponent<Animator>().Play("unlock");
          ddSystem.equipMgr.UnLockEquipAndSave(equipment_list);
          return true;
        }
        return false;
      }
      catch(Exception e){
        Debug.LogError(e);
        return false;
      }
    }

    [PunRPC]
    protected void OnEventAnimEnd() 
    {

      anim_end_num++;

      // In local multiplayer one call is enough. Online, each client broadcasts its end signal
      // once to all, so the scene change starts when as many signals as player_num have arrived.
      if(GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer){
        StartCoroutine(DelaySceneChange());
        return;
      }

    
      if (anim_end_num >= GameSettingMgr.singleton.player_num){  
        StartCoroutine(DelaySceneChange());
      }
    }

    
    private IEnumerator DelaySceneChange()
    {
      yield return new WaitForSeconds(1);

      GameObject last_stage = GameObject.Find("stage");
      if (last_stage != null){
        last_stage.transform.position = new Vector3(0, 200, 0);
        last_stage.name = "stage_2_delete";
      }
      // Polls every 0.1 s until stageCtrl reports that clients have destroyed every stage, and
      // only then asks the server to change scene.
      while (true){
        if (ddSystem.stageCtrl.isClientDestroyAllStage){
          break;
        }
        yield return new WaitForSeconds(0.1f);
      }
      uiMgr.sceneChange.ChangeSceneOnServer(SceneChange.LoadScene.FirstRoundOver);
    }

    private IEnumerator herosToPotar(int h_netId, Vector3 h_to_pos)
    {
			while (true) {
				if(ddSystem.stageCtrl.isEveryClientsLoadSceneOver) break;
				yield return new WaitForSeconds (0.1f);
			}

      Hero h = PhotonView.Find(h_netId).GetComponent<Hero>();
      HeroAnim h_anim = PhotonView.Find(h_netId).GetComponent<HeroAnim>();
      h.BroadcastMessage("ToNextStageOver");
      h.MaxEstimatespeed = 20;
      float timer = 0f;
      while (timer < 10)
      {
        // For the first 3 s, every hero plays its move animation on this client, not only the
        // owned one.
        if (timer < 3)
        {
          for (var i = 0; i < ddSystem.heros.Count; i++)
          {
            ddSystem.heros[i].GetComponent<HeroAnim>().move();
          }
        }
        // Input is set back to IGNORE each frame so it stays blocked during the walk.
        ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
        h_anim.move();
        h.changeDir(1);

        Vector3 dir = h_to_pos - h.transform.position;
        // Doubling y before normalizing weights vertical gaps: a gap of (2, 1) becomes (2, 2),
        // giving offsets of about (2.83, 2.83) at length 4.
        dir.y *= 2;
        dir.z = 0;
        dir = dir.normalized * 4;
        h.moveHandler.offset_x = dir.x;
        h.moveHandler.offset_y = dir.y;

        // If the hero does not get within 0.1 of the target in 10 s, it sends the arrival RPC
        // once the walk gives up.
        if (MyMath.Distance(h_to_pos, h.transform.position) < 0.1f)
        {
          h_anim.idle();
          yield return new WaitForSeconds(0.5f);
          base.photonView.RPC("OnEventHeroArrived", RpcTarget.All);
          yield break;
        }
        timer += Time.deltaTime;
        yield return new WaitForEndOfFrame();
      }
      base.photonView.RPC("OnEventHeroArrived", RpcTarget.All);
    }

    [PunRPC]
    protected void OnEventHeroArrived ()
    {
      // Only the master counts. When arrivals equal the hero count, it tells all clients to spawn
      // daggers; each owner sends one arrival per owned hero.
      if (PhotonNetwork.IsMasterClient) {
        arrive_num++;
        if(arrive_num < ddSystem.heros.Count){
          return;
        }
        base.photonView.RPC("OnEventBornDagger", RpcTarget.All);
      }
    }

    [PunRPC]
    protected void OnEventBornDagger()
    {
      uiMgr.gameOverMenu.isGameOver = true; //for FOV

      for (var i = 0; i < ddSystem.heros.Count; i++)
      {
        // One dagger per hero, 12 units to its left, so the list index matches the hero index that
        // UpdateDagger reads.
        GameObject aDagger = Instantiate(flying_dagger) as GameObject;
        
        Vector3 pos = ddSystem.heros[i].transform.position;
        pos.x -= 12;
        aDagger.transform.position = pos;
        dagger_list.Add(aDagger);
      }
      StartCoroutine(UpdateDagger());

      StartCoroutine(MysteriousNpcMoveOnServer());
    }
    IEnumerator UpdateDagger()
    {

      // Holds the indices of heroes already hit, which are skipped on later frames.
      List<int> hit = new List<int>();

      float timer = 0f;
      while (timer < 5f)
      {
        for (var i = 0; i < ddSystem.heros.Count; i++)
        {
          if (hit.Contains(i)){
            continue;
          }
          Hero h = ddSystem.heros[i];
          h.IsChapterEntity = true;
          GameObject aDagger = dagger_list[i];


          Vector3 pos = aDagger.transform.position;
          // At 12 units per second, a dagger reaches a standing hero about 1 s after spawning.
          pos.x += dagger_speed * Time.deltaTime;
          aDagger.transform.position = pos;

          // A hit within 0.3 plays the hit animation, moves the blood effect to the hero, marks
          // the hero dead and applies the knockback; the loop ends once all heroes are hit or
          // after 5 s.
          if (MyMath.Distance(pos, h.transform.position) < 0.3f)
          {
            hit.Add(i);
            aDagger.GetComponent<Animator>().Play("hit", 0, 0);
            ddSystem.effectsMgr.getEffectByName("blood_spread_effect").transform.position = h.transform.position;
            h.IsAlive = false;
            h.HardValueHandle(1, 0.1f, new Vector3(1, 0, 0), 1, 10, 0.8f);
          }
        }

        if (hit.Count >= ddSystem.heros.Count)
        {
          break;
        }

        timer += Time.deltaTime;
        yield return new WaitForEndOfFrame();
      }
    }

    IEnumerator MysteriousNpcMoveOnServer()
    {
      yield return new WaitForSeconds(1);

      Vector3 mysterious_start_pos = new Vector3(-11, 0.2f, 0);

      npcMysterious.transform.position = mysterious_start_pos;

      Animator npcMysterious_animator = npcMysterious.GetComponent<Animator>();
      npcMysterious_animator.Play("move", 0, 0);
      float timer = 0f;
      while (timer < 5)
      {
        Vector3 pos = npcMysterious.transform.position;
        // Starting from x -11 at 2 units per second for 5 s, the NPC ends near x -1.
        pos.x += 2 * Time.deltaTime;
        npcMysterious.transform.position = pos;
        timer += Time.deltaTime;
        yield return new WaitForEndOfFrame();
      }

      npcMysterious_animator.Play("idle", 0, 0);

      yield return new WaitForSeconds(1);

      OnEventShowEarl();
    }

    void OnEventShowEarl()
    {
      GameObject summon_effect = ddSystem.effectsMgr.getEffectByName("summon_effect");
      Vector3 pos = npcMysterious.transform.position;
      pos.y -= 0.02f;
      summon_effect.transform.position = pos;

      // The earl takes the NPC's place, and the NPC is parked at (50, 30), away from the scene.
      npcEarl.transform.position=npcMysterious.transform.position;
      npcMysterious.transform.position = new Vector3(50,30, 0);

      StartCoroutine(EarlTalkingTimer());
    }


    private IEnumerator EarlTalkingTimer()
    {
      Creature earl = npcEarl.GetComponent<Creature>();
      Animator animator = npcEarl.GetComponent<Animator>();

      // Each sentence is shown for 5 s; an empty dialog list skips straight to the laugh.
      while (!IsEndEarlDialog()){
        animator.CrossFade("talking", 0.1f);
        earl.Talking(NextEarlSentence(), true, false, false);
        yield return new WaitForSeconds(5f); //talking 
      }
      ddSystem.audioMgr.playSoundEffect(AudioCategory.evil_laugh.ToString(), false, false, true);

      earl.EndTalking();

      yield return new WaitForSeconds(1.5f);
      ddSystem.audioMgr.StopBkgMusic();

      // The extra 2 s is spent only when the unlock animation was started.
      if (UnlockChallengeEquip()){
        yield return new WaitForSeconds(2);
      }

      uiMgr.sceneChange.Cover(SceneChange.LoadScene.Null);
      yield return new WaitForSeconds(1.5f);

      GameObject last_stage = GameObject.Find("stage");
      if (last_stage != null) {
        last_stage.transform.position = new Vector3(0, 200, 0);
        last_stage.name = "stage_2_delete";
      }
      ddSystem.stageCtrl.DestroyStageListObj();

      // Each client broadcasts its own end signal, which OnEventAnimEnd counts on every client.
      base.photonView.RPC("OnEventAnimEnd", RpcTarget.All);

      ddSystem.achievementMgr.GainAchievement(AchievementType.The_Secret_Chamber);
    }

    void OnDestroy()
    {
      // Clears the IsChapterEntity flag that UpdateDagger set on each hero.
      foreach (var h in ddSystem.heros)
      {
        h.IsChapterEntity = false;
      }
    }
	}
}
