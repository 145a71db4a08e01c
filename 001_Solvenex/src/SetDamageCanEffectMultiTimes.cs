/*
 * On Start, allows the child damageObject's DamageInfo to take effect more than once.
 */
using UnityEngine;
namespace Solvenex
{
	public class SetDamageCanEffectMultiTimes : MonoBehaviour
	{
		private void Start()
		{
			transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().isEffectMoreThanOnce = true;
		}
	}
}
