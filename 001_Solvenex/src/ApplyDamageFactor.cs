/*
 * Once at Start, multiplies the damage of the DamageInfo found at child path noumenon/damageObject
 * by damage_factor, truncating to an int.
 */
using UnityEngine;

namespace Solvenex
{
	public class ApplyDamageFactor : MonoBehaviour
	{
		public float damage_factor = 1f;

		private void Start()
		{
			Transform damageObject = base.transform.Find("noumenon/damageObject");
			if (damageObject != null)
			{
				DamageInfo damageInfo = damageObject.GetComponent<DamageInfo>();
				if (damageInfo != null)
				{
					damageInfo.damage = (int)(damage_factor * (float)damageInfo.damage);
				}
			}
		}
	}
}
