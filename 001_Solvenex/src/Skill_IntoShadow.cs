/*
 * For three seconds, changes the owning Hero into its shadow form. Only the client that owns the
 * hero makes the change.
 */
using UnityEngine;

namespace Solvenex
{
	public class Skill_IntoShadow : ExtraObjInNet
	{
		protected override void Start()
		{
			base.Start();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			destroy_timer = 3f;
			if (owner_net.IsMine)
			{
				Hero component = owner_net.GetComponent<Hero>();
				if (component != null)
				{
					component.becomeAnimal(CharaAnimType.CharaShadow);
				}
			}
		}
	}
}
