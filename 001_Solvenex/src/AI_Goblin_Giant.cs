/*
 * Controls a giant goblin that approaches or circles heroes and makes melee attacks when close and
 * level. It also fires its skill on a 5–7 second cycle, which can start even while it is reacting
 * to a hit. While a dash is active, it aims the dash vertically at the target and sends that
 * direction to the other clients.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
	public class AI_Goblin_Giant : MonsterAI
	{
		private float jump_atk_interval = 5f;

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 7f);
				return;
			}
			// Once a target exists, it is swapped for a random hero discovered within 7 units. The
			// old target is kept when none is found.
			Transform randomTransformDiscovered = MyAI.getRandomTransformDiscovered(hero_layer.transform, base.transform, 7f);
			if (randomTransformDiscovered != null)
			{
				attack_target = randomTransformDiscovered;
			}
		}

		protected override void discoverTarget()
		{
			base.discoverTarget();
			reset_target_time = 2f;
		}

		protected override void move()
		{
			base.move();
			if (m_moveType == MonsterMoveType.None)
			{
				// Roll 0–9: 0 rests (10%). 1–4 (40%) backs away when nearly aligned in x but more
				// than 0.3 off in y, otherwise heads toward the target. 5–9 (50%) circles.
				int roll = Random.Range(0, 10);
				if (roll == 0)
				{
					beginRest(Random.Range(0.2f, 1.5f));
				}
				else if (roll < 5)
				{
					if (diff_x_abs < 1.5f && diff_y_abs > 0.3f)
					{
						beginMoveAwayForTarget(Random.Range(0.5f, 1.5f), Random.Range(4f, 8f), Random.Range(0f, 0.15f));
					}
					else
					{
						beginMoveToTargetYPrefered(3f, 5, 1.3f);
					}
				}
				else
				{
					beginMoveAroundTargetThreeWay(4f, 1.2f, 3f);
				}
			}
			if (monster.moveHandler.isBlock())
			{
				beginBlockMove(2f);
			}
		}

		protected override void attack()
		{
			base.attack();
			if (doAttack && monsterAnim.isCanAtk() && !(dist_2_target >= monster.AttackDis) && !(diff_y_abs >= 0.3f))
			{
				doAttack = false;
				turnToTarget();
				monsterAnim.attack0();
			}
			jump_atk_interval -= Time.deltaTime;
			// The skill starts once the interval runs out, if the animator can attack or is in
			// either hit-reaction state. The next interval is 5, 6 or 7, since int Range excludes
			// 8.
			if (jump_atk_interval < 0f && (monsterAnim.isCanAtk() || monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beAttackedA") || monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beAttackedB")))
			{
				jump_atk_interval = Random.Range(5, 8);
				turnToTarget();
				monsterAnim.skill();
			}
			// During the first 65% of the skill animation, a target behind the giant (diff_x
			// opposite in sign to its facing) requests a turn.
			if (!monsterAnim.isNotInState("skill") && monsterAnim.cur_stateInfo.normalizedTime < 0.65f && diff_x * (float)monster.getDir() < 0f)
			{
				monster.moveHandler.needTurn = true;
			}
			if (monster.isDashFont)
			{
				Vector2 zero = Vector2.zero;
				zero.x = monster.getDir();
				// The dash vector is the facing in x and the raw height difference in y. It is
				// re-sent to the others on every dashing tick.
				zero.y = attack_target.position.y - base.transform.position.y;
				monster.dash_dir = zero;
				base.photonView.RPC("RpcSetDashDirInDashFront", Photon.Pun.RpcTarget.Others, monster.dash_dir);
			}
		}

		[DoNotRename]
		private void makeHeroBeAtked()
		{
			foreach (Hero hero in ddSystem.heros)
			{
				// Every living hero closer than 5 units plays a hit reaction.
				if (hero.IsAlive && MyMath.Distance(hero.transform.position, base.transform.position) < 5f)
				{
					hero.GetComponent<HeroAnim>().beAttacked(1);
				}
			}
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("jump_atk_interval", jump_atk_interval);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("jump_atk_interval", out jump_atk_interval);
		}
	}
}
