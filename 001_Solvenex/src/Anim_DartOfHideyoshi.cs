/*
 * Runs a dart with the same flying and fall movement as other thrown objects. Walls do nothing to
 * it, reaching fly_Dist does not start a fall, and it removes itself after a saved five-second
 * lifetime. On an attack hit it plays "hit" and spawns a hit effect carrying the dart's damage.
 * The hit also attaches a freezing debuff to the dart's own damage data.
 */
using static Solvenex.Debuff;
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Anim_DartOfHideyoshi : FlyingObj
{
	public bool isFallGround;

	public float fallGround_height;

	public float fallGround_time = 0.17f;

	/// <summary>
	/// Remaining lifetime in seconds; it is saved and restored so a reloaded dart keeps its
	/// countdown.
	/// </summary>
	private float duration = 5f;

	public GameObject hitEffect;

	protected override void Start()
	{
		base.Start();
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
			if (MyMath.Distance(startPos, base.transform.localPosition) >= fly_Dist && !animator.IsInTransition(0) && !isHit)
			{
				// arrowFall is empty in this class, so this range check has no effect unless a
				// subclass overrides it.
				arrowFall();
			}
		}
		else if (currentAnimatorStateInfo.fullPathHash != Animator.StringToHash("Base Layer.hit") && currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.fall"))
		{
			if (isFallGround)
			{
				if (currentAnimatorStateInfo.normalizedTime * currentAnimatorStateInfo.length < fallGround_time)
				{
					Vector3 localPosition = noumenon.localPosition;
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
		// The countdown runs in every animator state, and DestorySelf is called on frames once
		// duration is below zero.
		if (duration >= 0f)
		{
			duration -= Time.deltaTime;
		}
		else
		{
			GetComponent<Entity>().DestorySelf();
		}
	}

	public override void SetFlyDir(float angle)
	{
		base.SetFlyDir(angle);
		startPos = base.transform.localPosition;
		speed *= (fly_Dist - 5f) / 5f + 1f;
	}

	protected override void attackCollided()
	{
		base.attackCollided();
		if (null != animator)
		{
			animator.Play("hit");
			GameObject effect = Object.Instantiate(hitEffect, ddSystem.stageCtrl.cur_stage.temp_objs_layer);
			effect.transform.position = base.transform.position;
			DamageInfo dartDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			// The debuff goes onto the dart's own DamageInfo, not onto the spawned effect's.
			dartDamage.debuff_obj = DebuffInfo.GetDebuffInfoByType(DebuffType.Freezing, 0, 5f, 4f);
			DamageInfo effectDamage = effect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			effectDamage.damage = dartDamage.damage;
			// The effect's collider tag follows the owner: names containing "character" get
			// "mDamage_collider", and any other owner, or no owner, gets "eDamage_collider".
			if (owner != null && GetOwner().name.Contains("character"))
			{
				effectDamage.transform.tag = "mDamage_collider";
			}
			else
			{
				effectDamage.transform.tag = "eDamage_collider";
			}
		}
	}

	/// <summary>
	/// Left empty, so wall contact neither stops nor redirects the dart.
	/// </summary>
	protected override void collideWall(DIR collide_dir)
	{
	}

	protected virtual void arrowFall()
	{
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("duration", duration);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("duration", out duration);
	}
}
