/*
 * Drives a networked second-phase boss. Update runs a Ready/Rest/Battle state machine on the
 * master client only. Rest and Battle alternate on random timers: Battle steers toward or away
 * from the nearest hero, and both phases try bite attacks against live heroes from a list rebuilt
 * each second. The boss stays idle in Ready until startAI is called. On local death a coroutine
 * plays the death dialog, knocks down the remaining non-boss monsters and drops the soul, and
 * SetSaveState/RestoreState round-trip the mutable state under string keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex{
public class AI_Boss_DeathLord_II_P2 : BossAI {
    private DDSystem ddSystem;
    private Monster monster; 
    private MonsterAnim monsterAnim;
       
    /// <summary>
    /// Ready means the AI has not started yet. Rest and Battle alternate once startAI has been
    /// called.
    /// </summary>
    public enum DeathLordIIP2State {
        Ready,
        Rest,
        Battle,
    }
    //state
    bool isBossDIe = false;
    private DeathLordIIP2State m_state = DeathLordIIP2State.Ready;
    float m_state_timer = 0;    
    private Transform attack_target = null;
    public List<DictionaryOfGameLanguageAndString> m_deadDialog;
    /// <summary>
    /// Cursor into m_deadDialog; it is saved and restored so a reload continues the dialog where it
    /// left off.
    /// </summary>
    int m_currentDeadDialogIndex=0;
    /// <summary>
    /// Returns the current dialog line in the active game language and advances the cursor. Check
    /// IsEndDeadDialog before calling.
    /// </summary>
    string NextDeadDialog()
    {
       return m_deadDialog[m_currentDeadDialogIndex++][GameSettingMgr.singleton.language];
    }
    bool IsEndDeadDialog()
    {
        if(m_currentDeadDialogIndex >= m_deadDialog.Count)
            return true;
        return false;
    }
    /// <summary>
    /// Counts the children of the monster layer that carry an AI_Boss_DeathLord_II_OffHand
    /// component at the moment the boss dies. The achievement is granted when there are six or
    /// more.
    /// </summary>
    protected override void OnEventBossDieOnLocal() {
        base.OnEventBossDieOnLocal();
        StartCoroutine(MonsterDead());
        int count = 0;
        for(int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i ++) {
            if(ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<AI_Boss_DeathLord_II_OffHand>() != null) 
                count ++;
        }
        if(count >= 6)
            ddSystem.achievementMgr.GainAchievement(AchievementType.Armed_and_dangerous);
    }
    /// <summary>
    /// Death sequence: freeze the minion AI, play the dialog lines four seconds apart, knock back
    /// every live non-boss monster, then play the death animation and drop the soul.
    /// </summary>
    IEnumerator MonsterDead() {
        monsterAnim.beAttackedA(0);
        monsterAnim.SetIntParament("IsDead", 3);
        BossStageCtrl bossCtrl = GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>();
        Vector3 born_pos = transform.position;
        // Clamps the chest spawn point into the box x in [-8.5, 17.5], y in [-2, 2.5]. For
        // example, a boss dying at (20, -3) spawns the chest at (17.5, -2).
        if(born_pos.x < -8.5f)
            born_pos.x = -8.5f;
        if(born_pos.x > 17.5f)
            born_pos.x = 17.5f;
        if(born_pos.y > 2.5f)
            born_pos.y = 2.5f;
        if(born_pos.y < -2)
            born_pos.y = -2;        
        bossCtrl.born_gold_chest_pos.position = born_pos;
        // Disables MonsterAI on each active non-boss monster so the minions stand still while the
        // dialog plays.
        for(int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i ++) {
            Transform monster_track = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
            if(monster_track != null && monster_track.gameObject.activeInHierarchy) {
                Monster monster = monster_track.GetComponent<Monster>();
                if(monster != null && !monster.m_isBoss) {
                    monster.GetComponent<MonsterAI>().enabled = false;
                }
            }
        }
        yield return new WaitForSeconds(1f);
        // With N dialog entries this loop takes about 4N seconds; an empty list skips straight to
        // EndTalking.
        while(!IsEndDeadDialog())
        {
            monster.Talking(NextDeadDialog(), true, false, false);
            yield return new WaitForSeconds(4f);
        }
        monster.EndTalking();
        for(int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i ++) {
            Transform monster_track = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
            if(monster_track != null && monster_track.gameObject.activeInHierarchy) {
                Monster monster = monster_track.GetComponent<Monster>();
                if(monster != null && !monster.m_isBoss) {
                    monster.IsAlive = false;
                    Vector3 atk_dir = Vector3.zero;
                    // The knockback direction points from the boss toward each monster, so minions
                    // on the boss's left are pushed left.
                    if(transform.localPosition.x > monster.transform.localPosition.x)
                        atk_dir.x = -1;
                    else
                        atk_dir.x = 1;
                    monster.HardValueHandle(2, 0, atk_dir, 0.5f, 10, 0.8f);
                    monster.gameObject.BroadcastMessage("CreatureBeAttacked", atk_dir.x, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        yield return new WaitForSeconds(.5f);
        //play dead anim
        monsterAnim.die();
        monster.SoulDrop();
    }
    
    /// <summary>
    /// Bite cadence: 4.5 s for a single hero, 3 s with more than one hero, then times 0.8 on
    /// Nightmare (3 becomes 2.4).
    /// </summary>
    protected override void Start () {
        base.Start ();
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        monster = GetComponent<Monster>();
        monsterAnim = GetComponent<MonsterAnim>();
        biteAtk_interval = 4.5f;
        if(ddSystem.heros.Count > 1)
            biteAtk_interval = 3f;
        if(GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            biteAtk_interval *= 0.8f;
		attack_target_list = new List<Creature>();
    }
    /// <summary>
    /// The death latch is set before the master-client check, so every client stops once the
    /// monster dies. Only the master client runs the state machine and target refresh.
    /// </summary>
    void Update () {
        if(!photonView.isActived) {
            return;
        }
        if(isBossDIe)
            return;
        if(!monster.IsAlive) {
            isBossDIe = true;
            return;
        }
        if(!PhotonNetwork.IsMasterClient)
            return;
        // In Ready the method returns early, so the target list is not refreshed until the AI
        // starts.
        if(m_state == DeathLordIIP2State.Ready) {
            return;
        } else if(m_state == DeathLordIIP2State.Rest) {
            UpdateAtkBite();
            m_state_timer -= Time.deltaTime;
            if(m_state_timer < 0) {
                m_state = DeathLordIIP2State.Battle;
                m_state_timer = Random.Range(3f, 5f);
            }
        } else if(m_state == DeathLordIIP2State.Battle) {
            UpdateMove();
            UpdateAtkBite();
            m_state_timer -= Time.deltaTime;
            if(m_state_timer < 0) {
                m_state = DeathLordIIP2State.Rest;
                m_state_timer = Random.Range(0.5f, 2f);
            }
        }
		UpdateAttackTargetList();
    }
    /// <summary>
    /// Moves the AI out of Ready; the first Rest period starts with whatever m_state_timer holds,
    /// which is 0 unless it was restored.
    /// </summary>
    public void startAI() {
        m_state = DeathLordIIP2State.Rest;
    }
    public bool isHadStartAI() {
        Debug.Log(m_state);
        return m_state != DeathLordIIP2State.Ready;
    }
    float reset_target_timer = 0;
    /// <summary>
    /// Movement is skipped while an attack animation plays. The nearest hero is re-picked every 0.5
    /// s, and if no hero exists the AI drops back to Rest for one second.
    /// </summary>
    void UpdateMove() {
		if(monsterAnim.isAttacking())
			return;
        if(attack_target == null) {
            attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer.transform, transform);
        } else {
            reset_target_timer -= Time.deltaTime;
            if(reset_target_timer < 0) {
                reset_target_timer = 0.5f;
                attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer.transform, transform);
            }
        }
        if(attack_target == null) {
            m_state = DeathLordIIP2State.Rest;
            m_state_timer = 1;
            return;
        }
        float dis_x = Mathf.Abs(attack_target.position.x - transform.position.x);
        float dis_y = Mathf.Abs(attack_target.position.y - transform.position.y);
        float realDistance = MyMath.DistanceYHalf(attack_target.position, transform.position); 
        // Retreat mode: x gets an extra unit of magnitude and is negated when applied, so the boss
        // backs away horizontally. Doubled y is applied unnegated, steering toward the target's
        // row. Speed is 1.25 times MoveSpeed.
        if(isBattleMoveAway) {
            if(monsterAnim.move()) {
                Vector2 direction = attack_target.position - transform.position;
                if(direction.x > 0) {
                    direction.x ++;
                } else {
                    direction.x --;
                }
                direction.y *= 2;
                direction = direction.normalized * monster.MoveSpeed * 1.25f;
                monster.moveHandler.offset_x = -direction.x;
                monster.moveHandler.offset_y = direction.y;
                if(direction.x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;
            }
            battleMoveAway_timer -= Time.deltaTime;
            if(battleMoveAway_timer < 0) {
                isBattleMoveAway = false;
            }
        } else {
            // Approach: y is weighted four times so vertical alignment comes first. Speed grows
            // with distance, e.g. at realDistance 10 it is 1.5 times MoveSpeed.
            Vector3 move_target_position = attack_target.position;
            if(monsterAnim.move()) {
                Vector2 direction = (Vector2)move_target_position - (Vector2)transform.position;
                direction.y *= 4;
                direction = direction.normalized * monster.MoveSpeed * (1 + realDistance / 20);
                monster.moveHandler.offset_x = direction.x;
                monster.moveHandler.offset_y = direction.y;
                if(direction.x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;
            }
        }
        // Retreat starts for 1 to 4 s when the hero is more vertical than horizontal from the boss
        // or closer than 2 units.
        if(!isBattleMoveAway) {
            if(dis_x < dis_y || realDistance < 2) {
                isBattleMoveAway = true;
                battleMoveAway_timer = Random.Range(1f, 4f);
            }
        }
    }
    bool isBattleMoveAway;
	float battleMoveAway_timer;
    float biteAtk_timer;
    float biteAtk_interval;
    Transform biteAtk_target;
    /// <summary>
    /// First steers the boss during the attack0 animation, then, once the cooldown has elapsed,
    /// tries to start a new bite.
    /// </summary>
    void UpdateAtkBite() {
        // Steering applies only during attack0 and before 80% of its normalized time. Inside 2.1
        // units it backs off at full MoveSpeed; farther away it closes in at 0.7 times MoveSpeed.
        // Turning is only allowed in the first half of the animation.
        if(!monsterAnim.isNotInState("attack0") && biteAtk_target != null) {
            if(monsterAnim.cur_stateInfo.normalizedTime < 0.8f) {
                if(MyMath.DistanceYHalf(biteAtk_target.position, transform.position) < 2.1f) {
                    Vector2 direction = biteAtk_target.position - transform.position;
                    if(direction.x > 0) {
                        direction.x ++;
                    } else {
                        direction.x --;
                    }
                    direction.y *= 2;
                    direction = direction.normalized * monster.MoveSpeed * 1f;
                    monster.moveHandler.offset_x = -direction.x;
                    monster.moveHandler.offset_y = direction.y;
                    if(monsterAnim.cur_stateInfo.normalizedTime < 0.5f && direction.x * monster.getDir() < 0)
                        monster.moveHandler.needTurn = true;
                } else {
                    Vector2 direction = (Vector2)biteAtk_target.position - (Vector2)transform.position;
                    direction.y *= 4;
                    direction = direction.normalized * monster.MoveSpeed * 0.7f;
                    monster.moveHandler.offset_x = direction.x;
                    monster.moveHandler.offset_y = direction.y;
                    if(monsterAnim.cur_stateInfo.normalizedTime < 0.5f && direction.x * monster.getDir() < 0)
                        monster.moveHandler.needTurn = true;
                }
            }
        }
        if(biteAtk_timer > 0) {
            biteAtk_timer -= Time.deltaTime;
        } else {
            // Draws up to Count random indices (picks may repeat) and bites the first live hero
            // within 0.8 units vertically and 4 horizontally. The cooldown becomes interval times
            // 0.8 to 1.2, with a floor of 1 s; for a 2.4 s interval that is 1.92 to 2.88 s.
            if(monsterAnim.isCanAtk()) {
                for(int i = 0; i < attack_target_list.Count; i ++) {
                    int target_idx = Random.Range(0, attack_target_list.Count);
                    Creature c = attack_target_list[target_idx];
                    if(c != null && c.IsAlive) {
                        float dis_y = Mathf.Abs(c.transform.position.y - transform.position.y);
                        float dis_x = Mathf.Abs(c.transform.position.x - transform.position.x);
                        if(dis_y < 0.8f && dis_x < 4) {
                            biteAtk_timer = biteAtk_interval * Random.Range(0.8f, 1.2f);
                            if(biteAtk_timer < 1f)
                                biteAtk_timer = 1f;
                            biteAtk_target = c.transform;
							turnToTransform(c.transform);
                            monsterAnim.attack0();
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Live heroes gathered from the hero layer, filled by UpdateAttackTargetList and read by
    /// UpdateAtkBite.
    /// </summary>
    List<Creature> attack_target_list;
    
    float reset_target_list_timer;
    /// <summary>
    /// Rebuilds the list at most once per second. Between rebuilds an entry may die, so readers
    /// check IsAlive again.
    /// </summary>
    void UpdateAttackTargetList() {
        if(reset_target_list_timer > 0) {
            reset_target_list_timer -= Time.deltaTime;
        } else {
            reset_target_list_timer = 1f;
            attack_target_list.Clear();
			for(int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i ++) {
				Creature c = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
				if(c != null && c.IsAlive) {
					attack_target_list.Add(c);
				}
			}
        }
    }
    /// <summary>
    /// The product of facing and x offset is negative when the target is behind the boss, which
    /// requests a turn.
    /// </summary>
    void turnToTransform(Transform t) {
        if(monster.getDir() * (t.position.x - transform.position.x) < 0) {
            monster.moveHandler.needTurn = true;
        }
    }
    /// <summary>
    /// Saves the state and timers but not biteAtk_interval, biteAtk_target or attack_target; Start
    /// recomputes the interval, and the targets are found again by the update loops.
    /// </summary>
    public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("isBossDIe",isBossDIe);
        saveDict.SetAttribute("m_state",(int)m_state);
        saveDict.SetAttribute("m_state_timer",m_state_timer);
        saveDict.SetAttribute("m_currentDeadDialogIndex",m_currentDeadDialogIndex);
        saveDict.SetAttribute("reset_target_timer",reset_target_timer);
        saveDict.SetAttribute("isBattleMoveAway",isBattleMoveAway);
        saveDict.SetAttribute("battleMoveAway_timer",battleMoveAway_timer);
        saveDict.SetAttribute("biteAtk_timer",biteAtk_timer);
        saveDict.SetAttribute("reset_target_list_timer",reset_target_list_timer);
    }
    public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("isBossDIe",out isBossDIe);
        int v;
        saveDict.TryGetAttribute("m_state",out v);
        // The state is stored as an int and cast back to the enum here.
        m_state = (DeathLordIIP2State)v;
        saveDict.TryGetAttribute("m_state_timer",out m_state_timer);
        saveDict.TryGetAttribute("m_currentDeadDialogIndex",out m_currentDeadDialogIndex);
        saveDict.TryGetAttribute("reset_target_timer",out reset_target_timer);
        saveDict.TryGetAttribute("isBattleMoveAway",out isBattleMoveAway);
        saveDict.TryGetAttribute("battleMoveAway_timer",out battleMoveAway_timer);
        saveDict.TryGetAttribute("biteAtk_timer",out biteAtk_timer);
        saveDict.TryGetAttribute("reset_target_list_timer",out reset_target_list_timer);
    }
}
}
