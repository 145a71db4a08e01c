/*
 * Flies a ball out to fly_Dist, switches it to a "floating" state, and then homes it back to its
 * owner while dropping explosions along the return path. It is destroyed on reaching the owner, or
 * as soon as there is no owner. isFlyBack selects outbound or return movement in the floating
 * state, and isOver stops all logic once destruction is requested. Both flags are saved along with
 * the last explosion position.
 */
using System.Collections;
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Anim_EvilBall : FlyingObj
{
	public GameObject explosion_prefab;

	public float cast_explosion_interval;

	private Vector3 last_cast_pos;

	/// <summary>
	/// Set on reaching fly_Dist, on a side wall hit, or after the pause in DelayFlyBack; only the
	/// floating state reads it.
	/// </summary>
	private bool isFlyBack;

	private bool isOver;

	private float speed_temp;

	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();
		if (isOver)
		{
			return;
		}
		AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
		if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.flying"))
		{
			NormalFlying();
			if (MyMath.DistanceYHalf(startPos, base.transform.position) > fly_Dist)
			{
				animator.Play("floating");
				isFlyBack = true;
			}
		}
		else if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.floating"))
		{
			if (!isFlyBack)
			{
				NormalFlying();
				// speed is zeroed before the coroutine starts, so the speed != 0 check stops later
				// frames from starting it again during the 0.35 s pause.
				if (MyMath.DistanceYHalf(startPos, base.transform.position) > fly_Dist && speed != 0f)
				{
					speed_temp = speed;
					speed = 0f;
					StartCoroutine(DelayFlyBack());
				}
			}
			else if (null != owner)
			{
				// Steps toward the owner by speed times deltaTime along the normalized direction;
				// z is left unchanged.
				Vector2 moveDelta = owner.transform.position - base.transform.position;
				moveDelta = moveDelta.normalized * speed * Time.deltaTime;
				Vector3 position = base.transform.position;
				position.x += moveDelta.x;
				position.y += moveDelta.y;
				base.transform.position = position;
				// Facing flips whenever the x step points against the current direction.
				if (moveDelta.x * (float)m_ent.getDir() < 0f)
				{
					m_ent.changeDir(-m_ent.getDir());
				}
				if (MyMath.DistanceYHalf(last_cast_pos, base.transform.position) > cast_explosion_interval)
				{
					CastExplosion();
				}
				// Within 0.2 of the owner the ball ends; isOver keeps Update from running this
				// branch again before destruction.
				if (MyMath.DistanceYHalf(owner.transform.position, base.transform.position) < 0.2f)
				{
					isOver = true;
					m_ent.DestorySelf();
				}
			}
			else
			{
				isOver = true;
				m_ent.DestorySelf();
			}
		}
	}

	protected override void collideWall(DIR collide_dir)
	{
		base.collideWall(collide_dir);
		if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT)
		{
			isFlyBack = true;
		}
	}

	private void CastExplosion()
	{
		GameObject explosion = ddSystem.effectsMgr.getEffectByName(explosion_prefab.name);
		explosion.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
		explosion.transform.position = base.transform.position;
		DamageInfo explosionDamage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		DamageInfo ballDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		// Explosions deal 0.7 of the ball's damage, truncated: 10 gives 7, and 5 gives 3.
		explosionDamage.damage = (int)((float)ballDamage.damage * 0.7f);
		explosionDamage.tag = ballDamage.tag;
		Creature ownerCreature = owner.GetComponent<Creature>();
		// The team is set only if the owner has a Creature component.
		if (ownerCreature != null)
		{
			explosionDamage.attacker_team_type = ownerCreature.MyTeamType;
		}
		last_cast_pos = base.transform.position;
	}

	private IEnumerator DelayFlyBack()
	{
		yield return new WaitForSeconds(0.35f);
		speed = speed_temp;
		isFlyBack = true;
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("last_cast_pos", last_cast_pos);
		saveDict.SetAttribute("isFlyBack", isFlyBack);
		saveDict.SetAttribute("isOver", isOver);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("last_cast_pos", ref last_cast_pos);
		saveDict.TryGetAttribute("isFlyBack", out isFlyBack);
		saveDict.TryGetAttribute("isOver", out isOver);
	}
}
