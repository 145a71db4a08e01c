/*
 * Controls a melee monster that closes in, strikes from just outside point-blank range, and uses a
 * blink skill. attack() records in isBlink2Near whether the target was more than 4 units away when
 * the skill began. EvtTeleport, called as an animation event, reads that flag to pick between
 * landing behind the target and a farther random spot.
 */
using ND;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class AI_Dark_Assassin : MonsterAI
    {

        private bool isBeginFlag;
        /// <summary>
        /// Cached Entity of attack_target; it is refreshed when the target transform changes and is
        /// needed before the skill can start.
        /// </summary>
        private Entity atk_target_ent;
        /// <summary>
        /// Set at skill start when the target is over 4 units away; it selects the near placement
        /// rules in EvtTeleport.
        /// </summary>
        private bool isBlink2Near;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Same target selection as the other monsters: 10-unit first search, swap only for a
        /// target within 5 units, and an unlimited search once discovered.
        /// </summary>
        protected override void resetTarget()
        {
            base.resetTarget();
            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(
                   hero_layer.transform, transform, 10.0f);
            }
            else
            {
                Transform target = MyAI.getRandomTransformDiscovered(
                   hero_layer.transform, transform, 5.0f);
                if (target != null)
                {
                    attack_target = target;
                }
            }
            if (isBeginFlag && attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform);
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            isBeginFlag = true;
        }

        /// <summary>
        /// 2 in 10 rests. Within 1.5 units it backs off 3 to 5 units. Otherwise it approaches,
        /// preferring to line up in y.
        /// </summary>
        protected override void move()
        {
            base.move();
            switch (m_moveType)
            {
                case MonsterMoveType.None:
                    var randomValue = Random.Range(0, 10);

                    if (randomValue < 2)
                    {
                        beginRest(Random.Range(0.2f, 1.5f));
                    }
                    else if (dist_2_target < 1.5f)
                    {
                        beginMoveAwayForTarget(Random.Range(0.5f,2.0f), Random.Range(3f,5f), Random.Range(0.0f,0.2f));
                    }
                    else
                    {
                        beginMoveToTargetYPrefered(2f, 5, 2.0f);
                    }
                break;
            }

            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2.0f);
            }
        }

        protected override void attack()
        {
            base.attack();
            // The target must be within AttackDis, level within 0.2, and more than 1 unit away
            // horizontally, so a target right on top of the monster is not struck.
            if (doAttack
            && dist_2_target < monster.AttackDis
            && diff_y_abs < 0.2f
            && diff_x_abs > 1.0f
            && monsterAnim.isCanAtk())
            {
                doAttack = false;
                monsterAnim.attack0();
                turnToTarget();
                if (Random.Range(0, 10) < 4)
                {
                    beginRest(Random.Range(0.2f, 1.0f));
                }
            }
            // The skill waits until the target has an Entity component, which EvtTeleport uses for
            // getDir when blinking near.
            if (doSkill && monsterAnim.isCanSkill())
            {
                if(atk_target_ent == null || atk_target_ent.transform != attack_target)
                {
                    atk_target_ent = attack_target.GetComponent<Entity>();
                }
                if (atk_target_ent != null)
                {
                    doSkill = false;
                    monsterAnim.skill();
                    if(dist_2_target > 4.0f)
                    {
                        isBlink2Near = true;
                    }
                    else
                    {
                        isBlink2Near = false;
                    }
                }
            }
        }

		////======= 动画事件
		[OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private void EvtTeleport()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
                return;
            if (attack_target == null)
            {
                return;
            }
            BoxCollider2D[] coliders = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<BoxCollider2D>();
            var temp_vaild_coliders = new System.Collections.Generic.List<BoxCollider2D>();
            for (var i = 0; i < coliders.Length; i++)
            {
                if (coliders[i] != null)
                {
                    if (coliders[i].tag.Equals("move_collider") || coliders[i].tag.Equals("wall"))
                    {
                        temp_vaild_coliders.Add(coliders[i]);
                    }
                }
            }

            Vector3 pos = attack_target.position;
            bool vaild = true;
            if (isBlink2Near)
            {
                //Try Behind
                pos = attack_target.position;
                pos.x += -attack_target.GetComponent<Entity>().getDir() * 2.2f;
                pos.y -= 0.05f;
                for (var j = 0; j < temp_vaild_coliders.Count; j++)
                {
                    if (temp_vaild_coliders[j].OverlapPoint(pos))
                    {
                        vaild = false;
                        break;
                    }
                }
                if(vaild)
                {
                    transform.position = pos;
                    turnToTarget();
                    return;
                }
            }

            //Normal
            pos = attack_target.position;
            for (var i = 0; i < 10; i++)
            {
                var temp_pos = (Vector2)attack_target.position;
                if (isBlink2Near)
                {
                    if (Random.Range(0, 2) == 0)
                    {
                        temp_pos.x += Random.Range(-2.5f, -2.0f);
                    }
                    else
                    {
                        temp_pos.x += Random.Range(2.0f, 2.5f);
                    }
                    temp_pos.y += Random.Range(-0.3f, 0.3f);
                }
                else
                {
                    if (Random.Range(0, 2) == 0)
                    {
                        temp_pos.x += Random.Range(-8f, -4f);
                    }
                    else
                    {
                        temp_pos.x += Random.Range(4f, 8f);
                    }
                    temp_pos.y += Random.Range(-1.0f, 1.0f);
                }
                
                if (MyMath.DistanceYHalf(temp_pos, transform.position) < 3.0f)
                    continue;
                vaild = true;
                for (var j = 0; j < temp_vaild_coliders.Count; j++)
                {
                    if (temp_vaild_coliders[j].OverlapPoint(temp_pos))
                    {
                        vaild = false;
                        break;
                    }
                }
                if (vaild)
                {
                    pos = temp_pos;
                    break;
                }
            }
            transform.localPosition = pos;
            turnToTarget();

            // Only this random-placement path re-arms the attack and resets attack_timer, so a
            // strike can follow the blink at once.
            doAttack = true;
            attack_timer = attack_rate;
        }
		/// <summary>
		/// 保存信息
		/// </summary>
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isBeginFlag", this.isBeginFlag);
			// The target Entity is saved as its GameObject path, and only when one is cached.
			if(atk_target_ent)	saveDict.SetAttribute("atk_target_ent", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(this.atk_target_ent.gameObject, true, false)));
			saveDict.SetAttribute("isBlink2Near", this.isBlink2Near);
		}
		/// <summary>
		/// 恢复信息
		/// </summary>
		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isBeginFlag", out this.isBeginFlag);
			string _atk_target_ent;
			// The target is looked up by the saved path. If the key is missing or the lookup
			// fails, it falls back to the first hero in ddSystem.heros.
			if(saveDict.TryGetAttribute("atk_target_ent", out _atk_target_ent) && _atk_target_ent!=null && GameObject.Find(_atk_target_ent))	this.atk_target_ent = GameObject.Find(ND.Utility.ParseFromLudeoNull(_atk_target_ent)).GetComponent<Entity>();
			else	this.atk_target_ent = ddSystem.heros[0];
			saveDict.TryGetAttribute("isBlink2Near", out this.isBlink2Near);
		}
    }
}
