/*
 * Flies an arrow whose body starts at fly_height and is tilted by fallDownAngle, sinking as it
 * travels. When the body reaches fallDownEnd_height, it hits as if striking the ground. Update
 * replaces the base per-frame logic and acts only in the flying state.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Anim_FallDownArrow : Anim_NormalArrow
{
	public float fallDownEnd_height;

	public float fallDownAngle = -15f;

	protected override void Start()
	{
		base.Start();
		if (fly_height != 0f)
		{
			Vector3 position = noumenon.position;
			position.y = fly_height;
			noumenon.position = position;
		}
		if (fallDownAngle != 0f)
		{
			base.transform.Find("noumenon").localRotation = Quaternion.Euler(new Vector3(0f, 0f, fallDownAngle));
		}
	}

	protected override void Update()
	{
		if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.flying"))
		{
			// Once the body is at or below the end height and no hit has happened yet,
			// attackCollided sets isHit, so this fires once.
			if (noumenon.localPosition.y > fallDownEnd_height)
			{
				Fly();
			}
			else if (!isHit)
			{
				attackCollided();
			}
		}
	}

	private void Fall()
	{
		animator.CrossFade("hit", 0.1f);
	}

	private void Fly()
	{
		Vector3 moveDelta = speed * Time.deltaTime * flyDir;
		Vector3 localPosition = base.transform.localPosition;
		localPosition.x += moveDelta.x;
		localPosition.y += moveDelta.y;
		base.transform.localPosition = localPosition;
		// Sink per frame is speed times tan(angle) times 0.9: speed 10, angle -15 (tan about
		// -0.268) and deltaTime 0.02 give about -0.048.
		float fallDelta = speed * Mathf.Tan(fallDownAngle / 180f * Mathf.PI) * 0.9f * Time.deltaTime;
		Vector3 noumenonPos = noumenon.localPosition;
		noumenonPos.y += fallDelta;
		noumenon.localPosition = noumenonPos;
	}

	protected override void attackCollided()
	{
		base.attackCollided();
		if (null != animator)
		{
			isHit = true;
			animator.CrossFade("hit", 0.1f);
		}
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("fallDownAngle", fallDownAngle);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("fallDownAngle", out fallDownAngle);
	}
}
