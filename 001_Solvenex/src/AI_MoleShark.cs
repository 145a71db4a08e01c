/*
 * Drives a monster that walks on the surface, attacks at melee range, and uses a skill to burrow
 * and chase a hero underground before a dash attack. attack starts the burrow and launches
 * CanDashAtkDelay, which after 1.5 s either arms the dash or cancels burrowing. While underground,
 * move steers toward the target with a speed that ramps up to 8, and attack fires the dash on
 * contact. Each frame the body's sprites receive the ground cover's viewport height.
 */
using System;
using System.Collections;
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
	public class AI_MoleShark : MonsterAI
	{
		protected override void Start()
		{
			base.Start();
			this.body = base.transform.Find("noumenon/body");
			this.hide_sign = base.transform.Find("noumenon/groundCov");
			this.skill_rate = 6f;
			// The skill starts ready on about half the spawns (5 of the 10 possible values).
			if (UnityEngine.Random.Range(0, 10) < 5)
			{
				this.doSkill = true;
			}
			this.monster.MaxEstimatespeed = 10f;
		}

		protected override void Update()
		{
			base.Update();
			// The ground cover's viewport height is pushed each frame as _Down_y to every sprite
			// under body.
			float y = UnityEngine.Camera.main.WorldToViewportPoint(this.hide_sign.position).y;
			this.SetClipY(this.body, y);
		}

		/// <summary>
		/// Walks the hierarchy depth first. Reading renderer.material in Unity gives each renderer
		/// its own material instance, so the value is set per sprite.
		/// </summary>
		private void SetClipY(Transform t, float y)
		{
			SpriteRenderer spriteRenderer = t.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				spriteRenderer.material.SetFloat("_Down_y", y);
			}
			for (int i = 0; i < t.childCount; i++)
			{
				Transform child = t.GetChild(i);
				this.SetClipY(child, y);
			}
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == this.attack_target)
			{
				this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, base.transform, 8.5f);
			}
			else
			{
				// Once a target exists, it switches to a random discovered hero within 5 if there
				// is one, and otherwise keeps the old target.
				Transform randomTransformDiscovered = MyAI.getRandomTransformDiscovered(this.hero_layer.transform, base.transform, 5f);
				if (null != randomTransformDiscovered)
				{
					this.attack_target = randomTransformDiscovered;
				}
			}
		}

		protected override void discoverTarget()
		{
			base.discoverTarget();
			this.reset_target_time = 2f;
		}

		protected override void move()
		{
			base.move();
			if (!this.isMoveUnderground)
			{
				if (this.m_moveType == MonsterAI.MonsterMoveType.None)
				{
					if (UnityEngine.Random.Range(0, 10) == 0)
					{
						// On the surface, about 1 tick in 10 rests. Under 2 from the target it
						// retreats, and otherwise it approaches.
						this.beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
						return;
					}
					if (this.dist_2_target < 2f)
					{
						this.beginMoveAwayForTarget(UnityEngine.Random.Range(0.5f, 1f), 5f, UnityEngine.Random.Range(0f, 0.15f));
						return;
					}
					this.beginMoveToTargetYPrefered(2f, 5, 2f);
				}
			}
			else if (this.monsterAnim.run())
			{
				// The underground speed grows by 2 per second until it is at least 8. From 0 this
				// takes about 4 s, and the last frame can overshoot slightly.
				if (this.move_underground_speed < 8f)
				{
					this.move_underground_speed += Time.deltaTime * 2f;
				}
				Vector2 v = MyAI.moveToTargetYPreferred(this.attack_target, base.transform, this.move_underground_speed, 3);
				this.monster.moveHandler.offset_x += v.x;
				this.monster.moveHandler.offset_y += v.y;
				if (v.x * this.monster.getDir() < 0f)
				{
					this.monster.moveHandler.needTurn = true;
				}
			}
		}

		protected override void attack()
		{
			base.attack();
			// Surface attacks are considered only outside the run state, which is the state played
			// while burrowed.
			if (!this.monsterAnim.isRun())
			{
				if (this.doAttack && this.dist_2_target < this.monster.AttackDis && this.diff_y_abs < 0.2f && this.monsterAnim.isCanAtk())
				{
					this.doAttack = false;
					this.turnToTarget();
					this.monsterAnim.attack0();
				}
				else if (this.doSkill && this.dist_2_target < 8f && this.dist_2_target > 2f && this.monsterAnim.isCanSkill())
				{
					this.doSkill = false;
					this.turnToTarget();
					this.monsterAnim.skill();
					// Burrowing starts with the dash disarmed, and the coroutine arms it 1.5 s
					// later if it is still running. This keeps the dash from firing right at the
					// start.
					this.isCanDashAtk = false;
					this.isMoveUnderground = true;
					this.m_moveType = MonsterAI.MonsterMoveType.None;
					base.StartCoroutine(this.CanDashAtkDelay());
				}
			}
			else if (this.isCanDashAtk && this.dist_2_target < 0.15f)
			{
				this.isMoveUnderground = false;
				this.doAttack = false;
				this.doSkill = false;
				this.skill_timer = this.skill_rate;
				this.monsterAnim.dashAttack();
				this.beginRest(UnityEngine.Random.Range(0.2f, 1f));
			}
			if (this.monster.isDashFont)
			{
				// During the isDashFont phase, the dash direction is rebuilt from the facing and
				// the vertical gap to the target, then sent to the other clients.
				Vector2 dash_dir = Vector2.zero;
				dash_dir.x = this.monster.getDir();
				dash_dir.y = this.attack_target.position.y - base.transform.position.y;
				this.monster.dash_dir = dash_dir;
				this.monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[]
				{
					this.monster.dash_dir
				});
			}
			if (!this.monsterAnim.isNotInState("skill") && this.monsterAnim.cur_stateInfo.normalizedTime > 0.7f && this.monster.IsAlive)
			{
				this.monsterAnim.animator.Play("run");
				this.move_underground_speed = 0f;
				base.photonView.RPC("OnEventPlayAnimatorState", RpcTarget.All, new object[]
				{
					"run",
					0f
				});
			}
		}

		private IEnumerator CanDashAtkDelay()
		{
			yield return new WaitForSeconds(1.5f);
			// If run is not playing after the delay, the burrow is abandoned instead of arming the
			// dash.
			if (this.monsterAnim.isRun())
			{
				this.isCanDashAtk = true;
			}
			else
			{
				this.isMoveUnderground = false;
			}
			yield break;
		}

		[OPS.Obfuscator.Attribute.DoNotRenameAttribute]
		private void EvtSetCanBeAtked(int canBeAtked)
		{
			// 0 makes it untouchable: the hitbox and normal move collision go off and wall
			// collision goes on. Any other value reverses this, and both paths request a direction
			// reset.
			if (canBeAtked == 0)
			{
				this.monster.transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = false;
				this.monster.transform.Find("shadow").GetComponent<MoveCollideDetector>().enabled = false;
				this.monster.transform.Find("shadow").GetComponent<MoveWallCollideDetector>().enabled = true;
				this.monster.moveHandler.needResetDir = true;
			}
			else
			{
				this.monster.transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = true;
				this.monster.transform.Find("shadow").GetComponent<MoveCollideDetector>().enabled = true;
				this.monster.transform.Find("shadow").GetComponent<MoveWallCollideDetector>().enabled = false;
				this.monster.moveHandler.needResetDir = true;
			}
		}

		[PunRPC]
		protected void OnEventPlayAnimatorState(string state, float normalized)
		{
			// Plays the state on layer 0 from the given normalized time.
			this.monsterAnim.animator.Play(state, 0, normalized);
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			// The burrow fields are saved so a restored monster stays underground with the same
			// speed and dash readiness.
			saveDict.SetAttribute("isMoveUnderground", this.isMoveUnderground);
			saveDict.SetAttribute("move_underground_speed", this.move_underground_speed);
			saveDict.SetAttribute("isCanDashAtk", this.isCanDashAtk);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isMoveUnderground", out this.isMoveUnderground);
			saveDict.TryGetAttribute("move_underground_speed", out this.move_underground_speed);
			saveDict.TryGetAttribute("isCanDashAtk", out this.isCanDashAtk);
		}

		private Transform body;

		private Transform hide_sign;

		private bool isMoveUnderground;

		private float move_underground_speed;

		private bool isCanDashAtk;
	}
}
