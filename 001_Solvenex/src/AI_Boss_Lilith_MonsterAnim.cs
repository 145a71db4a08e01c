/*
 * Animation subclass whose beAttackedA ignores the times count and only calls
 * UpdateCurrentStateInfo.
 */
using UnityEngine;

namespace Solvenex
{
	public class AI_Boss_Lilith_MonsterAnim : MonsterAnim
	{
		protected override void Start()
		{
			base.Start();
		}

		public override void beAttackedA(int times)
		{
			this.UpdateCurrentStateInfo();
		}
	}
}
