/*
 * Extends BossAI with hooks that add no behaviour of their own: each override only forwards to the
 * BossAI version with the same arguments, while Awake, Update, OnDestroy and the five
 * string-taking AnimEvent methods are empty. The ten numbered subclasses inherit all of this
 * unchanged.
 */
using Erosion;
using Erosion.Serialization;
using Erosion.Tasks;
using Erosion.UI;

using Photon.Pun;
using Photon.Realtime;

using Steamworks;

using ToolBox;
using ToolBox.Serialization;

using UnityEngine;

using PhotonCustom;

using HalfFamished;
using HalfFamished.UI;

using Solvenex.Secret;

namespace Solvenex
{
	public class BossAI_Hotfix_Base : BossAI
	{

		protected void Awake()
		{
		}

		protected override void Start()
		{
			base.Start();
		}

		private void Update()
		{
		}

		public void AnimEvent_1(string data)
		{

		}
        
		public void AnimEvent_2(string data)
		{

		}

		public void AnimEvent_3(string data)
		{

		}

		public void AnimEvent_4(string data)
		{

		}

		public void AnimEvent_5(string data)
		{

		}

		private void OnDestroy()
		{
		}

		protected override void BeAttackedManyTimes()
		{
			base.BeAttackedManyTimes();
		}

		public override void BossDie()
		{
			base.BossDie();
		}

		protected override void OnEventBossDieOnLocal()
		{
			base.OnEventBossDieOnLocal();
		}

		public override void PaintingEnd()
		{
			base.PaintingEnd();
		}

		/// <summary>
		/// Default values bind to the compile-time type, so a call through a BossAI reference uses
		/// BossAI's default rather than this one.
		/// </summary>
		public override void ResumeAI(float delay_timer = 0)
		{
			base.ResumeAI(delay_timer);
		}

		public override void StartAnim()
		{
			base.StartAnim();
		}

		/// <summary>
		/// 2147483647 is int.MaxValue, converted to float when used as the default.
		/// </summary>
		public override void StopAI(float stopTime = 2147483647)
		{
			base.StopAI(stopTime);
		}

		public override void StopPainting()
		{
			base.StopPainting();
		}
	}

}
