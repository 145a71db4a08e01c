/*
 * A berserk potion. UseItem runs the base use and then raises animation speed (owning client
 * only), move speed and attack damage, and attaches an optional effect to the owner's tip. Update
 * ends the state when the owner dies. StopEffect reverses each change once. TakeEffect only shows
 * the potion effect.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class GoBallisticPotion : Potion
    {//激奋药水

        /// <summary>
        /// Attack damage is multiplied by 1.3; speedAdd_factor 1.5 multiplies animation speed by
        /// 1.5 and adds 0.5 to the move factor.
        /// </summary>
        public float damage_factor = 1.3f;
        public float speedAdd_factor = 1.5f;

        public GameObject inspire_effect_prefab;//激奋特效


        //是否已经变身
        private bool isBecomeBerserker;

        //变身特效obj
        private GameObject effect_obj;

        protected override void Update()
        {
            base.Update();
            if (null == Owner)
            {
                return;
            }

            if (!isBecomeBerserker) return;

            if (!Owner.IsAlive)
            {
                StopEffect();
            }
        }

        //使用道具
        [DoNotRename]
        public override void UseItem(int seed)
        {
            base.UseItem(seed);
            GoBallistic();
        }

        // 激奋
        private void GoBallistic()
        {
            if (Owner.IsOwner)
            {
                // StopEffect divides under the same owner check, so the multiply and divide always
                // pair up.
                Owner.multiplyAnimSpeedFactor(speedAdd_factor);
            }
            Owner.moveSpeed_factor += speedAdd_factor - 1f;
            Owner.attack_damage_factor *= damage_factor;
            isBecomeBerserker = true;

            //激奋状态下，可在头顶显示特效图片；
            if (inspire_effect_prefab != null)
            {
                // The instance hangs under the owner's tip at a fixed local offset, scaled by 1.4,
                // with the prefab's rotation.
                effect_obj = Instantiate(inspire_effect_prefab);
                effect_obj.transform.name = inspire_effect_prefab.transform.name;
                effect_obj.transform.parent = Owner.tip;
                effect_obj.transform.localPosition = new Vector3(0f, 0.3f, -0.3f);
                effect_obj.transform.localScale = new Vector3(1.4f, 1.4f, 1f);
                effect_obj.transform.localRotation = inspire_effect_prefab.transform.localRotation;
            }
        }

        [DoNotRename]
        //使用药水效果
        protected override void TakeEffect()
        {
            //显示药水特效
            ShowEffect();//由于是瞬时效果，每次调用都会产生特效
        }


        //狂暴解除
        protected override void StopEffect()
        {
            // Later calls, such as one each frame while the owner is dead, do nothing after the
            // first.
            if (!isBecomeBerserker) return;
            isBecomeBerserker = false;
            //恢复属性
            if (Owner.IsOwner)
            {
                Owner.multiplyAnimSpeedFactor(1 / speedAdd_factor);
            }
            Owner.moveSpeed_factor -= speedAdd_factor - 1f;
            Owner.attack_damage_factor /= damage_factor;

            //省略药水本身的特效摧毁

            //销毁身上的变身特效对象
            if (inspire_effect_prefab != null && effect_obj != null)
            {
                Destroy(effect_obj);
            }
        }

    }
}
