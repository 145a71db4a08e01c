/*
 * Makes a picked-up elf follow its owning hero and heal it. Update shows the light only while the
 * elf is picked up, lets only the master client move it, and calls CureHero. CureHero only starts
 * the attack animation; the heal is applied when that animation calls bornExtraDamageObj. PickUp
 * registers the elf with CharacterBeAttackedAfterSub so onNotify can reset a ten-second heal
 * window, and DiscardProps and OnDestroy unregister it.
 */
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	/// <summary>
    /// 跟随、治疗英雄
    /// </summary>
    public class CureElf : MonoBehaviour, Observer
    {
        public int cure_value;
		public GameObject light_obj;	//光效
		public float syncNoumenonPosLerpFactorElf = 3f;

		private DDSystem ddSystem;
		private Props props;
		private Animator animator;
        /// <summary>
        /// Starts at 2, so the first heal begins two seconds after curing starts; later heals wait
        /// cure_interval.
        /// </summary>
        private float cure_timer = 2;  //攻击CD计时器1
        /// <summary>
        /// Seconds since the last matching CharacterBeAttackedAfter event; CureHero stops starting
        /// heals once this passes 10.
        /// </summary>
        private float valid_timer = 0;
        public float cure_interval;

        void Start()
        {
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            props = GetComponent<Props>();
            animator = GetComponent<Animator>();
            props.SyncNoumenonPosLerpFactor = syncNoumenonPosLerpFactorElf;

			if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.ElfsKing)){
				// The ElfsKing daily task doubles the percentage, so 5 becomes 10 percent of max
				// HP per heal.
				cure_value *= 2;
			}
        }

        void Update()
        {
			if (!GameStateController.getsSingleton().isPlaying())
			{
				return;
			}

			//show or hide light
			if(props.isPickup && !light_obj.activeSelf)
			{
				light_obj.SetActive(true);
			}
			else if (!props.isPickup && light_obj.activeSelf)
			{
				light_obj.SetActive(false);
			}

			if (!props.isPickup)//掉落状态
			{
				return;//直接返回
			}

            if (props.Owner == null)
            {
                return;//如果拥有者为空直接退出
            }

            if (ddSystem.stageCtrl.IsStageChanging)
            {
                return;
            }

			//only Master moveElf
			if (PhotonNetwork.IsMasterClient)
			{
				// Only movement is limited to the master client; curing below still runs on every
				// client that passes the checks.
				moveElf();
			}

			//input lock
			if (ddSystem.inputCtrl.inputLayer == InputController.InputLayer.IGNORE)
			{
				return;
			}

            //Cure
            CureHero();
        }

		//移动（跟随）妖精
		void moveElf()
		{
			Vector2 trance = Vector2.zero;
			float owner_dis = MyMath.DistanceYHalf(props.Owner.transform.position,transform.position);
			//移动位移
			if ( owner_dis < 1) //与玩家在1米以内
			{
				//与玩家距离越近反方向速度越快 略过
				Vector2 reverse = props.Owner.transform.position - transform.position;
				reverse = reverse.normalized;
				// Inside 1 unit the elf is pushed away from the owner, harder the closer it is: at
				// a distance of 0.25 the push is (1 - 0.25) * 2 = 1.5.
				trance.x -= reverse.x * (1f - owner_dis) * 2f;
				trance.y -= reverse.y * (1f - owner_dis) * 2f;
			}
			else//在1米以外
			{
				trance.x = props.Owner.transform.position.x - transform.position.x;
				trance.y = props.Owner.transform.position.y - transform.position.y;
			}

			//与其他道具不重叠
			if (null != ddSystem.stageCtrl && null != ddSystem.stageCtrl.cur_stage){
				// Every other child of props_layer within 2 units adds a push of (2 - distance)
				// away from it; the elf's own transform is skipped.
				for (int i = 0; i < ddSystem.stageCtrl.cur_stage.props_layer.childCount; i++)
				{
					Transform target_transform = ddSystem.stageCtrl.cur_stage.props_layer.GetChild(i);
					if (target_transform != transform)
					{
						float dis = MyMath.DistanceYHalf(target_transform.position, transform.position);
						// 与其他道具距离2米以内时,反方向移动
						if (dis < 2f)
						{
							Vector2 reverse = target_transform.position - transform.position;
							reverse = reverse.normalized;
							trance.x -= reverse.x * (2f - dis);
							trance.y -= reverse.y * (2f - dis);
						}
					}
				}
			}

			//Y方向移动速度x2
			trance.y *= 2;
			
			//如果移动位移大于1
			if (trance.magnitude > 1)
			{
				// Small combined offsets leave the elf still. A purely sideways push at 0.6 from
				// the owner is 0.8 and moves nothing, while at 0.4 it is 1.2 and moves the elf.
				Vector2 movement = trance * Time.deltaTime;
				Vector3 p = transform.position;
				p.x += movement.x;
				p.y += movement.y;
				transform.position = p;
			}

			//面朝玩家
			if (props.getDir() * props.Owner.getDir() < 0)
			{
				props.changeDir(props.Owner.getDir());
			}
		}

        //cure
        void CureHero()
        {
            //To avoid elves repeatedly treating heroes indefinitely, leading to wasted stage resources, set the maximum timeout.
            if (!props.Owner.IsAlive)
            {
                return;
            }

            valid_timer += Time.deltaTime;
            // Once more than ten seconds pass without a reset from onNotify, no new heal starts
            // until the next reset.
            if (valid_timer > 10f)
            {
                return;
            }

            cure_timer -= Time.deltaTime;
            
            if (cure_timer <= 0)
            {
                cure_timer = cure_interval;
                animator.CrossFade("attack", 0.1f);
            }
        }

        //animEvt bornExtraDamageObj
        [DoNotRename]
        public void bornExtraDamageObj(Creature.CreatureType creature_type)
        {
            // The animation event calls this method by name; the creature type argument is not
            // used.
            EvtCureHero();
        }

        void EvtCureHero()
        {
            var target_hero = props.Owner;
            if (null != target_hero && target_hero.IsAlive)
            {
                var supply_obj = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                supply_obj.transform.parent = target_hero.transform;
                supply_obj.transform.localPosition = Vector3.zero;
                // The heal is an integer percent of max HP, truncated: cure_value 5 and maxHp 350
                // give 1750 / 100 = 17.
                int heal_value = cure_value * target_hero.propertiesInspector.maxHp / 100;
                target_hero.propertiesInspector.CurrentHp += heal_value;
                if (props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
                // The heal number is placed near the body collider's centre, 0.2 lower and shifted
                // 0.3 against the hero's facing direction.
                Vector3 pos = target_hero.BodyCollider.bounds.center - target_hero.transform.position;
                pos.y -= 0.2f;
                pos.x += target_hero.getDir() > 0 ? -0.3f : 0.3f;
                target_hero.DamageValueShow(heal_value, target_hero.getDir(), false, pos);
            }
        }

		/// <summary>
		/// 吃了(pick)道具后增加观察者
		/// </summary>
		void PickUp()
		{
            //get effect
            var colorExplodeObj = ddSystem.effectsMgr.getEffectByName("colorExplodeEffect");
            if (null != colorExplodeObj)
            {
                Vector3 effect_pos = transform.position;
                effect_pos.y -= 0.1f;
                colorExplodeObj.transform.position = effect_pos;
                var colorExplodeEffect = colorExplodeObj.GetComponent<ColorExplodeEffect>();
                colorExplodeEffect.SetColor(new Color(0.2f, 1, 0.25f));
            }
            else
            {
                Debug.LogWarning("elf pick effect = null");
            }
			
			CharacterBeAttackedAfterSub.GetInstance().addObserver(this);//激活观察者模式

            props.IsSyncPos = true;

            if (null != props.Owner && props.Owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.A_Little_Cute);
            }
        }
        
        public void onNotify(ObEvent obEvent)//Observer
		{
            // A destroyed Unity object compares equal to null, so this stops notifications from
            // reaching an elf that is already gone.
            if(null == this || null == gameObject || null == transform)
            {
                return;
            }

			if (obEvent.type == ObEventType.CharacterBeAttackedAfter)//被打后
			{
                if (null == props.Owner)
                {
                    return;
                }
                AttackInfo ai = (AttackInfo)obEvent.obj;//只执行妖精主人的被攻击时间
                // Only events whose injurer is the owner's transform reopen the ten-second heal
                // window.
                if (ai != null && null != props.Owner && ai.injurer == props.Owner.transform)
				{
                    valid_timer = 0;
				}
			}
		}

		/// <summary>
		/// Clear self from subject
		/// </summary>
		public void ClearSelfFromSub()
		{
			CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
		}

		/// <summary>
		/// 丢弃道具后
		/// </summary>
		void DiscardProps()
		{			
			ClearSelfFromSub();
		}

		void OnDestroy()
		{
			ClearSelfFromSub();
		}
    }
}
