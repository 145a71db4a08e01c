/*
 * Runs a boss enemy's behaviour in a Photon networked game. A state machine in Update runs only on
 * the master client and moves the boss between Ready, Rest, Normal, Rampage and Attack1_Move. In
 * those states it moves toward heroes and picks among three attacks by weighted random choice.
 * Start rescales cooldowns by settings, player count and difficulty, StartAnim plays an intro
 * dialog, and PaintingEnd sets the flag that lets Update act. The End* methods share
 * combo_times_counter and the per-attack timers to decide whether to chain another attack or rest.
 * On death an RPC plays the dead dialog and knocks down minions, and SetSaveState and RestoreState
 * persist the runtime fields under string keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    /// <summary>
    /// The initial values of the *_interval fields and choice_attack_time are multiplied in Start
    /// before first use, so changing a literal here changes the result only after that scaling.
    /// </summary>
    public class AI_Boss_DeathLord : BossAI
	{
        private Monster monster;
        private BossDeathLordAnim monsterAnim;
        /// <summary>
        /// Looked up once in Start and used everywhere for the hero list, the stage layers, the
        /// camera shake and the joystick shake.
        /// </summary>
        private DDSystem ddSystem;
        /// <summary>
        /// Starts at Ready, where Update waits until a hero is within 12 units on x or the boss has
        /// lost HP before switching to Rest.
        /// </summary>
        public DeathLordState m_state = DeathLordState.Ready;
        /// <summary>
        /// IsCanRanpage returns false while the game round is below this value, so with 2 the boss
        /// never rampages in round 1 whatever its HP.
        /// </summary>
        public int m_rampageGameRound = 2;
        private float m_rest_timer = 0;
        /// <summary>
        /// Read as a percentage of maxHp: with maxHp 1000 and 50, rampage is allowed at 500 HP or
        /// less.
        /// </summary>
        private int m_rampage_hp_percent = 50; //狂暴状态血量
        /// <summary>
        /// Set only by PaintingEnd or by RestoreState; until then Update returns at once, so the
        /// boss stays passive during the intro.
        /// </summary>
        private bool m_isStart = false;
        /// <summary>
        /// A latch that Update sets when the monster is no longer alive; after that Update returns
        /// before doing anything else on every client.
        /// </summary>
        private bool isBossDIe = false;   //判断怪物是否死亡
        /// <summary>
        /// Every random rest duration is multiplied by this value. It is 1 in Normal and
        /// rampage_idle_time_rate in Rampage, so a Range(1, 2) rest becomes 0.9 to 1.8 s while
        /// rampaging.
        /// </summary>
        private float idel_rate = 1.0f;
        /// <summary>
        /// The do_attack*_percent values are relative weights in ChoiceAttackMode, where each is
        /// multiplied by how far its cooldown has run. End* also uses attack1 against attack2 as a
        /// 40:40 split when it picks a combo follow-up.
        /// </summary>
        private int do_attack0_percent = 50;
        private int do_attack1_percent = 40;
        private int do_attack2_percent = 40;
        /// <summary>
        /// Copied into attackTimer at the end of each attack and on leaving Rest. In Rampage that
        /// timer drains only while the boss neither attacks nor moves.
        /// </summary>
        private float attackTime = 3f;
        /// <summary>
        /// The seconds between re-rolls of attackMode. Start multiplies it by CD_Interval, and
        /// again by 0.7 on Nightmare.
        /// </summary>
        private float choice_attack_time = 4.0f;
        /// <summary>
        /// The cooldown of attack0 in seconds. Attack0 loads it into attack0_timer, which Update
        /// counts down every frame.
        /// </summary>
        private float attack0_interval = 7f;
        /// <summary>
        /// Spawns the thrown object in BornReapHook and receives the fly_angle computed there.
        /// </summary>
        private Extra_DamageObject extraDamageObject;
        /// <summary>
        /// Chance out of 100 that EndAttack0 chains another attack; rampage_combo_attack0_percent
        /// replaces it while IsCanRanpage holds.
        /// </summary>
        private int combo_attack0_percent = 35;
        /// <summary>
        /// Becomes move_speed while attack0 or attack1 is winding up, and is the lunge speed in
        /// Attack0Move. The End* methods restore monster.MoveSpeed.
        /// </summary>
        private float attack0_move_speed = 3.0f;
        /// <summary>
        /// The largest dash angle from horizontal, in degrees. StartAtttack1Move clamps the initial
        /// dash direction to plus or minus this value.
        /// </summary>
        private float attack1_move_max_angle = 40f;
        /// <summary>
        /// The magnitude of speed_vec during the attack1 dash; steering renormalises the vector
        /// back to this length.
        /// </summary>
        private float attack1_move_speed = 25f;
        /// <summary>
        /// Attack1Move adds or subtracts y_a * Time.deltaTime on speed_vec.y and then renormalises,
        /// so the value bends the dash direction instead of raising its speed.
        /// </summary>
        private float y_a = 7f; // m/s^2
        /// <summary>
        /// The length of the ease-out that EndAttack1Move starts, during which the x speed falls
        /// along a sine curve to zero.
        /// </summary>
        private float attackMoveSpeedDownTime = 0.1f;
        private int combo_attack1_percent = 35;
        private float attack1_interval = 8f;
        /// <summary>
        /// The grace time after the attack1 animation stops before Update leaves Attack1_Move for
        /// Rest.
        /// </summary>
        private float attack1_move_time = 0.5f;
        private float attack2_interval = 8f;
        /// <summary>
        /// Caps, in degrees, the absolute fly_angle that BornReapHook gives the thrown object.
        /// </summary>
        private float attack2_max_angle = 25f;
        private int combo_attack2_percent = 35;
        /// <summary>
        /// Each rampage combo chance replaces its normal counterpart when IsCanRanpage holds at the
        /// end of an attack. Start also reuses the attack2 value as do_attack2_percent for three or
        /// more players or on Nightmare.
        /// </summary>
        private int rampage_combo_attack0_percent = 80;
        private int rampage_combo_attack2_percent = 60;
        private int rampage_combo_attack1_percent = 80;
        private float rampage_idle_time_rate = 0.9f;
        /// <summary>
        /// Minions tied to this boss. Start deactivates them for a single Normal-mode player, the
        /// intro plays born on them only with more than one player, and DiscoverTarget hands them
        /// the first target found.
        /// </summary>
        public List<GameObject> monster_list;
        /// <summary>
        /// Read once from ddSystem.heros.Count in Start; later joins or leaves do not change it.
        /// </summary>
        private int player_num;
        public GameObject skull_bronzeGuard;//亡骑·骷髅卫士
        public GameObject skull_mage_ice;
        public GameObject skull_mage_poison;
        public GameObject skull_mage_fire;
        public GameObject skull_soldier_sword;
        public GameObject solider_axe;
        /// <summary>
        /// After this many chained follow-ups, each End* method resets combo_times_counter and
        /// forces a rest.
        /// </summary>
        private int combo_max_times = 3;

        ///////////////////////////
        public List<DictionaryOfGameLanguageAndString> m_startDialog;
        /// <summary>
        /// The next entry NextStartDialog will return. It is saved and restored, so a resumed intro
        /// continues where it stopped.
        /// </summary>
        private int m_currentStartDialogIndex = 0;
        public List<DictionaryOfGameLanguageAndString> m_deadDialog;
        private int m_currentDeadDialogIndex = 0;
        /// <summary>
        /// Returns the line for the current language and then advances the index. A caller must
        /// check IsEndStartDialog first, as BeforeBossPainting does, or the list index runs past
        /// the end.
        /// </summary>
        private string NextStartDialog()
        {
            return m_startDialog[m_currentStartDialogIndex++][GameSettingMgr.singleton.language];
        }
        /// <summary>
        /// True once every start line has been consumed; an empty list is already at the end, so no
        /// intro line is shown.
        /// </summary>
        private bool IsEndStartDialog()
        {
            if (m_currentStartDialogIndex >= m_startDialog.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same contract as NextStartDialog, but for the dead dialog that MonsterDead reads.
        /// </summary>
        private string NextDeadDialog()
        {
            return m_deadDialog[m_currentDeadDialogIndex++][GameSettingMgr.singleton.language];
        }
        /// <summary>
        /// True once every dead line has been shown; an empty m_deadDialog skips straight to the
        /// knockdown step.
        /// </summary>
        private bool IsEndDeadDialog()
        {
            if (m_currentDeadDialogIndex >= m_deadDialog.Count)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The order matters: CD_Interval scaling runs before the Nightmare multipliers, so the two
        /// compound. With CD_Interval 1.0 on Nightmare, attack2_interval becomes 8 * 1.0 * 0.5 = 4
        /// s and choice_attack_time becomes 4 * 0.7 = 2.8 s.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            monster = this.GetComponent<Monster>();
            monsterAnim = this.GetComponent<BossDeathLordAnim>();
            // Keeps the boss in its inactive pose until the intro coroutine or StopPainting calls
            // born.
            monsterAnim.unactivated();
            extraDamageObject = this.GetComponent<Extra_DamageObject>();
            // The boss's normal movement speed. Attacks overwrite move_speed temporarily and the
            // End* methods reset it from monster.MoveSpeed.
            move_speed = monster.MoveSpeed;
            player_num = ddSystem.heros.Count;
            // With exactly one hero on Normal difficulty every minion is deactivated.
            if (player_num == 1 && GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Normal)
            {
                for (int i = 0; i < monster_list.Count; i++)
                {
                    monster_list[i].SetActive(false);
                }
            }
            attack0_interval = attack0_interval * GameSettingMgr.singleton.CD_Interval;
            attack1_interval = attack1_interval * GameSettingMgr.singleton.CD_Interval;
            attack2_interval = attack2_interval * GameSettingMgr.singleton.CD_Interval;
            choice_attack_time = choice_attack_time * GameSettingMgr.singleton.CD_Interval;


            // Three or more heroes raise the attack2 weight from 40 to 60, so the thrown attack is
            // picked more often.
            if (player_num >= 3)
            {
                do_attack2_percent = rampage_combo_attack2_percent;
            }
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                attack0_interval = attack0_interval * 0.9f;
                attack1_interval = attack1_interval * 0.8f;
                attack2_interval = attack2_interval * 0.5f;

                do_attack2_percent = rampage_combo_attack2_percent;
                choice_attack_time = choice_attack_time * 0.7f;
                // Nightmare sets the boomerang's turn_timer to 5 for every throw; in other modes
                // Attack2 and OnEventSetAttackTarget set it only during Rampage.
                this.GetComponent<Extra_DamageObject>().extra_damageObject.GetComponent<DeathLordBoomerang>().turn_timer = 5;
            }
        }

        public override void StartAnim()
        {
            base.StartAnim();
            // The coroutine is started by its string name, which Unity requires for
            // StopCoroutine("BeforeBossPainting") in StopPainting to stop it.
            StartCoroutine("BeforeBossPainting");
        }

        /// <summary>
        /// Plays the intro on a fixed timeline: 1.5 s, then 4 s per start line, hide the box, 0.3
        /// s, born, 0.2 s, shake. With two lines, born fires at 1.5 + 8 + 0.3 = 9.8 s and the shake
        /// fires at 10.0 s.
        /// </summary>
        IEnumerator BeforeBossPainting()
        {
            monsterAnim.EventPainting();
            yield return new WaitForSeconds(1.5f);
            while (!IsEndStartDialog())
            {
                monsterAnim.Talking();
                monster.Talking(NextStartDialog(), true, false);
                yield return new WaitForSeconds(4.0f);
            }
            // The dialog box is hidden only if the monster has one.
            if (null != monster.dialogBox)
            {
                monster.dialogBox.HideDialog();
            }
            yield return new WaitForSeconds(0.3f);
            monsterAnim.born();
            yield return new WaitForSeconds(0.2f);
            ddSystem.camCtrl.Shake(0.5f, 0.05f);
            ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            // Minions come to life together with the boss only in multi-player, matching Start,
            // which can disable them for a single player.
            if (player_num > 1)
            {
                foreach (GameObject item in monster_list)
                {
                    item.GetComponent<MonsterAnim>().born();
                }
            }

        }

        /// <summary>
        /// Skips the intro: it stops the coroutine by name, ends any speech, and calls born and the
        /// shake only if the boss has not been born yet, so the shake is not played twice.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("BeforeBossPainting");
            monster.EndTalking();
            if (!monsterAnim.IsHadBorn())
            {
                monsterAnim.born();
                ddSystem.camCtrl.Shake(0.5f, 0.05f);
                ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
            if (player_num > 1)
            {
                foreach (GameObject item in monster_list)
                {
                    item.GetComponent<MonsterAnim>().born();
                }
            }
        }
        [DoNotRename]
        public override void PaintingEnd()
        {
            // Setting m_isStart here is what lets Update run the state machine.
            base.PaintingEnd();
            m_isStart = true;
        }

        /// <summary>
        /// Runs on every client through OnEventBossDieOnLocal. It plays the hit animation, sets
        /// isDead to 3, places the gold chest spawn point, freezes the minions, shows the dead
        /// dialog at 4 s per line, knocks the minions down and finally plays the death and drops
        /// souls.
        /// </summary>
        IEnumerator MonsterDead()
        {
            this.GetComponent<Animator>().Play("beAttackedA", 0, 0);
            monsterAnim.SetIntParament("isDead", 3);
            BossStageCtrl bossStageCtrl = GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>();
            Vector3 pos = transform.position;
            // Clamps the chest spawn point to x in [-8.5, 17.5] and y in [-2.0, 2.5]; a boss dying
            // at (20, 3) puts the chest at (17.5, 2.5).
            if (pos.x < -8.5f)
            {
                pos.x = -8.5f;
            }
            if (pos.x > 17.5f)
            {
                pos.x = 17.5f;
            }
            if (pos.y > 2.5f)
            {
                pos.y = 2.5f;
            }
            if (pos.y < -2.0f)
            {
                pos.y = -2.0f;
            }
            bossStageCtrl.born_gold_chest_pos.position = pos;
            // Disables the AI of every active non-boss child of the monster layer, so minions stop
            // acting while the dead dialog plays.
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                Transform tf = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
                if (null != tf && tf.gameObject.activeInHierarchy)
                {
                    // This local named monster hides the field inside the loop, so here it is the
                    // child and not the boss.
                    Monster monster = tf.GetComponent<Monster>();
                    if (null != monster && !monster.m_isBoss)
                    {
                        monster.GetComponent<MonsterAI>().enabled = false;
                    }
                }
            }
            yield return new WaitForSeconds(1.0f);
            while (!IsEndDeadDialog())
            {
                monster.Talking(NextDeadDialog(), true, false);
                yield return new WaitForSeconds(4.0f);
            }
            monster.EndTalking();
            // A second pass over the same layer kills each still-active minion and knocks it away
            // from the boss.
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                Transform tf = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
                if (null != tf && tf.gameObject.activeInHierarchy)
                {
                    Monster monster = tf.GetComponent<Monster>();
                    if (null != monster && !monster.m_isBoss)
                    {
                        monster.IsAlive = false;
                        Vector3 hv = Vector3.zero;
                        // hv carries only the sign of the knockback: -1 when the boss stands to
                        // the right of the minion, otherwise +1.
                        if (this.transform.localPosition.x > monster.transform.localPosition.x)
                        {
                            hv.x = -1;
                        }
                        else
                        {
                            hv.x = 1;
                        }
                        monster.HardValueHandle(2, 0, hv, 0.5f, 10, 0.8f);
                        // DontRequireReceiver makes Unity skip children that have no
                        // CreatureBeAttacked method instead of logging an error.
                        monster.gameObject.BroadcastMessage("CreatureBeAttacked", hv.x, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            // The boss dies 0.5 s after the minions are knocked down, which gives their knockback
            // time to play first.
            yield return new WaitForSeconds(0.5f);
            monsterAnim.die();
            monster.SoulDrop();

        }

        /// <summary>
        /// The base call runs on every client; only the master then disables the AI of every
        /// non-boss child and puts it into idle. Unlike MonsterDead, this loop also touches
        /// inactive children.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            Debug.Log("BossDie");
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
            {
                Transform tf = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
                if (null != tf)
                {
                    Monster monster = tf.GetComponent<Monster>();
                    if (null != monster && !monster.m_isBoss)
                    {
                        monster.GetComponent<MonsterAI>().enabled = false;
                        monster.GetComponent<MonsterAnim>().idle();
                    }
                }
            }

        }
        [PunRPC]
        protected override void OnEventBossDieOnLocal()
        {
            base.OnEventBossDieOnLocal();
            StartCoroutine(MonsterDead());
        }






        /// <summary>
        /// Gives the target to each minion that is present and active. A destroyed minion
        /// GameObject compares equal to null in Unity and is skipped.
        /// </summary>
        private void DiscoverTarget(Transform target)
        {
            foreach (GameObject minion in monster_list)
            {
                if (null != minion)
                {
                    if (minion.activeInHierarchy)
                    {
                        minion.GetComponent<MonsterAI>().setAttackTarget(target);
                    }
                }
            }
        }

        /// <summary>
        /// The gates run in order: network object active, intro finished, not already dead. The
        /// death latch is set before the master check so every client stops updating. The cooldowns
        /// tick before the stagger check, so they keep running while the boss is stunned.
        /// </summary>
        private void Update()
        {
            if(!photonView.isActived)
            {
                return;
            }

            if (!m_isStart)
            {
                return;
            }
            if (isBossDIe)
            {
                return;
            }
            if (!monster.IsAlive)
            {
                isBossDIe = true;
            }
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            attack0_timer -= Time.deltaTime;
            attack1_timer -= Time.deltaTime;
            attack2_timer -= Time.deltaTime;
            if (monsterAnim.isBeAttacked() || monsterAnim.isBeKnockedDown())
            {
                return;
            }
            // While the attack1 animation plays, the state is forced to Attack1_Move whatever it
            // was, so the dash movement takes over.
            if (monsterAnim.IsDoingAttack1())
            {
                m_state = DeathLordState.Attack1_Move;
            }
            // The boss wakes when any hero is within 12 units on x, or when heros[0] exists and
            // the boss has lost HP. The second check indexes heros[0] directly, so the list must
            // hold at least one entry.
            if (m_state == DeathLordState.Ready)
            {
                foreach (Hero player in ddSystem.heros)
                {
                    if (player != null && Mathf.Abs(player.transform.position.x - this.transform.position.x) < 12.0f)
                    {
                        m_state = DeathLordState.Rest;
                        DiscoverTarget(player.transform);
                        break;
                    }
                }
                if(ddSystem.heros[0] != null && monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    DiscoverTarget(ddSystem.heros[0].transform);
                    m_state = DeathLordState.Rest;
                    return;
                }
            }
            else if (m_state == DeathLordState.Rest)
            {
                // Stays idle until m_rest_timer runs out, then reloads attackTimer and calls
                // ChoiceAttackMode. That call sets the state to Normal or Rampage whenever a move
                // target exists.
                monsterAnim.idle();
                if (m_rest_timer > 0)
                {
                    m_rest_timer -= Time.deltaTime;
                    return;
                }
                attackTimer = attackTime;
                ChoiceAttackMode();

            }
            else if (m_state == DeathLordState.Normal)
            {
                // Per frame, Normal re-rolls the attack, steps the movement and tries the chosen
                // attack, in that order.
                idel_rate = 1;
                ChoiceAttackMode();
                NormalMove();
                Attack();
            }
            else if (m_state == DeathLordState.Attack1_Move)
            {
                // While the attack1 animation or a transition is running, the grace timer is
                // refilled and the dash is driven. Once the animation ends, the state waits
                // attack1_move_time (0.5 s) and then rests for 0.5 to 1.0 s * idel_rate.
                if (monsterAnim.IsDoingAttack1() || monsterAnim.animator.IsInTransition(0))
                {
                    attack1_move_timer = attack1_move_time;
                    Attack1Move();
                    return;
                }
                else
                {
                    attack1_move_timer -= Time.deltaTime;
                    if (attack1_move_timer < 0)
                    {
                        m_state = DeathLordState.Rest;
                        m_rest_timer = Random.Range(0.5f, 1.0f) * idel_rate;
                        return;
                    }
                }
            }
            else if (m_state == DeathLordState.Rampage)
            {
                // attackTimer drains only while the boss is idle and not moving, so with
                // attackTime 3 the boss rests after 3 s without attacking. Otherwise it acts like
                // Normal.
                idel_rate = rampage_idle_time_rate;
                if (!monsterAnim.isAttacking() && !monsterAnim.IsMoving())
                {
                    attackTimer -= Time.deltaTime;
                    if (attackTimer <= 0)
                    {
                        m_state = DeathLordState.Rest;
                        m_rest_timer = Random.Range(0.5f, 1.0f) * idel_rate;
                        return;
                    }
                }
                ChoiceAttackMode();
                NormalMove();
                Attack();
            }
        }

        /// <summary>
        /// Re-picks the target every 1 to 2 s. A dead target is dropped and replaced by the nearest
        /// hero; otherwise a random hero discovered within 8 units replaces it, and the current
        /// target is kept if none is found. Movement then stops late in each attack: attack1 past
        /// 40% of its animation, attack0 past 50%, attack2 past 60%.
        /// </summary>
        private void NormalMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || null == move_target)
            {
                if (reset_move_target_timer < 0 && null != move_target)
                {
                    Creature _target = move_target.GetComponent<Creature>();
                    if (null != _target && !_target.IsAlive)
                    {
                        move_target = null;
                    }
                }

                // One float argument selects the float overload of Random.Range, so the delay is
                // any value from 1 to 2 s, not an integer.
                reset_move_target_timer = Random.Range(1, 2.0f);
                if (null == move_target)
                {
                    move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform);
                }
                else
                {
                    Transform tf = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 8.0f);
                    if (null != tf)
                    {
                        move_target = tf;
                    }
                }
            }
            if (null == move_target)
                return;
            if (monsterAnim.IsDoingAttack1() && monsterAnim.cur_stateInfo.normalizedTime > 0.4f)
            {
                return;
            }
            if (monsterAnim.IsDoingAttack0() && monsterAnim.cur_stateInfo.normalizedTime > 0.5f)
            {
                return;
            }
            if (monsterAnim.IsDoingAttack2() && monsterAnim.cur_stateInfo.normalizedTime > 0.6f)
            {
                return;
            }
            if (m_moveType == MonsterMoveType.Normal)
            {
                MoveToTargetYPredered();
            }
            else if (m_moveType == MonsterMoveType.BlockMove)
            {
                UpdateBlockMove();
            }
            // A blocked frame switches to block movement for 2 s. beginBlockMove ignores repeat
            // calls while block movement is already active.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }

        /// <summary>
        /// Aims 3 units short of the target on the boss's side of it: with the target at x = 10 and
        /// the boss at x = 4, the aim point is x = 7. Reaching within 0.5 of that point rests the
        /// boss for 0.4 to 0.8 s, clears the target and zeroes all three cooldowns, so the next
        /// choice can attack at once.
        /// </summary>
        private void MoveToTargetYPredered()
        {
            Vector3 pos = move_target.position;
            Vector3 targetDiffPos = move_target.position - this.transform.position;
            if (targetDiffPos.x > 0)
            {
                pos.x = pos.x - 3;
            }
            else
            {
                pos.x = pos.x + 3;
            }
            float dis = MyMath.Distance(pos, this.transform.position);
            // While attacking it keeps drifting toward the aim point and may turn, but skips the
            // arrival check and the move animation.
            if (monsterAnim.isAttacking())
            {
                Vector2 _moveDiff = (Vector2)MyAI.moveToTargetYPreferred(pos, this.transform.position, move_speed);
                monster.moveHandler.offset_x = _moveDiff.x;
                monster.moveHandler.offset_y = _moveDiff.y;
                // A negative product means the target lies behind the facing direction, so the
                // move handler is asked to turn.
                if (targetDiffPos.x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }

                return;
            }
            if (dis < 0.5f)
            {
                m_state = DeathLordState.Rest;
                m_rest_timer = Random.Range(0.4f, 0.8f) * idel_rate;
                move_target = null;
                attack0_timer = 0;
                attack1_timer = 0;
                attack2_timer = 0;
                return;
            }
            // The offsets are applied only when monsterAnim.move() returns true.
            if (monsterAnim.move())
            {
                Vector2 moveDiff = MyAI.moveToTargetYPreferred(pos, this.transform.position, move_speed);
                monster.moveHandler.offset_x = moveDiff.x;
                monster.moveHandler.offset_y = moveDiff.y;

                if (targetDiffPos.x * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
            }
        }

        /// <summary>
        /// Does nothing without a target or when block movement is already active, so repeated
        /// blocked frames do not restart the timer. It records whether the target lies above or
        /// below and left or right of the boss.
        /// </summary>
        protected void beginBlockMove(float time)
        {
            if (null == move_target)
                return;
            if (MonsterMoveType.BlockMove == m_moveType)
            {
                return;
            }
            blockMove_timer = time;
            m_moveType = MonsterMoveType.BlockMove;
            if (move_target.position.y > this.transform.position.y)
            {
                blockMove_target_dir_in_y = DIR.UP;
            }
            else
            {
                blockMove_target_dir_in_y = DIR.DOWN;
            }
            if (move_target.position.x > this.transform.position.x)
            {
                blockMove_target_dir_in_x = DIR.RIGHT;
            }
            else
            {
                blockMove_target_dir_in_x = DIR.LEFT;
            }
        }

        /// <summary>
        /// The timer running out switches back to Normal, but this frame still moves. NormalMove
        /// calls this only with a non-null move_target, which the method reads directly.
        /// </summary>
        private void UpdateBlockMove()
        {
            blockMove_timer -= Time.deltaTime;
            if (blockMove_timer < 0)
            {
                m_moveType = MonsterMoveType.Normal;
            }
            if (monsterAnim.move())
            {
                blockMove_moveDiffTimer -= Time.deltaTime;
                Vector3 pos = move_target.position;
                float d = pos.x - this.transform.position.x;
                float dist = MyMath.Distance(pos, this.transform.position);
                // The escape direction is recomputed only every 0.6 s and reused in between.
                if (blockMove_moveDiffTimer < 0)
                {
                    blockMove_moveDiffTimer = 0.6f;
                    blockMove_moveDiff = Vector2.zero;

                    // If the side behind the boss is blocked, it steps 3.5 forward in the facing
                    // direction. If only the side ahead is blocked, it steps 3.5 backward. In both
                    // cases it heads toward the target's y.
                    if ((!monster.moveHandler.canLeft && monster.getDir() > 0) || (!monster.moveHandler.canRight && monster.getDir() < 0))
                    {
                        blockMove_moveDiff.x = 3.5f * monster.getDir();
                        blockMove_moveDiff.y = move_target.position.y - this.transform.position.y;
                    }
                    else if (!monster.moveHandler.canLeft || !monster.moveHandler.canRight)
                    {
                        blockMove_moveDiff.x = -3.5f * monster.getDir();
                        blockMove_moveDiff.y = move_target.position.y - this.transform.position.y;
                    }
                    else
                    {
                        blockMove_moveDiff.x = move_target.position.x - this.transform.position.x;
                        blockMove_moveDiff.y = move_target.position.y - this.transform.position.y;
                        // With both sides free it heads straight at the target and returns to
                        // Normal movement once within 0.8 units.
                        if (dist < 0.8f)
                        {
                            m_moveType = MonsterMoveType.Normal;
                        }
                    }
                    // Tripling y favours vertical escape before normalising to monster.MoveSpeed.
                    // A diff of (3.5, 1) becomes (3.5, 3), about (0.76, 0.65) * MoveSpeed.
                    blockMove_moveDiff.y = blockMove_moveDiff.y * 3;
                    blockMove_moveDiff = blockMove_moveDiff.normalized * monster.MoveSpeed;

                }
                monster.moveHandler.offset_x = blockMove_moveDiff.x;
                monster.moveHandler.offset_y = blockMove_moveDiff.y;

                if (d * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
            }
        }

        /// <summary>
        /// Needs both the round threshold and low HP. With maxHp 1000, HP 500 allows rampage and HP
        /// 501 does not.
        /// </summary>
        private bool IsCanRanpage()
        {
            if (ddSystem.gameDataMgr.GetGameRound() < m_rampageGameRound)
            {
                return false;
            }
            return !(monster.propertiesInspector.CurrentHp > monster.propertiesInspector.maxHp * m_rampage_hp_percent / 100);
        }

        // choice attack
        private void ChoiceAttackMode()
        {
            // Runs every frame in Rest, Normal and Rampage. It fills move_target with the nearest
            // hero when empty and replaces a dead attackTraget. It then always sets the state to
            // Rampage or Normal, which is how Rest is left, and only re-rolls attackMode when
            // choice_attack_timer has run out.
            if (null == move_target)
            {
                move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, int.MaxValue);
            }
            if (null != attackTraget)
            {
                if (!attackTraget.GetComponent<Creature>().IsAlive)
                {
                    attackTraget = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, int.MaxValue);
                }
            }

            // With no hero found, the state is left unchanged and no attack is chosen.
            if (null == move_target)
                return;

            if (IsCanRanpage())
            {
                m_state = DeathLordState.Rampage;
            }
            else
            {
                m_state = DeathLordState.Normal;
            }

            if (choice_attack_timer > 0)
            {
                choice_attack_timer -= Time.deltaTime;
                return;
            }
            choice_attack_timer = choice_attack_time;
            float dist = MyMath.Distance(move_target.position, this.transform.position);

            HeroAnim move_target_anim = move_target.GetComponent<HeroAnim>();
            int attack0_base = 0;
            int attack1_base = 0;
            int attack2_base = 0;
            // Each weight is the percent times the elapsed part of its cooldown, or the full
            // interval once ready. Example: attack0 ready gives 50 * 7 = 350, attack1 with 2 s
            // left of 8 gives 40 * 6 = 240, and attack2 ready gives 40 * 8 = 320.
            if (attack0_timer < 0)
            {
                attack0_base = (int)(do_attack0_percent * attack0_interval);
            }
            else
            {
                attack0_base = (int)(do_attack0_percent * (attack0_interval - attack0_timer));
            }

            if (attack1_timer < 0)
            {
                attack1_base = (int)(do_attack1_percent * attack1_interval);
            }
            else
            {
                attack1_base = (int)(do_attack1_percent * (attack1_interval - attack1_timer));
            }

            if (attack2_timer < 0)
            {
                attack2_base = (int)(do_attack2_percent * attack2_interval);
            }
            else
            {
                attack2_base = (int)(do_attack2_percent * (attack2_interval - attack2_timer));
            }

            // A target more than 5 units away that is itself attacking quadruples the dash weight,
            // favouring attack1 to close the gap.
            if (dist > 5.0f && null != move_target_anim && move_target_anim.isAttacking())
            {
                attackMode = AttackMode.Attack1;
                attack1_base *= 4;
            }
            int totalBase = attack0_base + attack1_base + attack2_base;
            // The integer Random.Range excludes its maximum. With a total of 910, rolls 0 to 349
            // choose attack0 and 350 to 589 choose attack1, the rest attack2. If every weight is 0
            // the roll is 0 and attack2 is chosen.
            int choicePoint = Random.Range(0, totalBase);
            if (choicePoint < attack0_base)
            {
                attackMode = AttackMode.Attack0;
                return;
            }
            if (choicePoint < (attack0_base + attack1_base))
            {
                attackMode = AttackMode.Attack1;
                return;
            }
            attackMode = AttackMode.Attack2;
        }
        //attack mode
        private void Attack()
        {
            // Each attack checks its own cooldown, so calling this every frame starts nothing
            // until the chosen attack is ready.
            if (attackMode == AttackMode.Attack0)
            {
                Attack0();
            }
            else if (attackMode == AttackMode.Attack1)
            {
                Attack1();
            }
            else if (attackMode == AttackMode.Attack2)
            {
                Attack2();
            }
        }

        /// <summary>
        /// Returns true only when attack0 actually starts. The first alive hero within 4 units on x
        /// and 1.5 on y qualifies. If no hero is in range, choice_attack_timer loses 0.5 s so the
        /// choice is re-rolled sooner.
        /// </summary>
        private bool Attack0()
        {
            if (attack0_timer > 0)
            {
                return false;
            }
            bool isCanAtk = false;
            bool needTurn = false;
            foreach (Hero player in ddSystem.heros)
            {
                if (!player.IsAlive)
                {
                    continue;
                }
                Vector3 pos = player.transform.position;
                float delta_x = pos.x - this.transform.position.x;
                float delta_y = pos.y - this.transform.position.y;
                float absX = Mathf.Abs(delta_x);
                float absY = Mathf.Abs(delta_y);
                if (absX < 4f && absY <= 1.5f)
                {
                    isCanAtk = true;
                    // The boss turns only if the hero is behind it and no attack is already
                    // playing.
                    if (delta_x * monster.getDir() < 0 && !monsterAnim.isAttacking())
                    {
                        needTurn = true;
                    }
                    break;
                }
            }
            if (isCanAtk)
            {
                if (!monsterAnim.isAttacking())
                {
                    monsterAnim.attack0();
                    if (needTurn)
                    {
                        monster.changeDir(-monster.getDir());
                    }
                    // Starts the cooldown and slows movement to attack0_move_speed for the swing.
                    attack0_timer = attack0_interval;
                    move_speed = attack0_move_speed;
                    return true;
                }
            }
            else
            {
                choice_attack_timer -= 0.5f;
            }
            return false;

        }

        /// <summary>
        /// Master only. During the first 45% of an attack animation it lunges at move_target.
        /// Beyond 3 units on x both offsets are set; closer than that only the y offset is set, and
        /// within 0.6 units the vector is reversed, so the boss backs off vertically.
        /// </summary>
        private void Attack0Move()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (null == move_target)
            {
                move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, int.MaxValue);
            }
            if (monsterAnim.isAttacking() && monsterAnim.cur_stateInfo.normalizedTime < 0.45f)
            {
                Vector3 pos1 = move_target.position;
                float delta_x = pos1.x - this.transform.position.x;
                float absX = Mathf.Abs(delta_x);
                if (delta_x * monster.getDir() < 0)
                {
                    monster.changeDir(-monster.getDir());
                }
                Vector3 moveDiff = pos1 - this.transform.position;
                moveDiff = moveDiff.normalized * attack0_move_speed;
                if (absX < 3)
                {
                    if (absX <= 0.6f)
                    {
                        moveDiff = moveDiff * -1.0f;
                    }
                }
                else
                {
                    monster.moveHandler.offset_x = moveDiff.x;
                }
                monster.moveHandler.offset_y = moveDiff.y;
            }
        }

        [DoNotRename]
        private void EndAttack0()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            m_moveType = MonsterMoveType.Normal;
            int t = UnityEngine.Random.Range(0, 100);
            int p = combo_attack0_percent;
            attackTimer = attackTime;
            move_speed = monster.MoveSpeed;
            m_state = DeathLordState.Normal;
            if (IsCanRanpage())
            {
                m_state = DeathLordState.Rampage;
                p = rampage_combo_attack0_percent;
            }
            // The chain first retries attack0 with its cooldown cleared. If no hero is in reach,
            // it picks attack1 or attack2 by their weights and clears that cooldown. Resetting
            // choice_attack_timer keeps ChoiceAttackMode from overriding the pick.
            if (t < p && combo_times_counter < combo_max_times)
            {
                combo_times_counter++;
                attack0_timer = 0;
                if (Attack0())
                {
                    attackMode = AttackMode.Attack0;
                }
                else
                {
                    if (UnityEngine.Random.Range(0, do_attack1_percent + do_attack2_percent) < do_attack1_percent)
                    {
                        attack1_timer = 0;
                        attackMode = AttackMode.Attack1;
                    }
                    else
                    {
                        attack2_timer = 0;
                        attackMode = AttackMode.Attack2;
                    }
                }
                choice_attack_timer = choice_attack_time;
            }
            else if (combo_times_counter >= combo_max_times)
            {
                m_state = DeathLordState.Rest;
                combo_times_counter = 0;
                m_rest_timer = UnityEngine.Random.Range(1, 2.0f) * idel_rate;
            }
            else
            {
                if (UnityEngine.Random.Range(0, 100) < 30)
                {
                    m_state = DeathLordState.Rest;
                    m_rest_timer = UnityEngine.Random.Range(1, 2.0f) * idel_rate;
                }
            }
        }

        /// <summary>
        /// Waits for the cooldown before looking for a dash target.
        /// </summary>
        private void Attack1()
        {
            if (attack1_timer > 0)
            {
                return;
            }
            DoAttack1();
        }

        private void DoAttack1()
        {
            // A hero qualifies when alive, within 10 units on x, and either inside a 1 by 1 box or
            // with |dy| < 0.5 * |dx|, a cone of about 26.6 degrees. At dx = 6 a hero with dy = 2.5
            // qualifies and one with dy = 3.5 does not.
            List<Hero> enterList = new List<Hero>();
            foreach (Hero player in ddSystem.heros)
            {
                if (player.IsAlive)
                {
                    Vector3 pos = player.transform.position;
                    float delta_x = pos.x - this.transform.position.x;
                    float delta_y = pos.y - this.transform.position.y;
                    float a = Mathf.Abs(delta_x);
                    float b = Mathf.Abs(delta_y);
                    if (a < 10)
                    {
                        if ((a < 1f && b < 1f) || b < 0.5f * a)
                        {
                            enterList.Add(player);
                        }
                    }
                }
            }
            if (enterList.Count > 0)
            {
                // Picks a random qualifying hero as attackTraget, which StartAtttack1Move and
                // Attack1Move then use for aiming.
                int rd = Random.Range(0, enterList.Count);
                attackTraget = enterList[rd].transform;
                Vector3 dir = attackTraget.position - this.transform.position;

                if (!monsterAnim.isAttacking())
                {
                    if (dir.x * monster.getDir() < 0)
                    {
                        monster.changeDir(-monster.getDir());
                    }
                    monsterAnim.attack1();
                    move_speed = attack0_move_speed;
                    attack1_timer = attack1_interval;
                    attack1_move_timer = attack1_move_time;
                }
            }
            else
            {
                // With no hero in the cone the re-roll comes 0.5 s sooner, as in Attack0.
                choice_attack_timer -= 0.5f;
            }
        }


        [DoNotRename]
        private void StartAtttack1Move()
        {
            monster.m_isCalculHardValue = false;
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            m_state = DeathLordState.Attack1_Move;
            isAttackMove = true;
            attackMoveSpeedDownTimer = 0;
            Vector3 dir = attackTraget.position - this.transform.position;
            float a = Mathf.Abs(dir.x);
            float b = Mathf.Abs(dir.y);
            if (!(a < 10 && b < 0.5f * a))
            {
                attackTraget = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, int.MaxValue);
                if (null != attackTraget)
                {
                    dir = attackTraget.position - this.transform.position;
                }
            }
            // The direction's angle from horizontal is folded into 0 to 90 degrees and clamped to
            // attack1_move_max_angle, keeping its sign.
            float angle = Mathf.Atan2(dir.y, dir.x);
            float d = Mathf.Abs(angle * Mathf.Rad2Deg);
            float angle_rad = attack1_move_max_angle * Mathf.Deg2Rad;
            if (d > 90)
            {
                d = 180 - d;
            }
            float finalAngle = angle;
            if (d > attack1_move_max_angle)
            {
                if (finalAngle < 0)
                {
                    angle_rad = -angle_rad;
                }
                finalAngle = angle_rad;
            }
            // Facing +1 toward a target at (5, 2): the angle is 21.8 degrees, its tan is 0.4, and
            // speed_vec becomes (25, 25 * 0.4 * 0.8) = (25, 8).
            speed_vec = new Vector2(attack1_move_speed * monster.getDir(), attack1_move_speed * Mathf.Tan(finalAngle) * monster.getDir() * 0.8f);
        }

        [DoNotRename]
        private void EndAttack1Move()
        {
            monster.m_isCalculHardValue = true;
            Transform damageObj = monster.transform.Find("noumenon/damageObject");
            DamageInfo damageInfo = damageObj.GetComponent<DamageInfo>();
            damageInfo.damage = damageInfo.damage + 10;
            damageInfo.damage_width = 2.0f;
            damageInfo.hard_value = 25;

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // The master starts the ease-out that Attack1Move plays on the dash speed.
            attackMoveSpeedDownTimer = attackMoveSpeedDownTime;

        }

        [DoNotRename]
        private void EndAttack1()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            int t = UnityEngine.Random.Range(0, 100);
            int m = combo_attack1_percent;
            attackTraget = null;
            attackTimer = attackTime;
            move_speed = monster.MoveSpeed;
            m_state = DeathLordState.Normal;
            if (IsCanRanpage())
            {
                m_state = DeathLordState.Rampage;
                m = rampage_combo_attack1_percent;
            }
            if (t < m && combo_times_counter < combo_max_times)
            {
                attack0_timer = 0;
                combo_times_counter++;
                if (Attack0())
                {
                    attackMode = AttackMode.Attack0;
                }
                else
                {
                    if (UnityEngine.Random.Range(0, do_attack1_percent + do_attack2_percent) < do_attack1_percent)
                    {
                        attack1_timer = 0;
                        attackMode = AttackMode.Attack1;
                    }
                    else
                    {
                        attack2_timer = 0;
                        attackMode = AttackMode.Attack2;
                    }
                }
                choice_attack_timer = choice_attack_time;
            }
            else if (combo_times_counter >= combo_max_times)
            {
                combo_times_counter = 0;
                m_state = DeathLordState.Rest;
                m_rest_timer = UnityEngine.Random.Range(0.8f, 2.0f) * idel_rate;
            }
            else
            {
                if (UnityEngine.Random.Range(0, 100) < 30)
                {
                    m_state = DeathLordState.Rest;
                    m_rest_timer = UnityEngine.Random.Range(0.8f, 1.5f) * idel_rate;
                }
            }
        }

        /// <summary>
        /// Acts only while the attack1 animation plays. With isAttackMove on it drives the dash
        /// from speed_vec; once the ease-out finishes it falls back to NormalMove.
        /// </summary>
        private void Attack1Move()
        {
            if (monsterAnim.IsDoingAttack1())
            { //reap is attacking
                if (isAttackMove)
                {
                    // The ease-out scales x speed by sin(timer / 0.1 * π/2). At 0.05 s left the
                    // factor is 0.707, so the speed is 25 * 0.707 = 17.7. At 0 the dash ends.
                    if (attackMoveSpeedDownTimer > 0)
                    {
                        attackMoveSpeedDownTimer -= Time.deltaTime;
                        if (attackMoveSpeedDownTimer <= 0)
                        {
                            attackMoveSpeedDownTimer = 0;
                            isAttackMove = false;

                        }
                        float x = Mathf.Sin(attackMoveSpeedDownTimer / attackMoveSpeedDownTime * Mathf.PI * 0.5f);
                        speed_vec.x = attack1_move_speed * x * monster.getDir();
                    }
                    if (null == attackTraget)
                    {
                        attackTraget = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, int.MaxValue);
                    }
                    float d = Mathf.Atan2(speed_vec.y, speed_vec.x);
                    d = Mathf.Abs(d);
                    if (d > 90)
                    {
                        d = 180 - d;
                    }
                    if (null != attackTraget && d < attack1_move_max_angle)
                    {
                        Vector3 dir = attackTraget.position - this.transform.position;
                        // Steers only toward a target in front of the boss and only when the
                        // headings differ by more than 3 degrees.
                        if (dir.x * monster.getDir() > 0)
                        {
                            float dir1 = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                            float angle = Mathf.Atan2(speed_vec.y, speed_vec.x) * Mathf.Rad2Deg;
                            if (Mathf.Abs(dir1 - angle) > 3)
                            {
                                // For right-pointing target directions the angles compare
                                // directly, and y grows when the target lies above the current
                                // heading.
                                if (dir1 > -90 && dir1 < 90)
                                {
                                    if (dir1 > angle)
                                    {
                                        speed_vec.y = speed_vec.y + y_a * Time.deltaTime;
                                    }
                                    else
                                    {
                                        speed_vec.y = speed_vec.y - y_a * Time.deltaTime;
                                    }
                                    speed_vec = speed_vec.normalized * attack1_move_speed;
                                }
                                else
                                {
                                    // For left-pointing directions both angles are mapped into 0
                                    // to 360 so values near ±180 compare continuously. A target at
                                    // -170 (190) against a heading of 175 decreases y, turning the
                                    // dash downward.
                                    if (dir1 < 0)
                                    {
                                        dir1 += 360;
                                    }
                                    if (angle < 0)
                                    {
                                        angle += 360;
                                    }
                                    if (dir1 < angle)
                                    {
                                        speed_vec.y = speed_vec.y + y_a * Time.deltaTime;
                                    }
                                    else
                                    {
                                        speed_vec.y = speed_vec.y - y_a * Time.deltaTime;
                                    }
                                    speed_vec = speed_vec.normalized * attack1_move_speed;
                                }

                            }
                        }
                    }
                    // The dash velocity, steered or not, is written into the move handler each
                    // frame.
                    monster.moveHandler.offset_x = speed_vec.x;
                    monster.moveHandler.offset_y = speed_vec.y;
                }
                else
                {
                    NormalMove();
                }
            }
        }

        /// <summary>
        /// Starts only when the cooldown is over and no attack is playing. It aims at the nearest
        /// hero, turns toward it, passes the target to the damage object's children, and by RPC
        /// tells every client the target and whether the boss is rampaging.
        /// </summary>
        private void Attack2()
        {
            if (attack2_timer > 0)
            {
                return;
            }
            if (!monsterAnim.isAttacking())
            {
                monsterAnim.attack2();
                attack2_timer = attack2_interval;
                if (m_state == DeathLordState.Rampage)
                {
                    // Rampage gives this throw a boomerang turn_timer of 5, as Nightmare does from
                    // Start.
                    this.GetComponent<Extra_DamageObject>().extra_damageObject.GetComponent<DeathLordBoomerang>().turn_timer = 5;
                }
                attackTraget = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, int.MaxValue);

                if (null != attackTraget)
                {
                    float pos_diff = attackTraget.position.x - this.transform.position.x;
                    if (monster.getDir() * pos_diff < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                    this.GetComponent<Extra_DamageObject>().BroadcastMessage("MsgSetupAttackTarget", attackTraget);
                    photonView.RPC("OnEventSetAttackTarget", RpcTarget.All, attackTraget.GetComponent<Creature>().NetId, m_state == DeathLordState.Rampage);
                }
            }

        }

        [DoNotRename]
        private void EndAttack2()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            int t = UnityEngine.Random.Range(0, 100);
            int m = combo_attack2_percent;
            attackTraget = null;
            attackTimer = attackTime;
            m_state = DeathLordState.Normal;
            if (IsCanRanpage())
            {
                m_state = DeathLordState.Rampage;
                m = rampage_combo_attack2_percent;
            }
            // With rampage odds at 60, a t in 0 to 59 chains when the counter is under 3. The
            // follow-up is attack1 or attack2 by their 40:40 or 40:60 weights.
            if (t < m && combo_times_counter < combo_max_times)
            {
                combo_times_counter++;
                if (UnityEngine.Random.Range(0, do_attack1_percent + do_attack2_percent) < do_attack1_percent)
                {
                    attack1_timer = 0;
                    attackMode = AttackMode.Attack1;
                }
                else
                {
                    attack2_timer = 0.5f;
                    attackMode = AttackMode.Attack2;
                }
                choice_attack_timer = choice_attack_time;
            }
            else if (combo_times_counter >= combo_max_times)
            {
                m_state = DeathLordState.Rest;
                combo_times_counter = 0;
                m_rest_timer = UnityEngine.Random.Range(1, 2.0f) * idel_rate;
            }
            else
            {
                if (UnityEngine.Random.Range(0, 100) < 30)
                {
                    m_state = DeathLordState.Rest;
                    m_rest_timer = UnityEngine.Random.Range(1, 2.0f) * idel_rate;
                }
            }
        }



        [DoNotRename]
        private void BornReapHook()
        {
            extraDamageObject.bornExtraDamageObj(Creature.CreatureType.Enemy);

            bool needTurn = false;
            Vector3 atkDir;
            if (null == attackTraget)
            {
                atkDir = this.transform.position + new Vector3((float)(monster.getDir() * 2), 0.01f, 0);
            }
            else
            {
                atkDir = attackTraget.transform.position;
            }
            float px = atkDir.x - this.transform.position.x;
            if (px == 0)
            {
                px = 0.1f;
            }
            float py = atkDir.y - this.transform.position.y;
            float angle = Mathf.Atan2(py, px) * Mathf.Rad2Deg;
            if (px * monster.getDir() < 0)
            {
                needTurn = true;
            }
            // The angle is folded to 0 to 90 degrees from horizontal, capped at 25 and signed by
            // py. A target at (-4, 1) gives 166 degrees, folded to 14. A target at (2, -3) gives
            // -56.3, capped to -25.
            float absAngle = Mathf.Abs(angle);
            if (absAngle > 90)
            {
                absAngle = 180 - absAngle;
            }
            if (absAngle < attack2_max_angle)
            {
                if (py < 0)
                {
                    extraDamageObject.fly_angle = -absAngle;
                }
                else
                {
                    extraDamageObject.fly_angle = absAngle;
                }
            }
            else
            {
                if (py < 0)
                {
                    extraDamageObject.fly_angle = -attack2_max_angle;
                }
                else
                {
                    extraDamageObject.fly_angle = attack2_max_angle;
                }
            }
            // The boss turns after the angle is computed, toward a target that lies behind it.
            if (needTurn)
            {
                monster.changeDir(-monster.getDir());
            }
        }







        /// <summary>
        /// After the base handling it counterattacks: 70% attack0 and 30% attack1, with that
        /// cooldown cleared and the state forced to Normal.
        /// </summary>
        protected override void BeAttackedManyTimes()
        {
            base.BeAttackedManyTimes();
            m_state = DeathLordState.Normal;
            if (UnityEngine.Random.Range(0, 100) < 70)
            {
                attack0_timer = 0;
                attackMode = AttackMode.Attack0;
            }
            else
            {
                attack1_timer = 0;
                attackMode = AttackMode.Attack1;
            }

        }

        [PunRPC]
        protected void OnEventSetAttackTarget(int atk_id, bool bool_flag)
        {
            PhotonView photonView = PhotonView.Find(atk_id);
            if (null != photonView)
            {
                attackTraget = photonView.transform;
            }

            if (bool_flag)
            {
                this.GetComponent<Extra_DamageObject>().extra_damageObject.GetComponent<DeathLordBoomerang>().turn_timer = 5;
            }
        }

        /// <summary>
        /// Ready waits for a hero, Rest idles on a timer, Normal and Rampage choose, move and
        /// attack, and Attack1_Move drives the dash.
        /// </summary>
        public enum DeathLordState
        {
            Ready, Rest, Normal, Rampage, Attack1_Move
        }

        protected enum MonsterMoveType
        {
            BlockMove, Normal
        }
        /// <summary>
        /// Starts as BlockMove with blockMove_timer 0, so the first UpdateBlockMove call switches
        /// back to Normal after a single frame.
        /// </summary>
        protected MonsterMoveType m_moveType = MonsterMoveType.BlockMove;
        /// <summary>
        /// The escape direction reused between the 0.6 s recomputations in UpdateBlockMove.
        /// </summary>
        Vector2 blockMove_moveDiff = Vector2.zero;
        DIR blockMove_target_dir_in_y;
        DIR blockMove_target_dir_in_x;
        private float blockMove_moveDiffTimer = 0;
        private float blockMove_timer = 0;
        /// <summary>
        /// Counts down to the next target re-pick in NormalMove, randomised to 1 to 2 s each time.
        /// </summary>
        private float reset_move_target_timer = 0;
        /// <summary>
        /// The hero being chased. NormalMove and ChoiceAttackMode refill it, and
        /// MoveToTargetYPredered clears it on arrival.
        /// </summary>
        private Transform move_target = null;
        private float move_speed = 0;


        private enum AttackMode
        {
            Attack0, Attack1, Attack2
        }
        /// <summary>
        /// Written by ChoiceAttackMode, the End* combos and BeAttackedManyTimes; Attack reads it to
        /// pick which attack to try.
        /// </summary>
        private AttackMode attackMode = AttackMode.Attack0;
        private float attackTimer = 0;
        /// <summary>
        /// Shared by the attack1 dash, Attack2, BornReapHook and the OnEventSetAttackTarget RPC.
        /// EndAttack1 and EndAttack2 clear it.
        /// </summary>
        private Transform attackTraget = null;
        /// <summary>
        /// While positive, ChoiceAttackMode keeps the current attackMode. A missed Attack0 or
        /// DoAttack1 subtracts 0.5.
        /// </summary>
        private float choice_attack_timer = 0;


        //attack0
        private float attack0_timer = 0f;

        //attack1
        private Vector3 speed_vec = Vector3.zero;
        /// <summary>
        /// True from StartAtttack1Move until the ease-out after EndAttack1Move reaches zero; while
        /// it holds, Attack1Move drives the dash velocity.
        /// </summary>
        private bool isAttackMove = false;
        private float attackMoveSpeedDownTimer = 0;
        private float attack1_timer = 0;
        private float attack1_move_timer = 0;

        private float attack2_timer = 0;

        /// <summary>
        /// Counts chained follow-ups across all three End* methods and resets to 0 when a forced
        /// rest occurs.
        /// </summary>
        private int combo_times_counter = 0;

        /// <summary>
        /// Each key must match its string in RestoreState exactly. Enums are stored as int and the
        /// Vector2 blockMove_moveDiff as a Vector3, since RestoreState reads them back that way.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_state", (int)m_state);

            saveDict.SetAttribute("m_rest_timer", m_rest_timer);
            saveDict.SetAttribute("m_isStart", m_isStart);
            saveDict.SetAttribute("isBossDIe", isBossDIe);
            saveDict.SetAttribute("idel_rate", idel_rate);
            saveDict.SetAttribute("m_currentStartDialogIndex", m_currentStartDialogIndex);
            saveDict.SetAttribute("m_currentDeadDialogIndex", m_currentDeadDialogIndex);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("blockMove_timer", blockMove_timer);
            saveDict.SetAttribute("blockMove_moveDiff", (Vector3)blockMove_moveDiff);
            saveDict.SetAttribute("blockMove_target_dir_in_y", (int)blockMove_target_dir_in_y);
            saveDict.SetAttribute("blockMove_target_dir_in_x", (int)blockMove_target_dir_in_x);
            saveDict.SetAttribute("blockMove_moveDiffTimer", blockMove_moveDiffTimer);
            saveDict.SetAttribute("m_moveType", (int)m_moveType);
            saveDict.SetAttribute("do_attack2_percent", do_attack2_percent);
            saveDict.SetAttribute("attackMode", (int)attackMode);
            saveDict.SetAttribute("attackTimer", attackTimer);
            saveDict.SetAttribute("choice_attack_timer", choice_attack_timer);
            saveDict.SetAttribute("choice_attack_time", choice_attack_time);            
            saveDict.SetAttribute("attack0_timer", attack0_timer);
            saveDict.SetAttribute("speed_vec", speed_vec);
            saveDict.SetAttribute("isAttackMove", isAttackMove);
            saveDict.SetAttribute("attackMoveSpeedDownTimer", attackMoveSpeedDownTimer);
            saveDict.SetAttribute("attack1_timer", attack1_timer);
            saveDict.SetAttribute("attack1_move_timer", attack1_move_timer);
            saveDict.SetAttribute("attack2_timer", attack2_timer);
            saveDict.SetAttribute("combo_times_counter", combo_times_counter);
        }
        /// <summary>
        /// Mirrors SetSaveState. Enums are read through int locals and cast back, and
        /// blockMove_moveDiff passes through a Vector3 temporary because it is stored as a Vector3.
        /// </summary>
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            int t = 0;
            saveDict.TryGetAttribute("m_state", out t);
            m_state = (DeathLordState)t;

            saveDict.TryGetAttribute("m_rest_timer", out m_rest_timer);
            saveDict.TryGetAttribute("m_isStart", out m_isStart);
            saveDict.TryGetAttribute("isBossDIe", out isBossDIe);
            saveDict.TryGetAttribute("idel_rate", out idel_rate);
            saveDict.TryGetAttribute("m_currentStartDialogIndex", out m_currentStartDialogIndex);
            saveDict.TryGetAttribute("m_currentDeadDialogIndex", out m_currentDeadDialogIndex);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            saveDict.TryGetAttribute("move_speed", out move_speed);
            saveDict.TryGetAttribute("blockMove_timer", out blockMove_timer);
            Vector3 ss = new Vector3();
            saveDict.TryGetAttribute("blockMove_moveDiff", ref ss);
            blockMove_moveDiff = ss;

            int b = 0;
            saveDict.TryGetAttribute("blockMove_target_dir_in_y", out b);
            blockMove_target_dir_in_y = (DIR)b;

            int x = 0;
            saveDict.TryGetAttribute("blockMove_target_dir_in_x", out x);
            blockMove_target_dir_in_x = (DIR)x;
            saveDict.TryGetAttribute("blockMove_moveDiffTimer", out blockMove_moveDiffTimer);

            int y = 0;
            saveDict.TryGetAttribute("m_moveType", out y);
            m_moveType = (MonsterMoveType)y;

            // The saved weight keeps any raise Start applied for player count or Nightmare.
            saveDict.TryGetAttribute("do_attack2_percent", out do_attack2_percent);

            int o = 0;
            saveDict.TryGetAttribute("attackMode", out o);
            attackMode = (AttackMode)o;

            saveDict.TryGetAttribute("attackTimer", out attackTimer);
            saveDict.TryGetAttribute("choice_attack_timer", out choice_attack_timer);
            // The stored choice_attack_time already includes the CD_Interval and Nightmare scaling
            // applied in Start.
            saveDict.TryGetAttribute("choice_attack_time", out choice_attack_time);
            saveDict.TryGetAttribute("attack0_timer", out attack0_timer);
            saveDict.TryGetAttribute("speed_vec", ref speed_vec);
            saveDict.TryGetAttribute("isAttackMove", out isAttackMove);
            saveDict.TryGetAttribute("attackMoveSpeedDownTimer", out attackMoveSpeedDownTimer);
            saveDict.TryGetAttribute("attack1_timer", out attack1_timer);
            saveDict.TryGetAttribute("attack1_move_timer", out attack1_move_timer);
            saveDict.TryGetAttribute("attack2_timer", out attack2_timer);
            saveDict.TryGetAttribute("combo_times_counter", out combo_times_counter);
        }
    }
}
