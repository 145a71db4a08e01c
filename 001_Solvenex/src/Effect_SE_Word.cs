/*
 * A particle effect that, on the first Update after each init, sets the sign of every particle
 * system's start rotation from the sign of the root's z scale. A negative z gives a negative
 * rotation; otherwise the rotation is positive. The pending check is saved and restored.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex { 
	/// <summary>
	/// 翻牌特效，在此处解决设定被朝翻转旋转的问题
	/// </summary>
	public class Effect_SE_Word : Effect_Particle
	{
		private bool needCheck_rotation = false;

		public override void init()
		{
			base.init();
			needCheck_rotation = true;
		}

		// Update is called once per frame
		protected override void Update()
		{
			base.Update();
			// Runs once per init, after base.Update has handled reuse.
			if (needCheck_rotation)
			{
				needCheck_rotation = false;
				CheckRotation();
			}
		}

		private void CheckRotation()
		{
			foreach (ParticleSystem ps in ps_arr)
			{
				if (ps != null)
				{
					if (this.transform.localScale.z < 0)
					{
						// Only the sign changes: a start rotation of 0.5 becomes -0.5 under a
						// negative z scale and stays 0.5 otherwise.
						ps.startRotation = -1f * Mathf.Abs(ps.startRotation);
					}
					else
					{
						ps.startRotation = Mathf.Abs(ps.startRotation);
					}
				}
			}
		}

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("needCheck_rotation", needCheck_rotation);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("needCheck_rotation", out needCheck_rotation);
        }
    }
}
