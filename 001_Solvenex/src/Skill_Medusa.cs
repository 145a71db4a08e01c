/*
 * Turns creatures caught in the skill's collider to stone. Enemies are petrified for the full
 * duration. Other heroes, never the owner, are petrified for half of it. The owner itself is
 * petrified for half as a failure roll. All creatures take the skill's damage value. TakeEffect
 * seeds the random generator from m_seed without moving it forward, so the failure roll is
 * repeatable for a given seed.
 */
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
	public class Skill_Medusa : ExtraObjInNet
	{
		[SerializeField]
		private float _succeed_percent = 90f;

		[SerializeField]
		private float _discoverDis = 3f;

		[SerializeField]
		private float _duration = 7f;

		[SerializeField]
		private MedusaSkillCollider _collider;

		protected override void Start()
		{
			base.Start();
		}

		[DoNotRename]
		private void TakeEffect()
		{
			if (!(owner_net == null))
			{
				UnityEngine.Random.InitState(m_seed);
				List<Transform> enemyTransformList = _collider.GetEnemyTransformList();
				for (int i = 0; i < enemyTransformList.Count; i++)
				{
					Creature enemyCreature = enemyTransformList[i].GetComponent<Creature>();
					if (enemyCreature != null)
					{
						enemyCreature.GetDebuff(Debuff.DebuffType.Petrochemical, damageInfo.damage, _duration);
					}
				}
				List<Transform> heroTransformList = _collider.GetHeroTransformList();
				for (int j = 0; j < heroTransformList.Count; j++)
				{
					Creature heroCreature = heroTransformList[j].GetComponent<Creature>();
					if (!(heroCreature == null) && !(heroCreature.transform == owner_net.transform))
					{
						heroCreature.GetDebuff(Debuff.DebuffType.Petrochemical, damageInfo.damage, _duration / 2f);
					}
				}
				// Random.Range(0, 100) gives a whole number from 0 to 99. With a succeed percent
				// of 90, the ten values 90 to 99 fail, which means a 10% chance of petrifying the
				// owner.
				if (UnityEngine.Random.Range(0, 100) >= _succeed_percent)
				{
					Creature ownerCreature = owner_net.GetComponent<Creature>();
					if (ownerCreature != null)
					{
						ownerCreature.GetDebuff(Debuff.DebuffType.Petrochemical, damageInfo.damage, _duration / 2f);
					}
				}
			}
		}

		/// <summary>
		/// RestoreState reads back these three keys.
		/// </summary>
		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("_succeed_percent", _succeed_percent);
			saveDict.SetAttribute("_discoverDis", _discoverDis);
			saveDict.SetAttribute("_duration", _duration);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("_succeed_percent", out _succeed_percent);
			saveDict.TryGetAttribute("_discoverDis", out _discoverDis);
			saveDict.TryGetAttribute("_duration", out _duration);
		}
	}
}
