/*
 * Flying object that, after FlyingObj's Start, attaches a debuff of type debuffType to the damage
 * collider at noumenon/damageObject.
 */
using UnityEngine;

namespace Solvenex {
    public class FlyingObjWithDebuff : FlyingObj{
        public Debuff.DebuffType debuffType;
        protected override void Start() {
            base.Start();
            DamageInfo damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Debuff strength is damage / 5 + 1. If no DebuffInfo comes back, debuff_obj keeps its
            // value.
            Debuff.DebuffInfo buffInfo = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType,damageInfo.damage / 5 + 1,-1,-1);
            if(buffInfo!=null)
            {
                damageInfo.debuff_obj = buffInfo;
            }
        }
    }
}
