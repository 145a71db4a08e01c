/*
 * Controls one off-hand minion spawned by the Death Lord. It first flies along throw_dir, set by
 * the spawner, at a speed that falls to zero over a random 0.3 to 1.2 s. After that it falls back
 * to the base MonsterAI roaming and melee behaviour, with its own movement and attack choices. The
 * isThrowing flag gates the targeting, moving and attacking overrides, and each of them calls the
 * base method first.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex 
{
    public class AI_Boss_DeathLord_II_OffHand : MonsterAI
    {
        float throw_timer;
        float throw_duration;
        [System.NonSerialized]
        public Vector2 throw_dir;
        bool isThrowing = true;

        /// <summary>
        /// Chance out of 10 that the off-hand rests after an attack: 5 by default, 4 with three
        /// players, 3 with more.
        /// </summary>
        int rest_prob;

        protected override void Start()
        {
            base.Start();
            // Each off-hand's speed varies by ±20% so a pair doesn't move in lockstep.
            monster.MoveSpeed = monster.MoveSpeed * UnityEngine.Random.Range( 0.8f , 1.2f );

            isDiscover = true;

            throw_duration = UnityEngine.Random.Range( 0.3f , 1.2f );
            throw_timer = throw_duration;

            rest_prob = 5;
            if( GameSettingMgr.singleton.player_num == 3 )
            {
                rest_prob = 4;
            }
            else if( GameSettingMgr.singleton.player_num > 3 )
            {
                rest_prob = 3;
            }
        }

        protected override void Update()
        {
            base.Update();
            if( !photonView.isActived ) { return; }
            if( isThrowing )
            {
                // Speed decays linearly from 4 × MoveSpeed to zero as throw_timer runs out.
                // Example: with half the throw time left it moves at 2 × MoveSpeed along
                // throw_dir, and it faces the sign of x.
                var dir = monster.MoveSpeed * 4.0f * ( throw_timer / throw_duration ) * throw_dir;
                monster.moveHandler.offset_x = dir.x;
                monster.moveHandler.offset_y = dir.y;
                if( dir.x > 0 )
                {
                    monster.changeDir( 1 );
                }
                else
                {
                    monster.changeDir( -1 );
                }
                throw_timer -= Time.deltaTime;
                if( throw_timer < 0 )
                {
                    isThrowing = false;
                }
            }
        }


        protected override void resetTarget()
        {
            base.resetTarget();
            if( isThrowing ) { return; }
            attack_target = MyAI.getNearestTransform( ddSystem.stageCtrl.cur_stage.hero_layer , this.transform );
        }

        protected override void move()
        {
            base.move();
            if( isThrowing ) { return; }
            // When no move is active, a roll of 0 to 9 picks the next one: 0 rests (10%).
            // Otherwise, being within 1 of the target forces a move away, 1 to 4 circles nearby, 5
            // to 7 and 8 to 9 pick the two flanking moves.
            if( m_moveType == MonsterMoveType.None )
            {
                int rd = UnityEngine.Random.Range( 0 , 10 );
                if( rd == 0 )
                {
                    beginRest( UnityEngine.Random.Range( 0.5f , 1.5f ) );
                }
                else if( dist_2_target < 1 )
                {
                    beginMoveAwayTargetXAwayYNear( UnityEngine.Random.Range( 0.5f , 3f ) );
                }
                else if( rd < 5 )
                {
                    beginMoveToAround( 1.0f , UnityEngine.Random.Range( 1f , 2f ) , UnityEngine.Random.Range( 2f , 10 ) );
                }
                else if( rd < 8 )
                {
                    beginMoveAroundForTargetOneSideAnotherWay( 1.0f , UnityEngine.Random.Range( 3f , 10 ) , UnityEngine.Random.Range( 0f , 0.15f ) );
                }
                else
                {
                    beginMoveAroundForTargetAnotherSide( 3.0f , UnityEngine.Random.Range( 3f , 10 ) , UnityEngine.Random.Range( 0f , 0.15f ) );
                }
            }
           
            if( monster.moveHandler.isBlock() )
            {
                beginBlockMove( UnityEngine.Random.Range( 1 , 2f ) );
            }
        }

        protected override void attack()
        {
            base.attack();
            if( isThrowing ) { return; }
            // Melee only when within 2 units and almost level (under 0.4 vertically); doAttack is
            // cleared so one opening gives one swing.
            if( doAttack && dist_2_target < 2 && diff_y_abs < 0.4f )
            {
                if( monsterAnim.isCanAtk() )
                {
                    doAttack = false;
                    monsterAnim.attack0();
                    turnToTarget();
                    if( UnityEngine.Random.Range( 0 , 10 ) < rest_prob )
                    {
                        beginRest( UnityEngine.Random.Range( 0.5f , 1 ) );
                    }                   
                }
            }
        }

        public override void SetSaveState( DrareRix.TorritroStateObject saveDict )
        {
            base.SetSaveState( saveDict );
            saveDict.SetAttribute( "isThrowing" , isThrowing );
            saveDict.SetAttribute( "throw_timer" , throw_timer );
            // Vector2 is stored widened to Vector3 and narrowed back on restore; throw_duration is
            // not saved and keeps the value rolled in Start.
            saveDict.SetAttribute( "throw_dir" , (Vector3)throw_dir );
            saveDict.SetAttribute( "rest_prob" , rest_prob );
        }

        public override void RestoreState( DrareRix.TorritroStateObjectRestore saveDict )
        {
            base.RestoreState( saveDict );
            saveDict.TryGetAttribute( "isThrowing" , out isThrowing );
            saveDict.TryGetAttribute( "throw_timer" , out throw_timer );
            Vector3 vec;
            saveDict.TryGetAttribute( "throw_dir" , out vec );
            throw_dir = vec;
            saveDict.TryGetAttribute( "rest_prob" , out rest_prob );
        }


    }
}
