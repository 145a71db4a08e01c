/*
 * Sets off one fire explosion just ahead of this object on init, fetching the effect by name from
 * ddSystem.effectsMgr and scaling its damage from the owning hero's attack. It registers with
 * CharacterBeAttackedSub in Start. The first reported hit whose attacker carries the effect's name
 * has its real damage cut to a tenth, and then the object unsubscribes. OnDestroy also
 * unsubscribes.
 */
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex
{
    /// <summary>
    /// 在当前位置前方爆炸，爆炸效果同火球
    /// </summary>
    public class Skill_BurstedBarrel : ExtraObjInNet, Observer
    {

        private string explode_effect_name="fire_explode_effect";
        public float atk_damage_factor;

        private Hero hero;


        protected override void Start()
        {            
            base.Start();
            CharacterBeAttackedSub.GetInstance().addObserver(this);

        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            hero = base.owner_net.GetComponent<Hero>();
            GameObject exploInst = ddSystem.effectsMgr.getEffectByName(explode_effect_name);
            Vector3 bornPos = base.transform.position;
            // Places the effect one unit along getDir() and 0.05 lower in z.
            bornPos.x += base.getDir();
            bornPos.z -= 0.05f;
            exploInst.transform.position = bornPos;
            exploInst.GetComponent<Entity>().changeDir(getDir());
            DamageInfo dInfo_explo = exploInst.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // If the owner has no Hero, the effect keeps whatever damage it already had.
            if (hero != null)
            {
                dInfo_explo.damage = (int)(hero.propertiesInspector.attack*atk_damage_factor );
            }

            dInfo_explo.tag = "damage_collider";
            dInfo_explo.attacker_team_type = base.team_type;
            destroy_timer =3f;

        }

        protected override void DestroyObj()
        {
            base.DestroyObj();
        }

        /// <summary>
        /// 销毁时从消息中心去除自己
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearSelfFromSub();
        }

        public  void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }


        /// <summary>
        /// 被观察者状态改变时执行的操作
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            //当玩家被攻击时
            if (obEvent.type == ObEventType.CharacterBeAttacked && obEvent.obj != null)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                if (attackInfo != null && attackInfo.attacker.name.Equals(this.explode_effect_name))
                {
                    // Matching is by the attacker's name, so it needs the effect to keep that
                    // name. The reduced damage is truncated: 47 becomes 4. Unsubscribing right
                    // after means only the first matching hit is reduced.
                    attackInfo.real_damage = (int)(attackInfo.real_damage * 0.1f);

                    ClearSelfFromSub();
                }
            }
        }


        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            // The name goes through Utility's paired conversion on both save and restore, so the
            // same string comes back.
            saveDict.SetAttribute("explode_effect_name", Utility.ParseToLudeoNull(explode_effect_name));
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("explode_effect_name", out string eem);
            this.explode_effect_name = Utility.ParseFromLudeoNull(eem);
        }
    }
}
