using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Solvenex
{
	/// <summary>
	/// Collects the transforms of shadow colliders entering the trigger whose x scale sign is
	/// opposite to the parent Skill_Medusa's.
	/// </summary>
	public class MedusaSkillCollider : MonoBehaviour {
		private List<Transform> enemyTransformList = new List<Transform>();
		private List<Transform> heroTransformList = new List<Transform>();
		private Skill_Medusa _skill_Medusa;
		
		private void Start()
		{
			_skill_Medusa = transform.parent.GetComponent<Skill_Medusa>();
		}

		private void Update () {
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.gameObject.tag == "monster_shadow" || other.gameObject.tag == "shadow")
			{
				Transform tr = other.transform.parent;
				// A negative product means the x scales have opposite signs, so the two face each
				// other.
				if (tr.localScale.x * _skill_Medusa.transform.localScale.x < 0)
				{
					enemyTransformList.Add(tr);
				}
			}
			else if (other.gameObject.tag == "hero_shadow")
			{
				// hero_shadow entries go into heroTransformList.
				Transform tr = other.transform.parent;
				if (tr.localScale.x * _skill_Medusa.transform.localScale.x < 0)
				{
					heroTransformList.Add(tr);
				}
			}
			
		}

		/// <summary>
		/// The live list is returned, so callers see later additions; it is never cleared here.
		/// </summary>
		public List<Transform> GetEnemyTransformList()
		{
			return this.enemyTransformList;
		}

		public List<Transform> GetHeroTransformList()
		{
			return this.heroTransformList;
		}
	}
}
