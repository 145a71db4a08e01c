/*
 * Drives the first phase of the two-phase Death Lord boss and hands off to the second phase at
 * half health. Start scales the attack cooldowns, StartAnim plays the intro dialog, and Update
 * runs a Ready, Battle and Rest state machine on the master client only. In Battle and Rest the
 * boss moves, picks a random hero in range and starts a heavy attack or a reaphook throw, with
 * each attack pushing the other's cooldown back. Projectiles come from named event methods:
 * reaphooks are spawned on every client through an RPC, while off-hands are network-instantiated
 * by the master. At half HP the health is pinned, an RPC plays the transition animation, and
 * EvtToP2Trigger moves control and the boss bars to m_boss_p2.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex 
{
    public class AI_Boss_DeathLord_II : BossAI
    {
        public enum DeathLordIIState
        {
            Ready = 0,
            Rest,
            Battle,
        }

        private DDSystem ddSystem;
        private Monster monster;
        private MonsterAnim monsterAnim;
        private bool isBossDIe;

        /// <summary>
        /// Current AI state; Update only advances it on the master client, and it is saved and
        /// restored as an int.
        /// </summary>
        DeathLordIIState m_state;
        /// <summary>
        /// Seconds left in the current Battle or Rest state; when it goes below zero Update
        /// switches to the other state and rolls a new duration.
        /// </summary>
        float m_state_timer;
                        
        /// <summary>
        /// Nearest hero that UpdateMove steers toward, refreshed at most every 0.5 s by
        /// reset_target_timer.
        /// </summary>
        Transform attack_target;

        /// <summary>
        /// Damage component of the boss body, found in Start; its damage value is copied onto every
        /// reaphook spawned.
        /// </summary>
        private DamageInfo m_damageInfo;
        public List<DictionaryOfGameLanguageAndString> m_startDialog;
        int m_currentStartDialogIndex;
        /// <summary>
        /// Returns the current dialog line in the active game language and advances the index, so
        /// each call consumes one entry. It throws once the list is used up, which is why the intro
        /// coroutine checks IsEndStartDialog before each call.
        /// </summary>
        string NextStartDialog()
        {
            return m_startDialog[m_currentStartDialogIndex++][GameSettingMgr.singleton.language];
        }

        public BossStageCtrl bossStageCtrl;

        public GateOpenWhenBossDie gateOpenScript;

        private float reset_target_timer;

        //====Battle==========
        bool isBattleMoveAway = false;
        /// <summary>
        /// Seconds left in the current retreat; set to 0.5 to 2 s when UpdateMove starts a retreat.
        /// </summary>
        float battleMoveAway_timer;
        float heavyAtk_timer;
        /// <summary>
        /// Base cooldown between heavy attacks; each use rolls the real cooldown as this times a
        /// random factor from 0.8 to 1.2.
        /// </summary>
        float heavyAtk_interval;
        /// <summary>
        /// Hero chosen when attack0 started; UpdateHeavyAttack steers relative to it while the
        /// swing plays.
        /// </summary>
        Transform heavyAtk_target;
        
        float reaphookThrow_timer;
        private float reaphookThrow_interval;
        /// <summary>
        /// Hero chosen when attack2 started; its position is sent to all clients when the reaphooks
        /// spawn.
        /// </summary>
        Transform reapHookThrow_target;
        /// <summary>
        /// Largest throw angle in degrees, above or below horizontal, that OnEventBornReaphook
        /// gives a reaphook.
        /// </summary>
        const float throw_reaphook_max_angle = 25;
        /// <summary>
        /// Starting throw angle in degrees for the off-hands; EvtBornOffHand adds 30 on each call.
        /// </summary>
        float throw_offHand_angle = -30;
        //=====ToP2========================
        public AI_Boss_DeathLord_II_P2 m_boss_p2;
        public GameObject offHand_prefab;
        bool isTurnToP2;
        /// <summary>
        /// HP value held while the boss is at or below half health, so the transition can't be
        /// skipped by further damage.
        /// </summary>
        int tempCurHP;

        /// <summary>
        /// Sets the cooldowns from player count, the global cooldown multiplier and difficulty.
        /// Example: one hero, CD_Interval 1, Nightmare gives a heavy attack interval of 5.5 × 0.8 =
        /// 4.4 s and a throw interval of 5 × 0.8 = 4 s.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            ddSystem = GameObject.Find( "system" ).GetComponent<DDSystem>();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            monsterAnim.unactivated();            
            m_damageInfo = transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>();
            if( ddSystem.heros.Count == 1)
            {
                heavyAtk_interval = 5.5f;
                reaphookThrow_interval = 5f;
            }
            else
            {
                heavyAtk_interval = 4.5f;
                reaphookThrow_interval =4f;
            }

            heavyAtk_interval *= GameSettingMgr.singleton.CD_Interval;
            reaphookThrow_interval *= GameSettingMgr.singleton.CD_Interval;
            if( GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare )
            {
                heavyAtk_interval *= 0.8f;
                reaphookThrow_interval *= 0.8f;
            }
        }

        public override void StartAnim()
        {
            base.StartAnim();
            // The coroutine is started by its string name so that StopPainting can stop it with
            // StopCoroutine by the same string.
            StartCoroutine( "BeforeBossPainting" );
        }

        /// <summary>
        /// Intro sequence: run animation, a 1.5 s pause, each dialog line shown for 4 s, then the
        /// born animation and a camera and joystick shake 0.5 s after the last line.
        /// </summary>
        IEnumerator BeforeBossPainting()
        {
            monsterAnim.EventRun();
            yield return new WaitForSeconds( 1.5f ); 
            while( !IsEndStartDialog() )
            {
                monsterAnim.Talking();
                monster.Talking( NextStartDialog() , true );
                yield return new WaitForSeconds( 4 );
            }

            if( null != monster.dialogBox )
            {
                monster.dialogBox.HideDialog();
            }

            yield return new WaitForSeconds( 0.3f);
            monsterAnim.born();

            yield return new WaitForSeconds( 0.2f );
            ddSystem.camCtrl.Shake( 0.5f , 0.05f );
            ddSystem.joystickCtrl.SoftShakeJoystick( 0.5f );
        }

        /// <summary>
        /// Ends the intro early: the dialog and coroutine stop, and if the boss is not yet in born
        /// or idle it plays born with the same shake, so a skipped intro still leaves the boss
        /// standing.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            monster.EndTalking();
            StopCoroutine( "BeforeBossPainting" );

            if( monsterAnim.isNotInState( "born" ) &&
                monsterAnim.isNotInState( "idle" ) )
            {
                monsterAnim.born();

                ddSystem.camCtrl.Shake( 0.5f , 0.05f );
                ddSystem.joystickCtrl.SoftShakeJoystick( 0.5f );
            }
        }


        private bool IsEndStartDialog()
        {
            if( m_currentStartDialogIndex >= m_startDialog.Count )
            {
                return true;
            }
            return false;
        }

        void Update()
        {
            // Runs on every client until the master branch below; the HP pin and death check
            // therefore apply on all clients.
            if( !photonView.isActived ) { return; }
            if( isBossDIe ) { return; }
            // While HP is at or below half, HP is pinned to the first value captured and the boss
            // is kept alive with knockback and hard-value handling off. Example: maxHp 1000 and a
            // hit leaves 480, so tempCurHP becomes 480 and every later frame resets HP to 480. A
            // captured value of 0 is replaced by 1, so a killing blow leaves 1 HP.
            if( monster.propertiesInspector.CurrentHp <= (monster.propertiesInspector.maxHp * 0.5f) )
            {
                if( tempCurHP == 0 )
                {
                    tempCurHP = monster.propertiesInspector.CurrentHp;
                }
                if( tempCurHP == 0 )
                {
                    tempCurHP = 1;
                }
                monster.propertiesInspector.CurrentHp = tempCurHP;
                monster.IsAlive = true;
                monster.m_isCanKonckBack = false;
                monster.m_isCalculHardValue = false;
            }

            // Death is only reachable above half HP, because the pin above sets IsAlive to true on
            // every frame below it.
            if( !monster.IsAlive )
            {
                isBossDIe = true;
                return;
            }

            if( PhotonNetwork.IsMasterClient )
            {
                // After the transition starts, this phase stops making decisions on the master,
                // leaving the transition animation and its events to finish.
                if( isTurnToP2 ) { return; }
                if( m_state == DeathLordIIState.Ready )
                {
                    // Aggro starts when any hero is within 9 units horizontally, or, below, as
                    // soon as the boss has taken any damage.
                    foreach( Hero hero in ddSystem.heros )
                    {
                        if( Mathf.Abs( hero.transform.position.x - this.transform.position.x ) < 9 )
                        {
                            m_state = DeathLordIIState.Battle;
                            m_state_timer = UnityEngine.Random.Range( 5f , 10f );
                            break;
                        }
                    }                    
                    if( monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp )
                    {
                        m_state = DeathLordIIState.Battle;
                        m_state_timer = UnityEngine.Random.Range( 5f , 10f );
                    }
                }
                else if( m_state == DeathLordIIState.Rest )
                {
                    // Rest stands the boss idle but keeps both attacks live, so a hero in range
                    // can still be hit while it pauses.
                    monsterAnim.idle();

                    UpdateHeavyAttack();
                    UpdateReaphookThrow();

                    m_state_timer -= Time.deltaTime;
                    if( m_state_timer < 0 )
                    {
                        m_state = DeathLordIIState.Battle;
                        // Clearing the retreat flag makes each new Battle period begin by
                        // approaching the target.
                        isBattleMoveAway = false;
                        m_state_timer = UnityEngine.Random.Range( 5f , 10f );
                    }
                }
                else if( m_state == DeathLordIIState.Battle )
                {
                    UpdateMove();
                    UpdateHeavyAttack();
                    UpdateReaphookThrow();

                    m_state_timer -= Time.deltaTime;
                    if( m_state_timer < 0 )
                    {
                        m_state = DeathLordIIState.Rest;
                        m_state_timer = UnityEngine.Random.Range( 0.5f , 2 );
                    }
                }
                // Checked every master frame until isTurnToP2 is set, which then triggers the
                // early return above.
                UpdateToP2();
            }           
        }


        /// <summary>
        /// Steers the boss toward or away from attack_target by writing move offsets, and does
        /// nothing while an attack animation runs so the attack steering is not overwritten.
        /// </summary>
        private void UpdateMove()
        {
            if( monsterAnim.isAttacking() ) { return; }

            if( null == attack_target )
            {
                attack_target = MyAI.getNearestTransform( ddSystem.stageCtrl.cur_stage.hero_layer , this.transform );
            }
            else
            {
                reset_target_timer -= Time.deltaTime;
                if( reset_target_timer < 0 )
                {
                    reset_target_timer = 0.5f;
                    attack_target = MyAI.getNearestTransform( ddSystem.stageCtrl.cur_stage.hero_layer , this.transform );
                }
            }            
            // No hero left to chase: rest for 1 s and try to retarget when Battle resumes.
            if( null == attack_target )
            {
                m_state = DeathLordIIState.Rest;
                m_state_timer = 1;
                return;
            }

            float diff_x_abs = Mathf.Abs( attack_target.position.x - this.transform.position.x );
            float diff_y_abs = Mathf.Abs( attack_target.position.y - this.transform.position.y );
            float dist_to_target = MyMath.DistanceYHalf( attack_target.position , this.transform.position );                                   

            // Retreat: the direction toward the target gets 1 extra unit of horizontal distance
            // and double vertical weight, then x is negated. The boss backs away horizontally
            // while still closing the vertical gap at 1.25 × MoveSpeed. Example: target at dx = 2,
            // dy = 0.5 gives (3, 1), normalized (0.95, 0.32), so offset_x = -0.95 × speed × 1.25.
            if( isBattleMoveAway )
            {
                if( monsterAnim.move() )
                {
                    Vector2 offset_move = (Vector2)(attack_target.position - this.transform.position);
                    if( offset_move.x > 0 ) { offset_move.x += 1f; }
                    else { offset_move.x -= 1; }
                    offset_move.y *= 2;

                    offset_move = offset_move.normalized * monster.MoveSpeed * 1.25f;
                    monster.moveHandler.offset_x = -offset_move.x;
                    monster.moveHandler.offset_y = offset_move.y;
                    // The turn check uses the direction toward the target, so the boss keeps
                    // facing the hero while it backs off.
                    if( offset_move.x * monster.getDir() < 0 )
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
                battleMoveAway_timer -= Time.deltaTime;
                if( battleMoveAway_timer < 0 )
                {
                    isBattleMoveAway = false;
                }
            }
            else
            {
                Vector3 target_pos = attack_target.position;
                if( monsterAnim.move() )
                {
                    Vector2 offset_move = (Vector2)(target_pos - this.transform.position);
                    // Quadrupling y makes the approach favour lining up vertically, and speed
                    // grows with distance: at distance 10 the boss moves at 1.5 × MoveSpeed.
                    offset_move.y *= 4;

                    offset_move = offset_move.normalized * monster.MoveSpeed * ( 1.0f + (dist_to_target/20) );
                    monster.moveHandler.offset_x = offset_move.x;
                    monster.moveHandler.offset_y = offset_move.y;
                    if( offset_move.x * monster.getDir() < 0 )
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }
            if( !isBattleMoveAway )
            {
                // A retreat starts when the target is more offset vertically than horizontally,
                // closer than 1.5, or nearly above or below (under 2 horizontally and over 1.5
                // vertically).
                if( diff_x_abs < diff_y_abs || dist_to_target < 1.5f || ( diff_x_abs < 2f && diff_y_abs > 1.5f ) )
                {
                    isBattleMoveAway = true;
                    battleMoveAway_timer = UnityEngine.Random.Range( 0.5f , 2 );
                }
            }
        }





        /// <summary>
        /// Steers the boss during attack0 and, once the cooldown has run out, starts a new heavy
        /// attack on a random hero in range.
        /// </summary>
        private void UpdateHeavyAttack()
        {         
            //-------------------脱离右手
            if( monsterAnim.isNotInState( "attack0" ) )
            {
            }
            else if( heavyAtk_target != null && monsterAnim.cur_stateInfo.normalizedTime < 0.8f )
            {
                // For the first 80% of the swing, within 3 units the boss backs off horizontally
                // (0.5 × speed, 0.7 × on Nightmare); farther away it closes in at 0.7 × speed.
                // Turning is allowed only in the first half of the clip.
                if( MyMath.DistanceYHalf( heavyAtk_target.position , this.transform.position ) < 3 )
                {
                    Vector2 offset_move = ( Vector2 )( heavyAtk_target.position - this.transform.position );
                    if( offset_move.x > 0 ) { offset_move.x += 1f; }
                    else { offset_move.x -= 1; }
                    offset_move.y *= 2;
                    if( GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare )
                    {
                        offset_move = offset_move.normalized * monster.MoveSpeed * 0.7f;
                    }
                    else
                    {
                        offset_move = offset_move.normalized * monster.MoveSpeed * 0.5f;
                    }
                    monster.moveHandler.offset_x = -offset_move.x;
                    monster.moveHandler.offset_y = offset_move.y;
                    if( monsterAnim.cur_stateInfo.normalizedTime < 0.5f )
                    {
                        if( offset_move.x * monster.getDir() < 0 )
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
                else
                {
                    Vector2 offset_move = ( Vector2 )( heavyAtk_target.position - this.transform.position );
                    
                    offset_move.y *= 4;

                    offset_move = offset_move.normalized * monster.MoveSpeed * 0.7f;
                    monster.moveHandler.offset_x = offset_move.x;
                    monster.moveHandler.offset_y = offset_move.y;
                    if( monsterAnim.cur_stateInfo.normalizedTime < 0.5f )
                    {
                        if( offset_move.x * monster.getDir() < 0 )
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
            }
            //-------------冷却计时
            if( heavyAtk_timer > 0 )
            {
                heavyAtk_timer -= Time.deltaTime;
                return;
            }
            //-------------释放巨斧重击
            if( !monsterAnim.isCanAtk() ) { return; }
            for( int erro = 0; erro < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; erro++ )
            {
                int random = UnityEngine.Random.Range( 0 , ddSystem.stageCtrl.cur_stage.hero_layer.childCount );
                var t = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild( random );
                float diff_x = Mathf.Abs( t.transform.position.x - this.transform.position.x );
                // A heavy attack needs a living creature within 0.8 units vertically and 4
                // horizontally.
                if( Mathf.Abs( t.transform.position.y - this.transform.position.y ) < 0.8f && diff_x < 4f )
                {
                    var creature = t.GetComponent<Creature>();
                    if( null != creature )
                    {
                        if( creature.IsAlive )
                        {
                            heavyAtk_timer = heavyAtk_interval * UnityEngine.Random.Range( 0.8f , 1.2f );
                            // Raising the throw cooldown to at least 1 s keeps a throw from
                            // starting right after this attack.
                            if( reaphookThrow_timer < 1 )
                            {
                                reaphookThrow_timer = 1;
                            }
                            heavyAtk_target = t;
                            turnToTransform( t );
                            monsterAnim.attack0();
                            return;
                        }
                    }
                }
            }// end for
        }

        /// <summary>
        /// Mirrors UpdateHeavyAttack for attack2, the reaphook throw: it steers during the
        /// animation, then runs its own cooldown and target pick.
        /// </summary>
        void UpdateReaphookThrow()
        {
            //--------------脱离后手
            if( monsterAnim.isNotInState( "attack2" ) )
            {
            }
            else if( reapHookThrow_target != null )
            {
                // Steering is applied over the whole attack2 clip, with a 4-unit back-off radius
                // at full MoveSpeed and a 0.7 × approach beyond it.
                if( MyMath.DistanceYHalf( reapHookThrow_target.position , this.transform.position ) < 4 )
                {
                    Vector2 offset_move = ( Vector2 )( reapHookThrow_target.position - this.transform.position );
                    if( offset_move.x > 0 ) { offset_move.x += 1f; }
                    else { offset_move.x -= 1; }
                    offset_move.y *= 2;

                    offset_move = offset_move.normalized * monster.MoveSpeed * 1f;
                    monster.moveHandler.offset_x = -offset_move.x;
                    monster.moveHandler.offset_y = offset_move.y;
                    if( monsterAnim.cur_stateInfo.normalizedTime < 0.5f )
                    {
                        if( offset_move.x * monster.getDir() < 0 )
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
                else
                {
                    Vector2 offset_move = ( Vector2 )( reapHookThrow_target.position - this.transform.position );
                    offset_move.y *= 4;

                    offset_move = offset_move.normalized * monster.MoveSpeed * 0.7f;
                    monster.moveHandler.offset_x = offset_move.x;
                    monster.moveHandler.offset_y = offset_move.y;
                    if( monsterAnim.cur_stateInfo.normalizedTime < 0.5f )
                    {
                        if( offset_move.x * monster.getDir() < 0 )
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
            }
            //------------计时
            if( reaphookThrow_timer > 0 )
            {
                reaphookThrow_timer -= Time.deltaTime;
                return;
            }

            //---执行
            if( !monsterAnim.isCanAtk() ) { return; }
            for( int erro = 0; erro < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; erro++ )
            {
                int random = UnityEngine.Random.Range( 0 , ddSystem.stageCtrl.cur_stage.hero_layer.childCount );
                var target = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild( random );
                float diff_x = Mathf.Abs( target.transform.position.x - this.transform.position.x );
                // The throw reaches farther than the heavy attack: within 1.5 units vertically and
                // 7 horizontally.
                if( Mathf.Abs( target.transform.position.y - this.transform.position.y ) < 1.5f && diff_x < 7f )
                {
                    var creature = target.GetComponent<Creature>();
                    if( null != creature )
                    {
                        if( creature.IsAlive )
                        {
                            reaphookThrow_timer = reaphookThrow_interval * UnityEngine.Random.Range( 0.8f , 1.2f );
                            // Delays the heavy attack by at least 1 s after a throw, the same
                            // spacing UpdateHeavyAttack applies the other way.
                            if( heavyAtk_timer < 1 )
                            {
                                heavyAtk_timer = 1;
                            }
                            reapHookThrow_target = target;
                            turnToTransform( target );
                            monsterAnim.attack2();
                            return;
                        }
                    }
                }
            }

        }

        [DoNotRenameAttribute]
        void EvtBornReaphook()
        {
            // Only the master knows reapHookThrow_target, so only it broadcasts the spawn with
            // that position.
            if( !PhotonNetwork.IsMasterClient )
            {
                return;
            }

            photonView.RPC( "OnEventBornReaphook" , RpcTarget.All ,  reapHookThrow_target.position );
        }


        [PunRPC]
        protected void OnEventBornReaphook(Vector3 t_pos)
        {
            Vector3 pos1 = this.transform.position;
            Vector3 pos2 = this.transform.position;

            pos1.x += 2.1f * monster.getDir();
            pos1.y -= 0.2f;
            pos2.x -= 1.7f * monster.getDir();
            pos2.y += 0.7f;

            var prefab = GetComponent<Extra_DamageObject>().extra_damageObject;

            GameObject reapHook0 = GameObject.Instantiate( prefab );
            GameObject reapHook1 = GameObject.Instantiate( prefab );

            reapHook0.transform.position = pos1;
            reapHook1.transform.position = pos2;
            reapHook0.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            reapHook1.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;

            reapHook0.GetComponent<Entity>().changeDir( monster.getDir() );
            reapHook1.GetComponent<Entity>().changeDir( -monster.getDir() );

            DamageInfo damageInfo1 = reapHook0.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>();
            DamageInfo damageInfo0 = reapHook1.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>();

            damageInfo1.tag = "eDamage_collider";
            damageInfo0.tag = "eDamage_collider";

            damageInfo1.damage = m_damageInfo.damage;
            damageInfo0.damage = m_damageInfo.damage;
            if( GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare )
            {
                DeathLordBoomerang reaphook_script1 = reapHook0.GetComponent<DeathLordBoomerang>();
                DeathLordBoomerang reaphook_script0 = reapHook1.GetComponent<DeathLordBoomerang>();
                reaphook_script1.turn_timer = 4;
                reaphook_script0.turn_timer = 4;
            }

            Vector3 diff = t_pos;
            //计算角度
            float x = diff.x - this.transform.position.x;
            // 避免角度计算出错
            if( x == 0 )
            {
                x = 0.1f;
            }
            float y = diff.y - this.transform.position.y;
            // The angle to the target is folded into 0 to 90 degrees from horizontal and capped at
            // 25. The front hook tilts toward the target's side and the rear hook mirrors it.
            // Example: target at dx = -4, dy = 2 gives atan2 = 153.4, folded to 26.6 and capped to
            // 25; y > 0 so hook0 gets +25 and hook1 gets -25.
            float _Angle = Mathf.Abs( Mathf.Atan2( y , x ) * 180 / Mathf.PI );
            if( _Angle > 90 )
            {
                _Angle = 180 - _Angle;
            }
            if( _Angle < throw_reaphook_max_angle )
            {
                if( y < 0 )
                {
                    reapHook0.GetComponent<FlyingObj>().SetFlyDir( -_Angle );
                    reapHook1.GetComponent<FlyingObj>().SetFlyDir( _Angle );
                }
                else
                {
                    reapHook0.GetComponent<FlyingObj>().SetFlyDir( _Angle );
                    reapHook1.GetComponent<FlyingObj>().SetFlyDir( -_Angle );
                }
            }
            else
            {
                if( y < 0 )
                {
                    reapHook0.GetComponent<FlyingObj>().SetFlyDir( -throw_reaphook_max_angle );
                    reapHook1.GetComponent<FlyingObj>().SetFlyDir( throw_reaphook_max_angle );
                }
                else
                {
                    reapHook0.GetComponent<FlyingObj>().SetFlyDir( throw_reaphook_max_angle );
                    reapHook1.GetComponent<FlyingObj>().SetFlyDir( -throw_reaphook_max_angle );
                }
            }
        }

        /// <summary>
        /// Starts the transition only when the animator can start an attack, so a running attack is
        /// allowed to finish first.
        /// </summary>
        private void UpdateToP2()
        {
            if( !monsterAnim.isCanAtk() )
            {
                return;
            }

            if( monster.propertiesInspector.CurrentHp <= ( monster.propertiesInspector.maxHp * 0.5f ) )
            {
                isTurnToP2 = true;
                // Capturing HP here means the Update pin holds this exact value during the
                // transition.
                tempCurHP = monster.propertiesInspector.CurrentHp;
                photonView.RPC( "OnEventTurnToP2" , RpcTarget.All );
                StartCoroutine( TurnToP2Check() );
            }
        }

        /// <summary>
        /// Sends the transition RPC again if phase two has not started its AI 2 s later.
        /// </summary>
        IEnumerator TurnToP2Check()
        {
            yield return new WaitForSeconds( 2.0f );
            if( m_boss_p2.isHadStartAI() == false )
            {
                photonView.RPC( "OnEventTurnToP2" , RpcTarget.All );
            }
        }

        [DoNotRenameAttribute]
        void EvtBornOffHand()
        {
            if( !PhotonNetwork.IsMasterClient )
            {
                return;
            }
            Vector3 pos1 = this.transform.position;
            Vector3 pos2 = this.transform.position;

            pos1.x += 2.1f * monster.getDir();
            pos1.y -= 0.2f;
            pos2.x -= 1.7f * monster.getDir();
            pos2.y += 0.7f;

            pos1.x += UnityEngine.Random.Range( -0.4f , 0.4f );
            pos1.y += UnityEngine.Random.Range( -0.2f , 0.2f );
            pos2.x += UnityEngine.Random.Range( -0.4f , 0.4f );
            pos2.y += UnityEngine.Random.Range( -0.2f , 0.2f );

            GameObject offHand1 = PunGameLobbyCtrl.InstantiateMasterObject( offHand_prefab.name, pos1 , Quaternion.identity , 0 , null );
            GameObject offHand0 = PunGameLobbyCtrl.InstantiateMasterObject( offHand_prefab.name , pos2 , Quaternion.identity , 0 , null );

            offHand1.transform.position = pos1;
            offHand0.transform.position = pos2;

            offHand1.GetComponent<Entity>().changeDir( monster.getDir() );
            offHand0.GetComponent<Entity>().changeDir( -monster.getDir() );

            Vector2 dir1;
            dir1 = Vector2.one;
            // dir1 is (1, tan(angle)) with x set to the facing direction; at the starting angle of
            // -30 this gives about (0.87, -0.5) times facing. dir0 negates the slope and points
            // backward.
            dir1.y = dir1.x * Mathf.Tan( throw_offHand_angle * Mathf.Deg2Rad );
            dir1.x *= monster.getDir();
            dir1 = dir1.normalized;

            Vector2 dir0;
            dir0 = Vector2.one;
            dir0.y = -dir0.x * Mathf.Tan( throw_offHand_angle * Mathf.Deg2Rad );
            dir0.x *= -monster.getDir();
            dir0 = dir0.normalized;

            throw_offHand_angle += 30;

            var script_offhand1 = offHand1.GetComponent<AI_Boss_DeathLord_II_OffHand>();
            var script_offhand0 = offHand0.GetComponent<AI_Boss_DeathLord_II_OffHand>();

            script_offhand1.throw_dir = dir1;
            script_offhand0.throw_dir = dir0;
        }


        [PunRPC]
        protected void OnEventTurnToP2( )
        {
            monsterAnim.animator.Play( "attack1" );
            monster.m_isCanKonckBack = false;
            monster.m_isCalculHardValue = false;
        }

        [DoNotRenameAttribute]
        void EvtToP2Trigger()
        {
            m_boss_p2.transform.position = this.transform.position;
            m_boss_p2.GetComponent<Entity>().changeDir( monster.getDir() );
            m_boss_p2.startAI();

            var pos = this.transform.position;
            pos.y += 45;
            pos.x += 45;
            this.transform.position = pos;
            bossStageCtrl.boss_list.Clear();
            bossStageCtrl.boss_list.Add( m_boss_p2.GetComponent<Monster>() );
            BossStageUI stage_ui = bossStageCtrl.GetComponent<BossStageUI>();
            stage_ui.boss_list.Clear();
            stage_ui.boss_list.Add( m_boss_p2.GetComponent<Monster>() );

            Monster script = m_boss_p2.GetComponent<Monster>();
            script.propertiesInspector.maxHp = monster.propertiesInspector.maxHp;
            script.propertiesInspector.CurrentHp = monster.propertiesInspector.CurrentHp;
        }


        /// <summary>
        /// Requests a turn when the target lies on the side opposite the current facing (direction
        /// sign times horizontal offset is negative).
        /// </summary>
        private void turnToTransform( Transform t )
        {
            if( monster.getDir() * ( t.position.x - this.transform.position.x ) < 0 )
            {
                monster.moveHandler.needTurn = true;
            }
        }

        [DoNotRenameAttribute] void EndAttack0() { }
        [DoNotRenameAttribute] void EndAttack2() { }

        /// <summary>
        /// Saves the state machine, timers, transition flags and off-hand angle; targets and
        /// cooldown intervals are not saved, and Start recomputes the intervals.
        /// </summary>
        public override void SetSaveState( DrareRix.TorritroStateObject saveDict )
        {
            base.SetSaveState( saveDict );
            saveDict.SetAttribute( "isBossDIe" , isBossDIe );
            saveDict.SetAttribute( "m_state" , ( int )m_state );
            saveDict.SetAttribute( "m_state_timer" , m_state_timer );
            saveDict.SetAttribute( "m_currentStartDialogIndex" , m_currentStartDialogIndex );
            saveDict.SetAttribute( "reset_target_timer" , reset_target_timer );
            saveDict.SetAttribute( "isBattleMoveAway" , isBattleMoveAway );
            saveDict.SetAttribute( "battleMoveAway_timer" , battleMoveAway_timer );
            saveDict.SetAttribute( "heavyAtk_timer" , heavyAtk_timer );
            saveDict.SetAttribute( "reaphookThrow_timer" , reaphookThrow_timer );
            saveDict.SetAttribute( "isTurnToP2" , isTurnToP2 );
            saveDict.SetAttribute( "throw_offHand_angle" , throw_offHand_angle );
            saveDict.SetAttribute( "tempCurHP" , tempCurHP );            
        }

        public override void RestoreState( DrareRix.TorritroStateObjectRestore saveDict )
        {            
            base.RestoreState( saveDict );
            saveDict.TryGetAttribute( "isBossDIe" , out isBossDIe );
            int temp_int;
            saveDict.TryGetAttribute( "m_state" , out temp_int );
            // m_state is stored as an int and cast back to the enum here.
            m_state = ( DeathLordIIState )temp_int;
            saveDict.TryGetAttribute( "m_state_timer" , out m_state_timer );
            saveDict.TryGetAttribute( "m_currentStartDialogIndex" , out m_currentStartDialogIndex );
            saveDict.TryGetAttribute( "reset_target_timer" , out reset_target_timer );
            saveDict.TryGetAttribute( "isBattleMoveAway" , out isBattleMoveAway );
            saveDict.TryGetAttribute( "battleMoveAway_timer" , out battleMoveAway_timer );
            saveDict.TryGetAttribute( "heavyAtk_timer" , out heavyAtk_timer );
            saveDict.TryGetAttribute( "reaphookThrow_timer" , out reaphookThrow_timer );
            saveDict.TryGetAttribute( "isTurnToP2" , out isTurnToP2 );
            saveDict.TryGetAttribute( "throw_offHand_angle" , out throw_offHand_angle );
            saveDict.TryGetAttribute( "tempCurHP" , out tempCurHP );
        }


    }
}
