/*
 * On Start, writes damage to the child DamageInfo; the default of -1 leaves the existing value in
 * place.
 */
using UnityEngine;

namespace Solvenex
{
	public class SetDamageInfo : MonoBehaviour
	{
		public int damage = -1;
		private void Start()
		{
			var damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			if (damage != -1)
			{
				damageInfo.damage = damage;
			}
		}
	}
}
