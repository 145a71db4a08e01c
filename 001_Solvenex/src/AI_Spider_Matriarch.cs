using UnityEngine;
using Spine;
using PN = Photon.Pun.PhotonNetwork;
using static Solvenex.Monster;
using DrareRix;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    // 蜘蛛母体
    public class AI_Spider_Matriarch : AI_Spider
    {
        /// <summary>
        /// Spawned by BornSpiderEgg at the damageObject child's position.
        /// </summary>
        public GameObject spider_egg_prefab;
        /// <summary>
        /// Set by the first lay and never cleared in this class. From then on, move keeps pushing
        /// the matriarch away from its target.
        /// </summary>
        private bool AfterLayEggMoveOnInit;
        /// <summary>
        /// Counts attack0 starts. At 8, the matriarch kills itself once the current attack
        /// animation ends.
        /// </summary>
        private int layEggNum;

        protected override void Start()
        {
            base.Start();
            // Overrides whatever attack_rate the base Start set. Base.Start must run first so this
            // value is not overwritten.
            attack_rate = 4;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 15);
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            // Discovering a target does not make the matriarch turn to face it.
            monster.moveHandler.needTurn = false;
        }

        protected override void move()
        {
            base.move();
            if (AfterLayEggMoveOnInit)
            {
                // Offsets are only written when monsterAnim.move() returns true.
                if (monsterAnim.move())
                {
                    // 产卵后，背对着target移动
                    Vector3 mov = MyAI.moveAwayTarget(attack_target, transform, monster.MoveSpeed);
                    monster.moveHandler.offset_x = mov.x;
                    monster.moveHandler.offset_y = mov.y;
                    // Same side test as the other spiders: a movement direction opposite the
                    // facing direction requests a turn.
                    if (mov.x * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }
        }

        protected override void attack()
        {
            base.attack();
            // Unlike the other attack methods, no distance or alignment check is made, so every
            // allowed attack lays an egg.
            if (this.doAttack)
            {
                this.doAttack = false;
                AfterLayEggMoveOnInit = true;
                monsterAnim.attack0();
                layEggNum++;
            }

            // Checked on every attack call, so after the eighth lay the matriarch waits until
            // isAttacking is false, then sets IsAlive false and plays die.
            if (layEggNum >= 8 && !monsterAnim.isAttacking())
            {
                monster.IsAlive = false;
                monsterAnim.die();
            }
        }

        [DoNotRename]
        public void BornSpiderEgg()
        {
            if (!PN.IsMasterClient)
                return;

            // Eggs appear at the "noumenon/damageObject" child, which must exist under this
            // transform.
            Vector3 pos = transform.Find("noumenon/damageObject").position;
            var egg = PunGameLobbyCtrl.InstantiateMasterObject(spider_egg_prefab.name, pos, Quaternion.identity);
            egg.transform.position = pos;
            // Restarts the egg's "born" state on layer 0 from normalized time 0.
            egg.GetComponent<Animator>().Play("born", 0, 0);
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // The lay count and movement flag are saved so a restored matriarch keeps its
            // remaining egg budget.
            saveDict.SetAttribute("AfterLayEggMoveOnInit", AfterLayEggMoveOnInit);
            saveDict.SetAttribute("layEggNum", layEggNum);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("AfterLayEggMoveOnInit", out AfterLayEggMoveOnInit);
            saveDict.TryGetAttribute("layEggNum", out layEggNum);
        }
    }
}
