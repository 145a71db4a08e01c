/*
 * Runs the AI of a summoned monster on the master client, tying it to the creature that summoned
 * it. Start gathers components, plays the birth effects and calls Instantiate. Instantiate reads
 * the master from Photon instantiation data, copies its team and creature type, parents the
 * monster under a stage layer, and starts a coroutine that switches the AI on after a short delay.
 * Each frame Update refreshes the target, follows the master when there is no target, and
 * otherwise measures the offset to the target and runs the current movement mode. A movement mode
 * is started by a begin method and returns to None when its timer runs out or its goal is reached.
 * State is saved through SetSaveState and restored in two steps: PreRestoreState brings back the
 * master, then RestoreState restores the fields and runs Instantiate again.
 */
using ND;
using ExitGames.Client.Photon;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using DrareRix;

namespace Solvenex
{
    /// <summary>
    /// Base for summon behaviours. resetTarget, discoverTarget, attack and move are virtual, so a
    /// subclass can choose targets, act on doAttack and doSkill, and start movement modes through
    /// the protected begin methods. Nothing in this class sets doAttack or doSkill back to false.
    /// </summary>
    public class AI_CharacterSummon_Monster : MonoBehaviourPun, IStateSaveable
    {
        /// <summary>
        /// Creature that summoned this monster. It is set from instantiation data, by
        /// PreRestoreState or in the Inspector. Update does nothing at all while it is null, and
        /// ChangeOwnerToNull clears it on purpose.
        /// </summary>
        public Creature master;
        /// <summary>
        /// When true, Start plays the birth animation before anything else.
        /// </summary>
        public bool isNeedBorn;

        protected DDSystem ddSystem;
        protected Monster monster;
        protected MonsterAnim anim;
        protected Transform monster_layer;
        protected Transform attack_target;
        protected Transform hero_layer;
        protected Creature attack_target_creature;

        /// <summary>
        /// Seconds between target refreshes. Update reloads reset_target_timer from this value just
        /// before calling resetTarget, and the base resetTarget changes it to 0.5. So the first
        /// refresh comes after 0.1 s and later ones every 0.5 s, unless an override sets another
        /// value.
        /// </summary>
        protected float reset_target_time = 0.1f;
        protected float reset_target_timer;
        /// <summary>
        /// Becomes true on the first frame a target is present and triggers discoverTarget once. It
        /// is cleared whenever attack_target is null, so every new target after a gap triggers
        /// discovery again.
        /// </summary>
        protected bool isDiscover;
        /// <summary>
        /// Target position minus own position, recomputed each frame before move(). A positive
        /// diff_x means the target has a larger x, and the movement modes use its sign to decide
        /// when to turn.
        /// </summary>
        protected float diff_y;              //目標差
        protected float diff_y_abs;
        protected float diff_x;
        protected float diff_x_abs;
        /// <summary>
        /// Straight-line distance to the target, refreshed every frame. BlockMove ends early when
        /// this drops below 0.8.
        /// </summary>
        protected float dist_2_target;         //目標距離
        /// <summary>
        /// When true, UpdateAtkAfterHardValue raises doAttack while a hit-reaction state plays.
        /// </summary>
        protected bool isNeedAtkAfterHardValue = true;
        protected bool doAttack;
        /// <summary>
        /// attack_rate and skill_rate scale the random cooldowns in attack(). The timers start at 1
        /// s and 4 s, so the first readiness flags come that long after the AI starts.
        /// </summary>
        protected float attack_rate = 1.7f;
        protected float attack_timer = 1;
        protected bool doSkill;
        protected float skill_rate = 4;
        protected float skill_timer = 4;
        /// <summary>
        /// Distance at which the monster stops beside its master when it has no target. Start draws
        /// it once at random between 1.5 and 3.
        /// </summary>
        private float notFoundTarget_stopDist;
        /// <summary>
        /// Stays false until beginAiDelay has waited 0.3 s, and Update returns early before then.
        /// </summary>
        private bool isBegin_ai;                               //延遲一段時間
        /// <summary>
        /// Seconds the monster has been alive with the AI running. Once it passes exist_duration,
        /// Update kills the monster.
        /// </summary>
        protected float exist_duration_timer = 0;               //存在時間
        /// <summary>
        /// When false, Update takes the no-target path even if a target is held, so the monster
        /// keeps following its master.
        /// </summary>
        [NonSerialized] public bool isCanFindTarget = true;         //是否能找攻擊目標
        public float exist_duration = 40;

        /// <summary>
        /// Only one movement mode is active at a time. None makes move() do nothing, so a subclass
        /// must start a new mode to move toward the target again.
        /// </summary>
        protected MonsterMoveType m_moveType = MonsterMoveType.None;         //移動行為的種類
        protected enum MonsterMoveType
        {
            None,
            Rest,                                               //休息固定X秒
            BlockMove,                                          //找目標，但被擋住
            MoveToTargetYPrefered,        //找目標，Y差很遠，水平靠近
            MoveAwayTargetXAwayYNear,     //Away開 X readDist 差不多，Ydist很遠
            MoveAwayForTarget,            //遠離目標繞一小段再往目標走
            MoveToTargetThreeWay,         //呈現三角形的移動法
            MoveAroundForTargetOneSideAnotherWay,   //換圈移動
        };

        /// <summary>
        /// Each mode keeps its own timer and parameters below. The begin method fills them and the
        /// matching Update method counts the timer down.
        /// </summary>
        private float rest_timer = 0;
        private float moveToTargetYPrefered_timer = 0;
        private int moveToTargetYPrefered_camber = 0;                  //往ydx/5斜前前進
        private float moveToTargetYPrefered_stopDist = 0;
        private float blockMove_timer = 0;
        /// <summary>
        /// Heading used by BlockMove, rebuilt every 0.5 s and already scaled to MoveSpeed.
        /// </summary>
        private Vector2 blockMove_moveDiff = Vector2.zero;
        private DIR blockMove_target_dir_in_y = DIR.DOWN;                //X差無法到達時，只動Y的話要往哪個方向動
        private DIR blockMove_target_dir_in_x = DIR.DOWN;                //Y差無法到達時，只動X的話要往哪個方向動
        private float blockMove_moveDiffTimer = 0;                           //不一定可以找Y翻坡，所以用Timer偶爾Try看看Y
        private float MoveAwayTargetXAwayYNear_timer = 0;
        private float moveAway_timer = 0;
        private Vector3 moveAway_to_pos = Vector3.zero;
        private float moveToTargetThreeWay_timer = 0;
        /// <summary>
        /// Waypoints of the three-point route, taken in order from index 0. The list is created
        /// once and cleared on each new start.
        /// </summary>
        private List<Vector3> moveToTargetThreeWay_path;
        private float moveToTargetThreeWay_EndPoint2Target_MaxDist;
        private float MoveAroundForTargetOneSideAnotherWay_timer = 0;
        private Vector3 MoveAroundForTargetOneSideAnotherWay_toPos;

        /// <summary>
        /// Registers with the save manager while the object is enabled, so only active summons take
        /// part in save and restore.
        /// </summary>
        void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }
        void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        /// <summary>
        /// Relies on a scene object named "system" that carries a DDSystem, and on Monster and
        /// MonsterAnim components on the same object.
        /// </summary>
        protected virtual void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            monster = GetComponent<Monster>();
            anim = GetComponent<MonsterAnim>();

            // Plays the birth animation only when the summon is flagged to need it.
            if (isNeedBorn) { anim.born(); };
            // A float Random.Range can return any value from 1.5 to 3, including both ends.
            notFoundTarget_stopDist = UnityEngine.Random.Range(1.5f, 3);

            //召喚煙霧
            if (!transform.name.Contains("slime"))
                ddSystem.effectsMgr.getEffectByName("summon_effect").transform.position = this.transform.position;

            // Must run after the components above are found, because Instantiate reads monster and
            // ddSystem.
            Instantiate();

            // In PvP mode the body gets an outline whose colour is the master's team value cast to
            // the outline colour enum. This needs master to be set by now, because
            // master.MyTeamType is read.
            if(ddSystem.pvpMgr.getIsPVPMode)
            {
                if (null != monster.NoumenonTransform)
                {
                    //outline
                    Outline outline_component = monster.NoumenonTransform.gameObject.AddComponent<Outline>();
                    outline_component.color = (Outline.OutlineColorType)master.MyTeamType;
                    outline_component.owner_photonview = master.photonView;
                }
                else
                {
                    Debug.LogError(gameObject.name + " noumenon is empty");
                }
            }                
        }

        /// <summary>
        /// Finds the master, aligns team and creature type, and chooses the parent layer.
        /// RestoreState also calls it again after a load.
        /// </summary>
        private void Instantiate()
        {
            //導入主人
            if (photonView.InstantiationData != null)
            {
                // The instantiation data is parsed into an EntityToken whose sync_view_id is the
                // PhotonView id of the summoner. That view is looked up in the current room, and
                // its Creature becomes the master.
                EntityToken token = new EntityToken(photonView.InstantiationData);
                int master_id = token.sync_view_id;
                GameObject go = PhotonView.Find(master_id).gameObject;
                master = go.GetComponent<Creature>();
            }

            // A summon of a Player-type master goes under the hero layer and anything else under
            // the monster layer. With no master it falls back to the hero layer.
            if (master != null)
            {
                monster.MyTeamType = master.MyTeamType;
                monster.MyCreateureType = master.MyCreateureType;

                if (master.MyCreateureType == Creature.CreatureType.Player)
                {
                    transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
                }
                else
                {
                    transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                }
            }
            else
            {
                transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
            }

            //如果是虛假人物
            Extra_DamageObject extra_damage_owner = master?.GetComponent<Extra_DamageObject>();
            Extra_DamageObject extra_damage_self = transform.GetComponent<Extra_DamageObject>();
            if (extra_damage_owner && extra_damage_self)
            {
                extra_damage_self.isFallenHunter = extra_damage_owner.isFallenHunter;
            }

            // The AI is switched on in a coroutine rather than here, so the birth animation and
            // effects can start first.
            StartCoroutine(beginAiDelay());
        }

        /// <summary>
        /// Timeline from the start of the coroutine: at 0.3 s the AI starts. At 0.9 s the damage
        /// object takes the monster's team and the layer, creature type and collider tags are set
        /// by the master's type.
        /// </summary>
        private IEnumerator beginAiDelay()
        {
            yield return new WaitForSeconds(0.3f);
            isBegin_ai = true;

            yield return new WaitForSeconds(0.3f);
            yield return new WaitForSeconds(0.3f);

            // Expects a child at "noumenon/damageObject" with a DamageInfo component.
            transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().attacker_team_type = monster.MyTeamType;

            if (master != null)
            {
                // A Player master gives the summon the "m" collider tags and the hero layer. Any
                // other master gives it the "e" tags and the monster layer. The tags are set after
                // the delay, not at spawn.
                if (master.MyCreateureType == Creature.CreatureType.Player)
                {
                    transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
                    monster.MyCreateureType = Creature.CreatureType.Player;
                    transform.Find("noumenon/damageObject").tag = "mDamage_collider";
                    transform.Find("noumenon").tag = "mBody_collider";
                }
                else
                {
                    transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                    monster.MyCreateureType = Creature.CreatureType.Enemy;
                    transform.Find("noumenon/damageObject").tag = "eDamage_collider";
                    transform.Find("noumenon").tag = "eBody_collider";

                    //拿掉安德烈的頭盔
                    Transform helmetChild = transform.Find("noumenon/body/head/helmet");
                    if (helmetChild != null)
                        helmetChild.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The AI runs only on the Photon master client. Other clients skip it, so on those clients
        /// the monster's movement comes from elsewhere.
        /// </summary>
        protected virtual void Update()
        {

            //check Process
            if (!PhotonNetwork.IsMasterClient) return;
            // The guards run in order: active view, AI delay passed, game playing, monster alive,
            // a current stage, and a master present. Any failed guard skips the whole frame,
            // including the lifetime countdown.
            if (!photonView.isActived) return;
            if (!isBegin_ai) return;
            if (!GameStateController.getsSingleton().isPlaying()) return;
            if (!monster.IsAlive) return;
            if (null == ddSystem.stageCtrl.cur_stage) return;
            if (master == null) return;
            // Drops a target whose object has been deactivated.
            if (null != attack_target)
                if (!attack_target.gameObject.activeInHierarchy)
                    attack_target = null;

            // Lifetime countdown. With exist_duration 40, the monster dies on the first frame
            // after 40 s of running AI when it is not mid-attack, so an attack delays its death.
            // The random first argument to Break is -1, 0 or 1, because the integer overload of
            // Random.Range excludes its maximum.
            exist_duration_timer += Time.deltaTime;
            if (exist_duration_timer > exist_duration && !anim.isAttacking())
            {
                monster.IsAlive = false;
                BreakableEntity breakableMe = GetComponent<BreakableEntity>();
                if (breakableMe != null)
                    breakableMe.Break(UnityEngine.Random.Range(-1, 2), 1);
                anim.die();
                return;
            }

            // The layer references are refreshed every frame from the current stage.
            monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer.transform as Transform;
            hero_layer = ddSystem.stageCtrl.cur_stage.hero_layer.transform as Transform;
            if (null == attack_target) isDiscover = false;

            // A deactivated target, and below it a dead target Creature, clears the target state
            // and sets the refresh timer to 0. The frame ends there, and the next frame picks a
            // new target at once.
            if (null != attack_target)
                if (!attack_target.gameObject.activeInHierarchy)
                {
                    isDiscover = false;
                    attack_target = null;
                    attack_target_creature = null;
                    reset_target_timer = 0;
                    return;
                }

            if (attack_target_creature != null)
            {
                if (!attack_target_creature.IsAlive)
                {
                    attack_target = null;
                    attack_target_creature = null;
                    reset_target_timer = 0;
                    return;
                }
            }

            // When the timer expires, resetTarget chooses attack_target, and its Creature is
            // cached so the alive check above can run.
            reset_target_timer -= Time.deltaTime;                       // 自動更新攻擊目標
            if (reset_target_timer <= 0)
            {
                reset_target_timer = reset_target_time;
                resetTarget();
                if (null != attack_target)
                    attack_target_creature = attack_target.GetComponent<Creature>();
            }

            // discoverTarget runs only on the frame a target first appears after having none.
            if (!isDiscover)
                if (null != attack_target)
                {
                    //發現目標
                    isDiscover = true;
                    discoverTarget();
                }

            // With no target, or with target search turned off, the monster follows its master
            // instead of fighting.
            if (null == attack_target || !isCanFindTarget)
            {
                //找不到目標行動
                notFoundTargetMove();
                return;
            }
            // These offsets are computed before move() and attack() so both see this frame's
            // values.
            diff_y = attack_target.transform.position.y - transform.position.y;
            diff_y_abs = Mathf.Abs(diff_y);
            diff_x = attack_target.transform.position.x - transform.position.x;
            diff_x_abs = Mathf.Abs(diff_x);
            dist_2_target = MyMath.Distance(attack_target.position, transform.position);

            // Movement is skipped during an attack so the attack animation is not interrupted.
            if (!anim.isAttacking())
                move();

            // Cooldowns keep counting while attacking.
            attack();

            UpdateAtkAfterHardValue();
        }

        /// <summary>
        /// The base version selects no target. It only sets the refresh interval to 0.5 s, so a
        /// subclass must set attack_target in an override.
        /// </summary>
        protected virtual void resetTarget()
        {
            reset_target_time = 0.5f;
        }
        /// <summary>
        /// Called once each time a target is first noticed. It is empty here and can be overridden.
        /// </summary>
        protected virtual void discoverTarget()
        {

        }

        /// <summary>
        /// Each flag is raised when its cooldown drops below zero, and the cooldown does not count
        /// while its flag is up. So the next countdown starts only after the flag has been cleared.
        /// </summary>
        protected virtual void attack()
        {
            if (!doAttack)
            {
                attack_timer -= Time.deltaTime;
                if (attack_timer < 0)
                {
                    // The integer Random.Range(8, 12) gives 8 to 11. With attack_rate 1.7 the next
                    // delay is 8×1.7/10 = 1.36 s up to 11×1.7/10 = 1.87 s.
                    attack_timer = UnityEngine.Random.Range(8, 12) * attack_rate / 10;
                    doAttack = true;
                }
            }

            if (!doSkill)
            {
                skill_timer -= Time.deltaTime;
                if (skill_timer < 0)
                {
                    // With skill_rate 4 the next skill delay is 8×4/10 = 3.2 s up to 11×4/10 = 4.4
                    // s.
                    skill_timer = UnityEngine.Random.Range(8, 12) * skill_rate / 10;
                    doSkill = true;
                }

            }
        }

        /// <summary>
        /// When enabled, a monster caught in a hit reaction becomes ready to attack right away.
        /// </summary>
        protected virtual void UpdateAtkAfterHardValue()
        {
            //硬直後的處理
            if (!isNeedAtkAfterHardValue)
                return;

            // isNotInState is negated, so this is true while either "beAttackedA" or "beAttackedB"
            // is playing.
            if (!anim.isNotInState("beAttackedA") || !anim.isNotInState("beAttackedB"))
            {
                doAttack = true;
            }
        }

        /// <summary>
        /// Each frame, runs the Update method of the current movement mode. With None it does
        /// nothing.
        /// </summary>
        protected virtual void move()
        {
            //執行移動命令
            if (m_moveType == MonsterMoveType.Rest)
            {
                UpdateRest();
                return;
            }

            if (m_moveType == MonsterMoveType.MoveToTargetYPrefered)
            {
                UpdateMoveToTargetYPrefered();
                return;
            }

            if (m_moveType == MonsterMoveType.BlockMove)
            {
                UpdateBlockMove();
                return;
            }

            if (m_moveType == MonsterMoveType.MoveAwayTargetXAwayYNear)
            {
                UpdateMoveAwayTargetXAwayYNear();
                return;
            }

            if (m_moveType == MonsterMoveType.MoveAwayForTarget)
            {
                UpdateMoveAwayForTarget();
                return;
            }

            if (m_moveType == MonsterMoveType.MoveToTargetThreeWay)
            {
                UpdateMoveToTargetThreeWay();
                return;
            }

            if (m_moveType == MonsterMoveType.MoveAroundForTargetOneSideAnotherWay)
            {
                UpdateMoveAroundForTargetOneSideAnotherWay();
                return;
            }
        }

        /// <summary>
        /// Keeps the summon near its master. Example with stopDist 2: it idles when closer than 2
        /// and less than 2/1.4 ≈ 1.43 apart vertically. Within 3 and more than 0.5 apart in x, it
        /// walks straight along x. Otherwise it circles in at stopDist−0.5 using MyAI.moveToAround.
        /// </summary>
        protected virtual void notFoundTargetMove()
        {
            float dist_2_master = MyMath.Distance(this.transform.position, master.transform.position);
            float diff_x_2_master = master.transform.position.x - this.transform.position.x;
            float diff_y_2_master = master.transform.position.y - this.transform.position.y;
            if (dist_2_master < notFoundTarget_stopDist && Mathf.Abs(diff_y_2_master) < notFoundTarget_stopDist / 1.4f)
            {
                anim.idle();
                return;
            }

            // Offsets are applied only when anim.move() returns true, so a state that blocks
            // moving also blocks these offsets.
            if (anim.move())
            {
                if (dist_2_master < notFoundTarget_stopDist + 1 && Mathf.Abs(diff_x_2_master) > 0.5f)          //直線照顧
                {
                    int dir = 1;
                    if (master.transform.position.x < this.transform.position.x)
                        dir = -1;
                    monster.moveHandler.offset_x = monster.MoveSpeed * dir;
                    monster.moveHandler.offset_y = 0;
                }
                else                                                                                             //優先X的照顧
                {
                    Vector3 v3 = MyAI.moveToAround(master.transform, this.transform,
                        monster.MoveSpeed, notFoundTarget_stopDist - 0.5f, 2);
                    monster.moveHandler.offset_x = v3.x;
                    monster.moveHandler.offset_y = v3.y;
                }

                // The product is negative when the master lies opposite to the facing from
                // getDir(), which asks the move handler to turn.
                if (diff_x_2_master * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;
            }
        }

        //休息
        protected void beginRest(float time)
        {
            // A call while already resting is ignored, so the first rest time is kept and is not
            // extended.
            if (m_moveType == MonsterMoveType.Rest)
                return;

            m_moveType = MonsterMoveType.Rest;
            rest_timer = time;
        }
        /// <summary>
        /// The monster stays idle until the timer passes zero, then the mode returns to None.
        /// </summary>
        private void UpdateRest()
        {
            rest_timer -= Time.deltaTime;
            if (rest_timer < 0) m_moveType = MonsterMoveType.None;
            anim.idle();
        }

        //移動至優先Y軸向
        protected void beginMoveToTargetYPrefered(float time, int camber = 5, float stop_dist = 1.2f)
        {
            if (m_moveType == MonsterMoveType.MoveToTargetYPrefered)
                return;

            m_moveType = MonsterMoveType.MoveToTargetYPrefered;
            moveToTargetYPrefered_timer = time;
            moveToTargetYPrefered_camber = camber;
            moveToTargetYPrefered_stopDist = stop_dist;
        }
        /// <summary>
        /// When the timer runs out the mode is set to None, but this frame still moves. Getting
        /// within the stop distance of the target ends the mode at once without moving.
        /// </summary>
        private void UpdateMoveToTargetYPrefered()
        {
            moveToTargetYPrefered_timer -= Time.deltaTime;
            if (moveToTargetYPrefered_timer < 0) m_moveType = MonsterMoveType.None;
            if (MyMath.Distance(attack_target.position, transform.position) < moveToTargetYPrefered_stopDist)
            {
                m_moveType = MonsterMoveType.None;
                return;
            }

            if (anim.move())
            {
                // MyAI.moveToTargetYPreferred turns the target offset into a velocity using
                // MoveSpeed and the camber value given at the start.
                Vector2 diff = MyAI.moveToTargetYPreferred(attack_target, transform, monster.MoveSpeed, moveToTargetYPrefered_camber);
                monster.moveHandler.offset_x = diff.x;
                monster.moveHandler.offset_y = diff.y;
                if (diff.x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;
            }
        }

        //阻塞式移動
        protected void beginBlockMove(float time = 2f)
        {
            // The vertical and horizontal sides of the target are fixed now and are not updated
            // while the mode runs. blockMove_moveDiffTimer is not reset here, so the first new
            // heading comes when its previous countdown ends.
            if (m_moveType == MonsterMoveType.BlockMove)
                return;

            m_moveType = MonsterMoveType.BlockMove;
            blockMove_timer = time;

            if (attack_target.position.y > transform.position.y)
                blockMove_target_dir_in_y = DIR.UP;
            else
                blockMove_target_dir_in_y = DIR.DOWN;

            if (attack_target.position.x > transform.position.x)
                blockMove_target_dir_in_x = DIR.RIGHT;
            else
                blockMove_target_dir_in_x = DIR.LEFT;
        }
        /// <summary>
        /// Works out a heading every 0.5 s from which directions the move handler reports as
        /// blocked, and applies the same heading on the frames between.
        /// </summary>
        private void UpdateBlockMove()
        {
            blockMove_timer -= Time.deltaTime;
            if (blockMove_timer < 0) m_moveType = MonsterMoveType.None;

            if (anim.move())
            {
                blockMove_moveDiffTimer -= Time.deltaTime;
                if (blockMove_moveDiffTimer < 0)
                {
                    blockMove_moveDiffTimer = 0.5f;
                    blockMove_moveDiff = Vector2.zero;

                    // When the blocked side matches the facing from getDir(), it heads straight at
                    // the target.
                    if ((!monster.moveHandler.canLeft && monster.getDir() > 0) ||
                        (!monster.moveHandler.canRight && monster.getDir() < 0))            //卡左右
                    {
                        blockMove_moveDiff.x = attack_target.position.x - transform.position.x;
                        blockMove_moveDiff.y = attack_target.position.y - transform.position.y;
                    }
                    else if (!monster.moveHandler.canLeft || !monster.moveHandler.canRight)  //卡上下
                    {
                        if (blockMove_target_dir_in_y == DIR.UP)
                            blockMove_moveDiff.y = 1;
                        else
                            blockMove_moveDiff.y = -1;
                    }
                    else if (!monster.moveHandler.canUp || !monster.moveHandler.canDown)     //卡前後
                    {
                        if (blockMove_target_dir_in_x == DIR.RIGHT)
                            blockMove_moveDiff.x = 1;
                        else
                            blockMove_moveDiff.x = -1;

                        if (monster.moveHandler.canUp)  //前面可動，稍微往後拉一點
                            blockMove_moveDiff.y += 0.1f;
                        if (monster.moveHandler.canDown) //後面可動，稍微往前拉一點
                            blockMove_moveDiff.y -= 0.1f;
                    }
                    else                                                                     //安啦
                    {
                        blockMove_moveDiff.x = attack_target.position.x - transform.position.x;
                        blockMove_moveDiff.y = attack_target.position.y - transform.position.y;

                        if (dist_2_target < 0.8)
                            m_moveType = MonsterMoveType.None;
                    }

                    // The y part is tripled before normalizing, which favours vertical motion.
                    // Example: an offset of (3, 1) becomes (3, 3) and then about (0.707,
                    // 0.707)×MoveSpeed. A zero offset stays zero.
                    blockMove_moveDiff.y *= 3;
                    blockMove_moveDiff = blockMove_moveDiff.normalized * monster.MoveSpeed;
                }

                monster.moveHandler.offset_x = blockMove_moveDiff.x;
                monster.moveHandler.offset_y = blockMove_moveDiff.y;
                // Turning uses diff_x from Update, so the monster faces the target while it moves
                // around the block.
                if (diff_x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;
            }
        }

        //往遠離目標X為released_dist，Y越近越好的移動
        protected void beginMoveAwayTargetXAwayYNear(float time)
        {
            // Sets only a timer. The heading is recomputed each frame from the target's current
            // position.
            if (m_moveType == MonsterMoveType.MoveAwayTargetXAwayYNear)
                return;

            m_moveType = MonsterMoveType.MoveAwayTargetXAwayYNear;
            MoveAwayTargetXAwayYNear_timer = time;
        }
        private void UpdateMoveAwayTargetXAwayYNear()
        {
            MoveAwayTargetXAwayYNear_timer -= Time.deltaTime;
            if (MoveAwayTargetXAwayYNear_timer < 0) m_moveType = MonsterMoveType.None;

            if (anim.move())
            {
                // MyAI.moveAwayTarget supplies the velocity away from the target.
                Vector2 diff = MyAI.moveAwayTarget(attack_target, transform, monster.MoveSpeed);
                monster.moveHandler.offset_x = diff.x;
                monster.moveHandler.offset_y = diff.y;
                if (diff_x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;
            }
        }

        //遠離目標一點距離
        protected void beginMoveAwayForTarget(float time, float away_pos, float angle)
        {
            // The destination is chosen once at start by MyAI.getAroundForTargetOneSide from the
            // target, the away distance and the angle. It does not follow the target afterwards.
            if (m_moveType == MonsterMoveType.MoveAwayForTarget)
                return;

            m_moveType = MonsterMoveType.MoveAwayForTarget;
            moveAway_timer = time;
            moveAway_to_pos = MyAI.getAroundForTargetOneSide(attack_target, transform, away_pos, angle);
        }
        /// <summary>
        /// Walks at MoveSpeed toward the fixed point while still facing the target.
        /// </summary>
        private void UpdateMoveAwayForTarget()
        {
            moveAway_timer -= Time.deltaTime;
            if (moveAway_timer < 0) m_moveType = MonsterMoveType.None;

            if (anim.move())
            {
                Vector2 diff_v2 = Vector2.zero;
                diff_v2.x = moveAway_to_pos.x - transform.position.x;
                diff_v2.y = moveAway_to_pos.y - transform.position.y;
                diff_v2 = diff_v2.normalized * monster.MoveSpeed;

                monster.moveHandler.offset_x = diff_v2.x;
                monster.moveHandler.offset_y = diff_v2.y;
                if (diff_x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;

                //擊中目標
                if (MyMath.Distance(transform.position, moveAway_to_pos) < 0.2f)
                {
                    moveAway_timer = 0;
                    return;
                }
            }
        }

        //等腰三角型前往目標
        protected void beginMoveToTargetThreeWay(float time, float endPoint_2_target_MaxDist)
        {
            // Builds the route from the points returned by MyAI.moveToTargetThreeWay, copied into
            // the reused list in order.
            if (m_moveType == MonsterMoveType.MoveToTargetThreeWay)
                return;

            m_moveType = MonsterMoveType.MoveToTargetThreeWay;
            moveToTargetThreeWay_timer = time;
            moveToTargetThreeWay_EndPoint2Target_MaxDist = endPoint_2_target_MaxDist;

            if (moveToTargetThreeWay_path == null)
                moveToTargetThreeWay_path = new List<Vector3>();
            else
                moveToTargetThreeWay_path.Clear();

            Vector3[] three_point = MyAI.moveToTargetThreeWay(attack_target, transform);
            for (int i = 0; i < three_point.Length; i++)
            {
                moveToTargetThreeWay_path.Add(three_point[i]);
            }
        }
        /// <summary>
        /// Walks the waypoints in order, 0.2 counting as reached. The mode ends when the list is
        /// empty, when the timer runs out, or when the target has moved farther than the allowed
        /// maximum from the last waypoint.
        /// </summary>
        private void UpdateMoveToTargetThreeWay()
        {
            moveToTargetThreeWay_timer -= Time.deltaTime;
            if (moveToTargetThreeWay_timer < 0) m_moveType = MonsterMoveType.None;

            if (anim.move())
            {
                //目標太遠
                if (moveToTargetThreeWay_path.Count > 0
                    && MyMath.Distance(moveToTargetThreeWay_path[moveToTargetThreeWay_path.Count - 1], attack_target.position)
                    > moveToTargetThreeWay_EndPoint2Target_MaxDist)
                {
                    m_moveType = MonsterMoveType.None;
                    return;
                }

                Vector3 pathPos = Vector3.zero;
                if (moveToTargetThreeWay_path.Count > 0)
                    pathPos = moveToTargetThreeWay_path[0];
                else
                {
                    m_moveType = MonsterMoveType.None;
                    return;
                }

                Vector2 diff_v2 = Vector2.zero;
                diff_v2.x = pathPos.x - transform.position.x;
                diff_v2.y = pathPos.y - transform.position.y;
                diff_v2 = diff_v2.normalized * monster.MoveSpeed;

                monster.moveHandler.offset_x = diff_v2.x;
                monster.moveHandler.offset_y = diff_v2.y;
                if (diff_x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;

                //擊中路徑Vector3
                if (MyMath.Distance(pathPos, transform.position) < 0.2f)
                {
                    // Removing the reached point makes the next frame head for the following
                    // waypoint.
                    moveToTargetThreeWay_path.Remove(pathPos);
                    return;
                }

            }
        }

        //繞graph移動到目標旁
        //選擇目標的其中一側移動，但另一側完全不往那移動
        protected void beginMoveAroundForTargetOneSideAnotherWay(float time, float away_dist, float angle)
        {
            // The destination is fixed at start by MyAI.getAroundForTargetOneSideAnotherWay from
            // the away distance and the angle.
            if (m_moveType == MonsterMoveType.MoveAroundForTargetOneSideAnotherWay)
                return;

            m_moveType = MonsterMoveType.MoveAroundForTargetOneSideAnotherWay;
            MoveAroundForTargetOneSideAnotherWay_timer = time;
            MoveAroundForTargetOneSideAnotherWay_toPos = MyAI.getAroundForTargetOneSideAnotherWay(attack_target, transform, away_dist, angle);
        }

        /// <summary>
        /// Moves at MoveSpeed toward the fixed point while facing the target. Getting within 0.2 or
        /// running out of time returns the mode to None.
        /// </summary>
        private void UpdateMoveAroundForTargetOneSideAnotherWay()
        {
            MoveAroundForTargetOneSideAnotherWay_timer -= Time.deltaTime;
            if (MoveAroundForTargetOneSideAnotherWay_timer < 0) m_moveType = MonsterMoveType.None;

            if (anim.move())
            {
                Vector2 diff_v2 = Vector2.zero;
                diff_v2.x = MoveAroundForTargetOneSideAnotherWay_toPos.x - transform.position.x;
                diff_v2.y = MoveAroundForTargetOneSideAnotherWay_toPos.y - transform.position.y;
                diff_v2 = diff_v2.normalized * monster.MoveSpeed;

                monster.moveHandler.offset_x = diff_v2.x;
                monster.moveHandler.offset_y = diff_v2.y;
                if (diff_x * monster.getDir() < 0)
                    monster.moveHandler.needTurn = true;

                //擊中目標
                if (MyMath.Distance(MoveAroundForTargetOneSideAnotherWay_toPos, transform.position) < 0.2f)
                {
                    m_moveType = MonsterMoveType.None;
                    return;
                }
            }
        }

        //-------------------------------------------------------------------------
        //將一些變數暫留Owner資料
        Creature last_owner;
        /// <summary>
        /// Update returns before doing anything while master is null, so this pauses the AI.
        /// ResetOwner brings back the stored creature.
        /// </summary>
        public void ChangeOwnerToNull()     //為了Z軸問題
        {
            last_owner = master;
            master = null;
        }
        protected void ResetOwner()     //為了Z軸問題
        {
            master = last_owner;
        }

        //將角色轉向向Target,brave的兵要用
        public void turnToTarget()
        {
            // Uses local positions, so it assumes this monster and the target share a parent. It
            // asks for a turn only when the target lies opposite to the current facing.
            if (attack_target != null &&
                       (attack_target.localPosition.x - this.transform.localPosition.x) * monster.getDir() < 0)
                monster.moveHandler.needTurn = true;
        }

        /// <summary>
        /// Only the owning client spawns the smoke, so one smoke appears however many clients
        /// receive the call.
        /// </summary>
        protected virtual void RpcSpawnSmoke(Vector3 pos)
        {
            // only spawn smoke if we own this monster. otherwise it would be
            // spawned N times if there are N observers.
            if (photonView.IsMine) monster.BornSmoke(pos);
        }

        //--------------------------------------------------------------------------------------
        //存讀檔

        public virtual void SetSaveState(TorritroStateObject saveDict)
        {
            // The master is saved as a scene path only when it exists, so a save without a master
            // has no "master" entry.
            if (master) saveDict.SetAttribute("master", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(master.gameObject)));
            saveDict.SetAttribute("isNeedBorn", isNeedBorn);
            saveDict.SetAttribute("reset_target_time", reset_target_time);
            saveDict.SetAttribute("reset_target_timer", reset_target_timer);
            saveDict.SetAttribute("isDiscover", isDiscover);
            saveDict.SetAttribute("diff_y", diff_y);
            saveDict.SetAttribute("diff_y_abs", diff_y_abs);
            saveDict.SetAttribute("diff_x", diff_x);
            saveDict.SetAttribute("diff_x_abs", diff_x_abs);
            saveDict.SetAttribute("dist_2_target", dist_2_target);
            saveDict.SetAttribute("isNeedAtkAfterHardValue", isNeedAtkAfterHardValue);
            saveDict.SetAttribute("doAttack", doAttack);
            saveDict.SetAttribute("attack_rate", attack_rate);
            saveDict.SetAttribute("attack_timer", attack_timer);
            saveDict.SetAttribute("doSkill", doSkill);
            saveDict.SetAttribute("skill_rate", skill_rate);
            saveDict.SetAttribute("skill_timer", skill_timer);
            saveDict.SetAttribute("notFoundTarget_stopDist", notFoundTarget_stopDist);
            saveDict.SetAttribute("isBegin_ai", isBegin_ai);
            saveDict.SetAttribute("exist_duration_timer", exist_duration_timer);
            saveDict.SetAttribute("isCanFindTarget", isCanFindTarget);
            saveDict.SetAttribute("m_moveType", (int)m_moveType);
            saveDict.SetAttribute("rest_timer", rest_timer);
            saveDict.SetAttribute("moveToTargetYPrefered_timer", moveToTargetYPrefered_timer);
            saveDict.SetAttribute("moveToTargetYPrefered_camber", moveToTargetYPrefered_camber);
            saveDict.SetAttribute("moveToTargetYPrefered_stopDist", moveToTargetYPrefered_stopDist);
            saveDict.SetAttribute("blockMove_timer", blockMove_timer);
            // The Vector2 heading is widened to Vector3 for saving, and RestoreState narrows it
            // back.
            saveDict.SetAttribute("blockMove_moveDiff", (Vector3)blockMove_moveDiff);
            saveDict.SetAttribute("blockMove_target_dir_in_y", (int)blockMove_target_dir_in_y);
            saveDict.SetAttribute("blockMove_target_dir_in_x", (int)blockMove_target_dir_in_x);
            saveDict.SetAttribute("blockMove_moveDiffTimer", blockMove_moveDiffTimer);
            saveDict.SetAttribute("MoveAwayTargetXAwayYNear_timer", MoveAwayTargetXAwayYNear_timer);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
            saveDict.SetAttribute("moveAway_to_pos", moveAway_to_pos);
            saveDict.SetAttribute("moveToTargetThreeWay_timer", moveToTargetThreeWay_timer);
            saveDict.SetAttribute("moveToTargetThreeWay_EndPoint2Target_MaxDist", moveToTargetThreeWay_EndPoint2Target_MaxDist);
            saveDict.SetAttribute("MoveAroundForTargetOneSideAnotherWay_timer", MoveAroundForTargetOneSideAnotherWay_timer);
            saveDict.SetAttribute("MoveAroundForTargetOneSideAnotherWay_toPos", MoveAroundForTargetOneSideAnotherWay_toPos);
            // The object's own path and its key are stored next to the fields.
            saveDict.SetAttribute("path", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(gameObject)));
            saveDict.SetAttribute("key", ND.Utility.ParseToLudeoNull(GetKey()));
        }

        /// <summary>
        /// Must run before RestoreState, because RestoreState's call to Instantiate reads master.
        /// If the saved path is missing or finds no object, master ends up null.
        /// </summary>
        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("master", out string master_path);
            master = GameObject.Find(ND.Utility.ParseFromLudeoNull(master_path))?.GetComponent<Creature>();
        }

        /// <summary>
        /// Each field is read back under the name it was saved with. The enums are stored as ints
        /// and cast back here.
        /// </summary>
        public virtual void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("isNeedBorn", out isNeedBorn);
            saveDict.TryGetAttribute("reset_target_time", out reset_target_time);
            saveDict.TryGetAttribute("reset_target_timer", out reset_target_timer);
            saveDict.TryGetAttribute("isDiscover", out isDiscover);
            saveDict.TryGetAttribute("diff_y", out diff_y);
            saveDict.TryGetAttribute("diff_y_abs", out diff_y_abs);
            saveDict.TryGetAttribute("diff_x", out diff_x);
            saveDict.TryGetAttribute("diff_x_abs", out diff_x_abs);
            saveDict.TryGetAttribute("dist_2_target", out dist_2_target);
            saveDict.TryGetAttribute("isNeedAtkAfterHardValue", out isNeedAtkAfterHardValue);
            saveDict.TryGetAttribute("doAttack", out doAttack);
            saveDict.TryGetAttribute("attack_rate", out attack_rate);
            saveDict.TryGetAttribute("attack_timer", out attack_timer);
            saveDict.TryGetAttribute("doSkill", out doSkill);
            saveDict.TryGetAttribute("skill_rate", out skill_rate);
            saveDict.TryGetAttribute("skill_timer", out skill_timer);
            saveDict.TryGetAttribute("notFoundTarget_stopDist", out notFoundTarget_stopDist);
            saveDict.TryGetAttribute("isBegin_ai", out isBegin_ai);
            saveDict.TryGetAttribute("exist_duration_timer", out exist_duration_timer);
            saveDict.TryGetAttribute("isCanFindTarget", out isCanFindTarget);
            // The mode is cast back from its stored integer, so saves made with the same enum
            // order restore the same mode.
            saveDict.TryGetAttribute("m_moveType", out int _m_moveType); m_moveType = (MonsterMoveType)_m_moveType;
            saveDict.TryGetAttribute("rest_timer", out rest_timer);
            saveDict.TryGetAttribute("moveToTargetYPrefered_timer", out moveToTargetYPrefered_timer);
            saveDict.TryGetAttribute("moveToTargetYPrefered_camber", out moveToTargetYPrefered_camber);
            saveDict.TryGetAttribute("moveToTargetYPrefered_stopDist", out moveToTargetYPrefered_stopDist);
            saveDict.TryGetAttribute("blockMove_timer", out blockMove_timer);
            Vector3 v3 = default; saveDict.TryGetAttribute("blockMove_moveDiff", ref v3);blockMove_moveDiff = v3;
            saveDict.TryGetAttribute("blockMove_target_dir_in_y", out int blockMove_target_dir_in_y);
            this.blockMove_target_dir_in_y = (DIR)blockMove_target_dir_in_y;
            saveDict.TryGetAttribute("blockMove_target_dir_in_x", out int blockMove_target_dir_in_x);
            this.blockMove_target_dir_in_x = (DIR)blockMove_target_dir_in_x;
            saveDict.TryGetAttribute("blockMove_moveDiffTimer", out blockMove_moveDiffTimer);
            saveDict.TryGetAttribute("MoveAwayTargetXAwayYNear_timer", out MoveAwayTargetXAwayYNear_timer);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
            saveDict.TryGetAttribute("moveAway_to_pos", ref moveAway_to_pos);
            saveDict.TryGetAttribute("moveToTargetThreeWay_timer", out moveToTargetThreeWay_timer);
            saveDict.TryGetAttribute("moveToTargetThreeWay_EndPoint2Target_MaxDist", out moveToTargetThreeWay_EndPoint2Target_MaxDist);
            saveDict.TryGetAttribute("MoveAroundForTargetOneSideAnotherWay_timer", out MoveAroundForTargetOneSideAnotherWay_timer);
            saveDict.TryGetAttribute("MoveAroundForTargetOneSideAnotherWay_toPos", ref MoveAroundForTargetOneSideAnotherWay_toPos);
            // Re-parents the monster and starts another beginAiDelay. If the view carries
            // instantiation data, the master found there replaces the one from PreRestoreState.
            Instantiate(); // re-init
        }

        /// <summary>
        /// Object whose state this component saves and restores.
        /// </summary>
        public GameObject GetRootObject()
        {
            return gameObject;
        }

        public string GetKey()
        {
            // The key is this object's scene path built with both optional flags set, the same key
            // that SetSaveState stores.
            return ND.Utility.GetGameObjectPath(gameObject, true, true);
        }
    }
}
