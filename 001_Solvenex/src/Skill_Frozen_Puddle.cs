/*
 * A puddle that freezes creatures inside it and then ends. Start moves it to the stage's temp
 * layer and starts DelayDestroy, which counts duration down by frame time and then cross-fades to
 * the end state. Heroes and monsters that enter get a Freezing debuff with loop_time_limits + 1 as
 * its last argument, and those that leave get it again with 1. isAffectHero and isAffectMonster
 * gate each side, and restore reloads duration and the animator state and restarts the countdown.
 */
using System.Collections;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex
{
	public class Skill_Frozen_Puddle : Entity
	{
		[SerializeField]
		private int loop_time_limits = 5;

		private int loop_times;
		
		protected Animator _animator;
		public bool isAffectMonster = true;
		public bool isAffectHero = true;
		
		private float duration;

		private Coroutine destroyCoroutine;
		
		protected override void Start()
		{
			base.Start();
			loop_times = 0;
			_animator = GetComponent<Animator>();
			transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
			// The integer limit is reused as seconds, so the default of 5 gives 5 seconds before
			// the end cross-fade.
			duration = loop_time_limits;
			destroyCoroutine = StartCoroutine(DelayDestroy());
		}

		private IEnumerator DelayDestroy()
		{
			while (duration > 0.0f)
			{
				duration -= Time.deltaTime;
				yield return null;
			}
			
			_animator.CrossFade("Base Layer.end", 0.1f);
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.gameObject.CompareTag("hero_shadow") && isAffectHero) {
				var creature = other.transform.GetComponentInParent<Creature>();
				if (creature == null)
				{
					return;
				}
				
				creature.GetDebuff(Debuff.DebuffType.Freezing, damage: 0, loop_time_limits + 1);
			} else if (other.gameObject.CompareTag("monster_shadow") && isAffectMonster)
			{
				var monster = other.transform.GetComponentInParent<Monster>();
				if (monster == null)
				{
					return;
				}
				// These are exact, case-sensitive GameObject name matches: monsters with these six
				// names are never frozen, but an instance whose name carries any suffix does not
				// match.
				if(!monster.name.Equals("bat") && !monster.name.Equals("devilEye")
					&& !monster.name.Equals("ghost") && !monster.name.Equals("gargoyle")
					&& !monster.name.Equals("skullDragon") && !monster.name.Equals("worm"))
				{
					monster.GetDebuff(Debuff.DebuffType.Freezing, damage: 0, loop_time_limits + 1);
				}
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.gameObject.CompareTag("hero_shadow") && isAffectHero) {
				var creature = other.transform.GetComponentInParent<Creature>();
				if (creature == null)
				{
					return;
				}
				
				creature.GetDebuff(Debuff.DebuffType.Freezing, damage: 0, 1);
			} else if (other.gameObject.CompareTag("monster_shadow") && isAffectMonster)
			{
				var monster = other.transform.GetComponentInParent<Monster>();
				if (monster == null)
				{
					return;
				}
				if(!monster.name.Equals("bat") && !monster.name.Equals("devilEye")
				   && !monster.name.Equals("ghost") && !monster.name.Equals("gargoyle")
				   && !monster.name.Equals("skullDragon") && !monster.name.Equals("worm"))
				{
					monster.GetDebuff(Debuff.DebuffType.Freezing, damage: 0, 1);
				}
			}
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("duration", duration);
			saveDict.SetAttribute("animFullPathHash", _animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
			saveDict.SetAttribute("normalizedTime", _animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
			saveDict.SetAttribute("loop", _animator.GetCurrentAnimatorStateInfo(0).loop);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("duration", out duration);
			if (_animator)
			{
				int animFullPathHash = 0;
				float normalizedTime = 0.0f;
				bool loop = false;
				
				saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
				saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
				saveDict.TryGetAttribute("loop", out loop);
				// A saved time past 1 clamps to the end of the clip, and a looping state saved at
				// exactly 1.0 wraps to 0.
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
			// Ends the countdown begun in Start before a new one begins.
			StopCoroutine(destroyCoroutine);
			// DelayDestroy counts down from the restored duration, so the countdown continues.
			StartCoroutine(DelayDestroy());
		}
	}
}
