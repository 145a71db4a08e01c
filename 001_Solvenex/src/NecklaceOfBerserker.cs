/*
 * Cuts the owner's skill cooldowns when the owner lands a critical hit, at most once per
 * takeEffect_interval seconds. PickUp registers the item with the character-attack subject, and
 * Update counts the lockout timer down. onNotify checks the event, applies the cut and shows an
 * effect parented to the owner's body.
 */
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 狂战士項鍊，其使用邏輯是：各角色暴击时触发全属性减冷却时间。
    /// </summary>
    public class NecklaceOfBerserker : PropTreasure,Observer
    {
        /// <summary>
        /// 降低冷却时间，单位为秒
        /// </summary>
        public int cd_cutDown_eachTime;

        /// <summary>
        /// 经过该时间后，才能再次触发
        /// </summary>
        public int takeEffect_interval;
        private float takeEffect_timer;       //计时器，使用后至为takeEffect_interval时间，当为0时才能使用

        /// <summary>
        /// 视觉特效预设体
        /// </summary>
        public GameObject effect_prefab;

        protected override void PickUp()
        {
            base.PickUp();
            CharacterAttackSub.GetInstance().addObserver(this);
        }
        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        void Update()
        {
            if (!props.isPickup)
            {
                return;
            }
            // Counts down only after pickup. Example: with takeEffect_interval 5, a critical at 0
            // s sets the timer to 5, and later criticals are ignored until about 5 s of frame time
            // has passed.
            if (takeEffect_timer > 0)
            {
                takeEffect_timer -= Time.deltaTime;
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            // 不在cd内才能使用
            if (takeEffect_timer > 0)
            {
                return;
            }

            if (props.Owner == null)
            {
                return;
            }

            if (props.Owner.Skill == null)
            {
                return;
            }

            // 主角发动攻击
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                if (props.Owner == null)
                {
                    return;
                }

                AttackInfo attackInfo = (AttackInfo)obEvent.obj;

                // The attacker is matched to the owner by GameObject name, and only critical hits
                // count; any other attack leaves the timer as it was.
                if (attackInfo != null && attackInfo.attacker != null && (attackInfo.attacker).name.Equals(props.Owner.transform.name) && attackInfo.isCritial)
                {
                    // 刷新总计时
                    takeEffect_timer = takeEffect_interval;

                    // 冷却全减
                    props.Owner.Skill.cdCutDown(cd_cutDown_eachTime);

                    // 视觉展示——横向镜像
                    GameObject effect = ddSystem.effectsMgr.getEffectByName(effect_prefab.name);
                    Transform charater_view = props.Owner.NoumenonTransform;
                    effect.transform.parent = charater_view;
                    // The position is local to the owner's noumenon, so once placed the effect
                    // moves with the body.
                    effect.transform.localPosition = new Vector3(-charater_view.transform.localPosition.x, -props.Owner.BodyHeight, 0);

                    if (props.Owner.IsOwner)
                    {
                        // Only the client where the owner's IsOwner is true reports the trigger.
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                    }
                }
            }
        }
        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }
    }
}
