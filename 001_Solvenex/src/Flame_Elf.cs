/*
 * Makes a picked-up elf follow its owning hero and strike on a timer through the damage object
 * under its noumenon. Everything after the light toggle runs only on the master client, and
 * attacks also need the GAME input layer. attack starts the animation and sets the damage, while
 * the AnimEvtAttackBegin and AnimEvtAttackFinish animation events switch the damage object on and
 * off. PickUp sets the damage object's team from the owner and tints the pickup effect by elf
 * category.
 */
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class Flame_Elf : MonoBehaviour
    {
        public float speed = 3f;
        public float dist = 1f;
        public int damage;
        public int hard_value;
        public GameObject light_obj;

        public float syncNoumenonPosLerpFactorElf = 3f;

        private Props props;
        private DamageInfo damageInfo;
        private Animator animator;
        private DDSystem ddSystem;

        /// <summary>
        /// Starts at 3, so the first strike comes three seconds after attacking starts, even when
        /// ElfsKing has changed attack_interval.
        /// </summary>
        private float attack_timer = 3;  //攻击CD计时器1
        public float attack_interval = 3;
        void Start()
        {
            props = GetComponent<Props>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.hard_value = hard_value;
            damageInfo.damage_width = 0.3f;
            // Kept off until pickup or an attack animation event enables it.
            damageInfo.gameObject.SetActive(false);
            animator = GetComponent<Animator>();
            props.SyncNoumenonPosLerpFactor = syncNoumenonPosLerpFactorElf;

			if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.ElfsKing)){
				damage *= 2;
				// ElfsKing doubles damage but lengthens the gap between strikes, so an interval of
				// 3 becomes 4.5 seconds.
				attack_interval *= 1.5f;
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

            // Movement and attacks below run only on the master client.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

			if (!props.isPickup)//掉落状态
			{
				return;//直接返回
			}

            if (props.Owner == null)
            {
                return;//如果拥有者为空直接退出
            }

            if(ddSystem.stageCtrl.IsStageChanging)
            {
                return;
            }

			moveElf();

            // Movement continues under other input layers; only attacking needs GAME.
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.GAME)
			{
				return;
			}
            
			attack();
        }

        //移动（跟随）火妖精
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
                // Within 1 unit of the owner the elf is pushed away by (1 - distance) * 2, which
                // is 1.5 at a distance of 0.25.
                trance.x -= reverse.x * (1 - owner_dis) * 2;
                trance.y -= reverse.y * (1 - owner_dis) * 2;
            }
            else//在1米以外
            {
                trance.x = props.Owner.transform.position.x - transform.position.x;
                trance.y = props.Owner.transform.position.y - transform.position.y;
            }

            //与其他道具不重叠
            if (null != ddSystem.stageCtrl && null != ddSystem.stageCtrl.cur_stage){
                // Each other child of props_layer closer than 2 adds a push of (2 - distance) away
                // from it, which is 0.5 at a distance of 1.5.
                for (int i = 0; i < ddSystem.stageCtrl.cur_stage.props_layer.childCount; i++)
                {
                    Transform target_transform = ddSystem.stageCtrl.cur_stage.props_layer.GetChild(i);
                    if (target_transform != transform)
                    {
                        float dis = MyMath.DistanceYHalf(target_transform.position, transform.position);
                        // 与其他道具距离2米以内时
                        if (dis < 2)
                        {
                            //反方向移动
                            Vector2 reverse = target_transform.position - transform.position;
                            reverse = reverse.normalized;
                            trance.x -= reverse.x * (2 - dis);
                            trance.y -= reverse.y * (2 - dis);
                        }
                    }
                }
            }

            //Y方向移动速度x2
            trance.y *= 2;
			
			//如果移动位移大于1
            if (trance.magnitude > 1)
            {
                // Offsets of magnitude 1 or less leave the elf in place. Otherwise it moves by the
                // offset times deltaTime, so a farther target gives faster movement.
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

        //攻击
        void attack()
        {
            attack_timer -= Time.deltaTime;

            if (attack_timer < 0f)
            {
				animator.CrossFade("attack", 0.1f);
                // Damage is recomputed at every strike from the owner's current attack; damage 20
                // plus attack 35 gives 55.
                damageInfo.damage = damage + props.Owner.Attribute.Attack;
                attack_timer = attack_interval;
                if (props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
			}
        }

        // animEvt
        [DoNotRename]
        public void AnimEvtAttackBegin()
        {
            // Named in the attack animation's events; the damage object is live only between this
            // call and AnimEvtAttackFinish.
            damageInfo.gameObject.SetActive(true);
        }

        // animEvt
        [DoNotRename]
        public void AnimEvtAttackFinish()
        {
            damageInfo.gameObject.SetActive(false);
        }

		/// <summary>
		/// 吃了(pick)道具后
		/// </summary>
		void PickUp()
		{	
            // Enabled at pickup as well, so it stays live until the first AnimEvtAttackFinish
            // switches it off.
            damageInfo.gameObject.SetActive(true);
			damageInfo.attacker_team_type = props.Owner.MyTeamType;//队伍属性      

            var ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            //get effect
            var colorExplodeObj = ddSystem.effectsMgr.getEffectByName("colorExplodeEffect");
            if(null != colorExplodeObj)
            {
                Vector3 effect_pos = transform.position;
                effect_pos.y -= 0.1f;
                colorExplodeObj.transform.position = effect_pos;
                var colorExplodeEffect = colorExplodeObj.GetComponent<ColorExplodeEffect>();
			
                // Categories other than these three leave the effect's colour unchanged.
                if(Props.ElfCategory.Flame_Elf == props.elf_category)
                {
                    colorExplodeEffect.SetColor(new Color(1, 0.4f,0.2f));
                }
                else if(Props.ElfCategory.Snow_Elf == props.elf_category)
                {
                    colorExplodeEffect.SetColor(new Color(0.2f, 0.7f, 1));
                }
                else if(Props.ElfCategory.Thunder_Elf == props.elf_category)
                {
                    colorExplodeEffect.SetColor(new Color(0.4f, 0.4f, 1));
                }
            }
            else
            {
                Debug.LogWarning("elf pick effect = null");
            }

            props.IsSyncPos = true;

            if (null != props.Owner && props.Owner.IsOwner)
            {
                // The achievement goes only to the client that owns the hero.
                ddSystem.achievementMgr.GainAchievement(AchievementType.A_Little_Cute);
            }
        }
    }
}
