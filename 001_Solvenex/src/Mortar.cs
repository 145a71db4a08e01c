using System;
using UnityEngine;

namespace Solvenex
{
	/// <summary>
	/// Mortar launcher: MortarShoot sets the damage and target, then plays the shoot animation.
	/// </summary>
	public class Mortar: MonoBehaviour
	{
		public GameObject bomb_warning_prefab;
		[NonSerialized]
		public Vector3 attack_target;
		[NonSerialized]
		public GameObject bomb_warning_obj;
		private Animator animator;
		
		void Start()
		{
			animator = GetComponent<Animator>();
		}

		public void MortarShoot(int damage, Vector3 target)
		{
			DamageInfo di = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			di.damage = damage;
			// Every mortar shot carries hard_value 50 whatever the damage.
			di.hard_value = 50;
			attack_target = target;
			animator.Play("shoot");
		}

		private void OnDestroy()
		{
			if (bomb_warning_obj != null)
			{
				// Detached before Destroy so the warning is removed even when it is parented
				// elsewhere.
				bomb_warning_obj.transform.parent = null;
				Destroy(bomb_warning_obj);
			}
		}
	}
}
