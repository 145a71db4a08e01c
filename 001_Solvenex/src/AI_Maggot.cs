/*
 * Drives a monster that picks a hero target, wanders with random movement patterns and lunges at
 * the target in a dash attack, keeping other Photon clients in step through RPCs. attack starts
 * the lunge and records dashAtk_target. On dashing frames it then steers the dash, halts it near
 * that target and, through _sync_dash_info_flag, sends the direction once per dash. On the master
 * client, SoulErosionAtkEvilExplode picks explosion points and broadcasts them to every client.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;
using Photon;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex
{
    public class AI_Maggot : MonsterAI
    {
        //atk0-->pause for a while-->dash, damage creature-->return back
        private Transform dashAtk_target;
        /// <summary>
        /// When true, the dash direction is sent on the next dashing frame; it is re-armed on every
        /// non-dashing frame and cleared after one send.
        /// </summary>
        private bool _sync_dash_info_flag=false;

        protected override void Start()
        {
            base.Start();
            monster.born();
            monsterAnim.born();
            attack_rate = 1.8f;
        }

        protected override void  Update ()
        {
            base.Update();

            if(monster.propertiesInspector.CurrentHp<=0){
                monster.IsAlive = false;
                monsterAnim.die();
                return;
            }


        }
        /// <summary>
        /// With no target, takes the nearest hero within 10 units; with one, switches to a random
        /// discovered hero within 5 units, keeping the current target when none is found.
        /// </summary>
        protected override void resetTarget ()
        {
            base.resetTarget ();
            if(attack_target==null)
            {
                attack_target=MyAI.getNearestTransform(hero_layer.transform,transform, 10f);
                return;
            }
            var tmp=MyAI.getRandomTransformDiscovered(hero_layer.transform,transform, 5f);
            if(tmp!=null)
            {
                attack_target=tmp;
                return;
            }
        }

        protected override void move ()
        {
            base.move ();
            if(m_moveType==MonsterAI.MonsterMoveType.None)
            {
                // Random.Range(int, int) excludes its upper bound, so r is 0–9: 0 rests (10%);
                // otherwise being closer than 1 unit retreats, else 1–4 moves around and 5–7 or
                // 8–9 circle the target.
                int r=Random.Range(0,10);

                if(r == 0)
                {
                    beginRest(Random.Range(0.5f, 1.5f));
                }
                else
                if (dist_2_target < 1f)
                {
                    beginMoveAwayTargetXAwayYNear(Random.Range(0.5f,3f));
                }
                else if(r < 5)
                {
                    beginMoveToAround(1f, Random.Range(1f, 2f), Random.Range(2f, 10f));
                }
                else if (r < 8)
                {
                    beginMoveAroundForTargetOneSideAnotherWay(1f, Random.Range(3f, 10f), Random.Range(0f, 0.15f));
                }
                else
                {
                    beginMoveAroundForTargetAnotherSide(3f, Random.Range(3f, 10f), Random.Range(0f, 0.15f));
                }
            }
            // Checked after the pattern is chosen, so a blocked monster switches to a block move
            // whatever was picked.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(Random.Range(1f, 2f));
            }
        }   
        protected override void attack ()
        {
            base.attack ();

            // Clearing doAttack limits each grant to one attack.
            if (doAttack&&dist_2_target < monster.AttackDis&&
				monsterAnim.isCanAtk()&&
                diff_y_abs < 0.5f)
            {
                doAttack=false;

                monsterAnim.attack0 ();

                turnToTarget();


                dashAtk_target=attack_target;
            }

            if (attack_target!=null&&
                dashAtk_target != null && 
                monster.isDashFont)
            {
                //to fixed dash dir
                Vector2 dir = Vector2.zero;
                dir.x=monster.getDir();
                dir.y=attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                
                if(MyMath.Distance(transform.position,dashAtk_target.transform.position)<0.8f)
                {
                    // Example: at speed 6 one RPC sends 0; afterwards 0 equals 0, so no more RPCs
                    // go out.
                    if (0f != monster.dashFront_speed)
                    {
                        photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, 0f);
                    }
                    monster.dashFront_speed=0f;
                    
                }
                

                if(_sync_dash_info_flag){
                    _sync_dash_info_flag=false;
                    monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }
                
            }else{
                    _sync_dash_info_flag=true;
            }
        }

        [DoNotRename]
        public void SoulErosionAtkEvilExplode(){
            // Only the master rolls the offsets, and sending with RpcTarget.All, itself included,
            // makes every client spawn the four explosions at the same points, each within 1.2
            // units in x and y.
            if(!PhotonNetwork.IsMasterClient)return;

            if(m_isSoulErosion){
                for(int i=0;i<4;++i){
                    Vector3 born_p=transform.position;
                    born_p.x+=Random.Range(-1.2f,1.2f);
                    born_p.y+=Random.Range(-1.2f,1.2f);
                    photonView.RPC("OnEventBornEvilExplosion",RpcTarget.All,born_p);
                }
            }
        }

        [PunRPC]
        protected void OnEventBornEvilExplosion(Vector3 born_p){
            BornEvilExplosion(born_p);
        }

        /// <summary>
        /// The Vector3 from the RPC converts to Vector2 here, dropping z, so the explosion is
        /// placed at z 0.
        /// </summary>
        private void BornEvilExplosion(Vector2 born_pos)
        {
            GameObject Explosion=ddSystem.effectsMgr.getEffectByName("evil_explode_effect");
            Explosion.transform.position = born_pos;
            DamageInfo damageComponent = Explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageComponent.damage=monster.propertiesInspector.attack;
            damageComponent.tag = "eDamage_collider";
        }

        public override void SetSaveState (DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState (saveDict);
            saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);
        }

        public override void RestoreState (DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState (saveDict);
            saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);
        }
    }
}
