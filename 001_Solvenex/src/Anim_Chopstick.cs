/*
 * Drives a thrown projectile frame by frame from its animator state. In "flying" it moves straight
 * or follows a target, and it drops into "fall" after covering fly_Dist. In "fall" it keeps moving
 * and can ease its body down toward a ground height. An attack hit may roll a dumpling, which the
 * next qualifying wall hit spawns one frame later through a coroutine. The roll is kept through
 * save and restore, so a reloaded projectile still carries it.
 */
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex;

public class Anim_Chopstick : FlyingObj
{
	public bool isFallGround;

	public float fallGround_height;

	/// <summary>
	/// Window in seconds, counted from the start of the fall state, during which the body is eased
	/// toward fallGround_height.
	/// </summary>
	public float fallGround_time = 0.17f;

	public GameObject dumpling_sprite;

	/// <summary>
	/// Set by a 23% roll on attack hit and cleared once the dumpling is spawned; while it is true
	/// no further roll happens.
	/// </summary>
	private bool is_stewDumpling;

	public GameObject dumplingObj;

	protected override void Start()
	{
		base.Start();
		is_stewDumpling = false;
	}

	protected override void Update()
	{
		base.Update();
		AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
		if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying"))
		{
			if (isFollowing)
			{
				FollowingFlying();
			}
			else
			{
				NormalFlying();
			}
			// The transition and isHit checks keep the fall from starting while the animator is
			// already changing state or a hit is being handled.
			if (MyMath.Distance(startPos, base.transform.localPosition) >= fly_Dist && !animator.IsInTransition(0) && !isHit)
			{
				arrowFall();
			}
		}
		else if (currentAnimatorStateInfo.fullPathHash != Animator.StringToHash("Base Layer.hit") && currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.fall"))
		{
			if (isFallGround)
			{
				// Elapsed time in the state is normalizedTime times clip length; once it passes
				// fallGround_time, the projectile stops moving in this state.
				if (currentAnimatorStateInfo.normalizedTime * currentAnimatorStateInfo.length < fallGround_time)
				{
					Vector3 localPosition = noumenon.localPosition;
					// Each frame closes the fraction deltaTime/fallGround_time of the remaining
					// gap: with y 1, target 0, time 0.17 and deltaTime 0.017, y goes to 0.9, then
					// to 0.81.
					localPosition.y -= (localPosition.y - fallGround_height) * (Time.deltaTime / fallGround_time);
					noumenon.localPosition = localPosition;
					if (isFollowing)
					{
						FollowingFlying();
					}
					else
					{
						NormalFlying();
					}
				}
			}
			else if (isFollowing)
			{
				FollowingFlying();
			}
			else
			{
				NormalFlying();
			}
		}
	}

	public override void SetFlyDir(float angle)
	{
		base.SetFlyDir(angle);
		startPos = base.transform.localPosition;
		// Scales speed by fly_Dist/5, since (d-5)/5+1 equals d/5: fly_Dist 10 doubles it and 2.5
		// halves it, so a throw takes about the same time whatever its range.
		speed *= (fly_Dist - 5f) / 5f + 1f;
	}

	protected override void attackCollided()
	{
		base.attackCollided();
		if (null != animator)
		{
			if (!is_stewDumpling)
			{
				is_stewDumpling = Random.value < 0.23f;
				if (is_stewDumpling)
				{
					dumpling_sprite.SetActive(value: true);
				}
			}
			// Clears isHit because the flying-state range check requires !isHit; without this the
			// fall could not start after an attack hit.
			isHit = false;
		}
	}

	protected override void collideWall(DIR collide_dir)
	{
		// Animator and ddSystem are looked up here if still null, so the code below can use them.
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
		if (ddSystem == null)
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		}
		base.collideWall(collide_dir);
		AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
		// Past half of the fall's normalized time, a wall touch is ignored entirely and isHit is
		// left as it was.
		if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.fall") && currentAnimatorStateInfo.normalizedTime > 0.5f)
		{
			return;
		}
		// Side walls always count, the ceiling only while moving up and the floor only while
		// moving down, so touching a surface the projectile is leaving does nothing.
		if (null != animator && (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT || (collide_dir == DIR.UP && speed_vec.y > 0f) || (collide_dir == DIR.DOWN && speed_vec.y < 0f)))
		{
			if (is_stewDumpling)
			{
				BornDumpling();
			}
			animator.CrossFade("hit", 0.1f);
			Transform noumenonTransform = base.transform.Find("noumenon");
			DamageInfo damageInfo = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			GameObject hitEffect = ddSystem.effectsMgr.getEffectByName(damageInfo.attack_effect);
			if (hitEffect != null)
			{
				Vector3 position = Vector3.zero;
				position.x = base.transform.position.x;
				// The effect is nudged 0.5 toward the wall that was hit; ceiling and floor hits
				// keep the projectile's x.
				if (collide_dir == DIR.LEFT)
				{
					position.x -= 0.5f;
				}
				else if (collide_dir == DIR.RIGHT)
				{
					position.x += 0.5f;
				}
				position.y = base.transform.position.y;
				hitEffect.transform.position = position;
				hitEffect.GetComponent<Entity>().changeDir(m_ent.getDir());
				// Child effects are placed at the body's world height, while the root stays at the
				// projectile's own y.
				Vector3 childPos = position;
				childPos.y = noumenonTransform.position.y;
				for (int i = 0; i < hitEffect.transform.childCount; i++)
				{
					Transform child = hitEffect.transform.GetChild(i);
					child.position = childPos;
				}
			}
		}
		else
		{
			isHit = false;
		}
	}

	protected virtual void arrowFall()
	{
		animator.Play("fall", 0, 0f);
	}

	[DoNotRename]
	private void BornDumpling()
	{
		if (is_stewDumpling)
		{
			StartCoroutine(BornDumpling_Process());
		}
	}

	private IEnumerator BornDumpling_Process()
	{
		// Spawning waits for the end of the frame; the dumpling appears 0.2 below the projectile,
		// and the flag is cleared so it drops only once.
		yield return new WaitForEndOfFrame();
		Vector3 position = this.transform.position;
		position.y -= 0.2f;
		ddSystem.itemDropSys.supply_dropSys.GetSupplyDumpling(position);
		is_stewDumpling = false;
	}

	public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("fallGround_time", fallGround_time);
		saveDict.SetAttribute("is_stewDumpling", is_stewDumpling);
	}

	public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("fallGround_time", out fallGround_time);
		saveDict.TryGetAttribute("is_stewDumpling", out is_stewDumpling);
	}
}
