/*
 * An animator-driven effect with no behaviour beyond Effect_Animator's own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
	public class DemonPowerExplode : Effect_Animator
	{

		public override void init()
		{
			base.init();
		}
	}
}
