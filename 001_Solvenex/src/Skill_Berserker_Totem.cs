/*
 * Runs a totem animation through born, a counted number of idle replays, and then die. Each
 * AnimEvtLoop call replays idle until loop_times exceeds loop_time_limits, and then plays die
 * instead. The count and the current animator state are saved and restored.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
	public class Skill_Berserker_Totem : Entity
	{
		[SerializeField]
		private int loop_time_limits = 5;

		private int loop_times;
		
		protected Animator _animator;
		
		protected override void Start()
		{
			base.Start();
			loop_times = 0;
			_animator = GetComponent<Animator>();
			transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
			_animator.Play("Base Layer.born", 0, 0.0f);
		}

		private void AnimEvtLoop()
		{
			// With the default limit of 5, calls one through six replay idle, and the seventh sees
			// 6 > 5 and plays die.
			if (loop_times > loop_time_limits)
			{
				_animator.Play("Base Layer.die", 0, 0.0f);
				return;
			}
			
			loop_times++;
			_animator.Play("Base Layer.idle", 0, 0.0f);
		}

		
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("loop_times", loop_times);
			saveDict.SetAttribute("animFullPathHash", _animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
			saveDict.SetAttribute("normalizedTime", _animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
			saveDict.SetAttribute("loop", _animator.GetCurrentAnimatorStateInfo(0).loop);
		}
		
		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("loop_times", out loop_times);
			// _animator is still null before Start, in which case only loop_times is restored.
			if (_animator)
			{
				int animFullPathHash = 0;
				float normalizedTime = 0.0f;
				bool loop = false;
				
				saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
				saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
				saveDict.TryGetAttribute("loop", out loop);
				// Saved times past 1 clamp to the end of the clip, so 2.3 plays at 1; a looping
				// state saved at exactly 1.0 wraps to 0.
				if (normalizedTime > 1f)
				{
					_animator.Play(animFullPathHash, 0, 1f);
				}
				else
				{
					if (loop)
					{
						normalizedTime %= 1f;
					}

					_animator.Play(animFullPathHash, 0, normalizedTime);
				}
			}
		}
	}
}
