/*
 * Moves a ball forward every frame, whatever its state, and plays its "fall" animation once it is
 * past fly_Dist while flying or when it touches a side wall.
 */
using UnityEngine;

namespace Solvenex;

public class Anim_EvilLightningBall : FlyingObj
{
	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();
		NormalFlying();
		if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.flying") && MyMath.DistanceYHalf(base.transform.position, startPos) > fly_Dist)
		{
			animator.Play("fall");
		}
	}

	protected override void collideWall(DIR collide_dir)
	{
		base.collideWall(collide_dir);
		if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT)
		{
			animator.Play("fall");
		}
	}
}
