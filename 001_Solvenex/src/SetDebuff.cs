/*
 * Attaches a debuff of debuffType to the child DamageInfo once, on the first Update.
 */
using UnityEngine;
namespace Solvenex
{
	public class SetDebuff : MonoBehaviour
	{
		public Debuff.DebuffType debuffType;
		
		private bool isInit;
		private void Start()
		{
			
		}

		private void Update()
		{
			if (isInit)
			{
				return;
			}

			isInit = true;
			initDebuff();
		}

		private void initDebuff()
		{
			var damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			// Strength is damage / 5 + 1 using integer division; for example, damage 12 gives 3.
			Debuff.DebuffInfo debuff = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType, damageInfo.damage / 5 + 1, -1f, -1f);
			if (debuff != null)
			{
				damageInfo.debuff_obj = debuff;
			}
		}
	}
}
