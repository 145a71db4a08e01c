/*
 * Runs the third phase of the boss as a state machine that only the master client advances. It
 * waits in Ready until StartAI is called, then alternates timed Rest and Battle stretches. In both
 * it fires bullets and explosions scattered around it, and only in Battle does it chase,
 * reposition or back off from a hero. Random points on a grid between LB_corner and RT_corner give
 * Battle its destinations, and the boss is clamped to a margin around that box. Attacks are
 * decided on the master and broadcast as RPCs that carry a seed, so each client rolls the same
 * speeds, angles and positions. On death a coroutine drops souls, unlocks items, and then hands
 * control back and opens the exit, with OnDestroy as a second route to that last step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class AI_Boss_EvilEarl_P3 : BossAI
    {
        //四角范围
        public Vector2 LB_corner;
        /// <summary>
        /// Corners of the area in world coordinates; Start walks them in steps of 1 to build move
        /// points, and Update keeps the boss within 2 units of them sideways, 0.5 below and 0.8
        /// above.
        /// </summary>
        public Vector2 RT_corner;

        //Boss fire_environment
        public Boss_DemonLord_Environment fire_environment;

        //系统
        DDSystem ddSystem;

        //boss相关数据
        private Monster monster;
        private MonsterAnim monsterAnim;

        //状态
        private enum EvilEarl_P3_State
        {
            Ready,
            Rest,
            Battle,
        }
        /// <summary>
        /// Update advances this only on the master; Ready holds until StartAI, Rest lasts 1 second
        /// the first time and 1 to 2 seconds after that, and Battle lasts 2 to 4 seconds or ends
        /// early after a back-off.
        /// </summary>
        private EvilEarl_P3_State m_state;
        private float m_state_timer;

        private bool isBossDied;

        //恶魔伯爵P3状态。
        //可用移动点
        private List<Vector2> move_points_list;

        //攻击对象
        private List<Creature> attack_target_list;

        //移动相关
        private Transform move_target;
        private bool isNeedResetMoveP=true;//这个有储存
        /// <summary>
        /// Seconds until the chase target is reconsidered; it is reset to 1 to 2 seconds each time.
        /// </summary>
        private float reset_move_target_timer;
        private Vector2 move_2_p;
        /// <summary>
        /// When isMoveToP is true the boss heads for move_2_p; when it is false the boss either
        /// approaches the target or, with isMoveAway set, backs off for moveAway_timer seconds.
        /// </summary>
        private bool isMoveToP;
        private bool isMoveAway;
        private float moveAway_timer;

        //发射恶魔子弹
        public GameObject bullet_prefab;
        private float cast_shoot_bullet_timer;
        private float cast_shoot_bullet_interval;


        //施展恶魔爆炸
        private float cast_explosion_timer;
        private float cast_explosion_interval;

        //重置列表
        private float reset_target_list_timer;

        //攻击提示
        public GameObject way_tip_effect_obj;

        //BOSS死亡震屏
        public Animator screen_cover;

        //记录是否已经剧情杀死监听
        private bool isEvilEarlDieOver;

        protected override void Start()
        {
            base.Start();
            monster=GetComponent<Monster>();
            monsterAnim=GetComponent<MonsterAnim>();
            ddSystem=GameObject.Find("system").GetComponent<DDSystem>();

            //生成移动点
            move_points_list=new List<Vector2>();
            //折断成点
            for (float i = LB_corner.x; i <= RT_corner.x; i++)
            {
                // Points are laid out 1 unit apart starting at LB_corner, and they reach RT_corner
                // when the span is whole: LB (0,0) and RT (2,1) give x 0, 1, 2 by y 0, 1, six
                // points; an RT below LB on either axis gives an empty list.
                for (float j = LB_corner.y; j <= RT_corner.y; j++)
                {
                    move_points_list.Add(new Vector2(i,j));
                }
            }

            attack_target_list=new List<Creature>();

            // Both attacks first fire 1 second after Start; the intervals are bases that each cast
            // rescales at random.
            cast_shoot_bullet_interval=0.5f;
            cast_shoot_bullet_timer=1f;
            cast_explosion_interval=1f;
            cast_explosion_timer=1;

            //如果是噩梦模式攻击更快
            if(GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                // In Nightmare both bases shrink by a fifth, from 0.5 to 0.4 and from 1 to 0.8
                // seconds.
                cast_shoot_bullet_interval *=0.8f;
                cast_explosion_interval *=0.8f;
            }

            //初始是未激活状态
            GetComponent<Animator>().Play("unactivated",0,0f);
        }

        void Update()
        {
            //非本地boss
            if(!photonView.isActived){
                return;
            }

            //Boss死亡，关闭火焰
            if (isBossDied)
            {
                return;
            }
            // The death check runs on every client before the master-only gate, so each client
            // stops the fire environment's damage itself, and isBossDied keeps it to one time.
            if (!monster.IsAlive)
            {
                isBossDied = true;
                fire_environment.dontCastDamage();
                return;
            }

            //非服务器
            if(!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            //主角团死亡的情况下
            if(ddSystem.isHerosDie())
            {
                // Nothing moves or fires while ddSystem reports the heroes dead, and the clamp
                // below is skipped as well.
                return;
            }

            // Ready returns here, before the target list refresh and the position clamp.
            if(m_state == EvilEarl_P3_State.Ready)
            {
                return;
            }
            else if(m_state == EvilEarl_P3_State.Rest)
            {
                // Rest keeps the boss idle but still lets both attack timers run.
                monsterAnim.idle();

                //射子弹
                UpdateShootBullet();
                //周围爆炸
                UpdateEvilExplosionAround();

                m_state_timer -= Time.deltaTime;
                if(m_state_timer < 0f)
                {
                    m_state = EvilEarl_P3_State.Battle;
                    m_state_timer = Random.Range(2f, 4f);
                    // Entering Battle clears every movement flag, so the first Battle frames
                    // approach the target directly instead of picking a point.
                    isNeedResetMoveP = false;
                    isMoveToP = false;
                    isMoveAway = false;
                }
            }else if(m_state == EvilEarl_P3_State.Battle)
            {
                //进攻行为
                UpdateBattleMove();
                
                //射子弹
                UpdateShootBullet();
                //周围爆炸
                UpdateEvilExplosionAround();

                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0f)
                {
                    m_state = EvilEarl_P3_State.Rest;
                    m_state_timer = Random.Range(1f, 2f);
                }
            }

            //目标列表
            UpdateAttackTargetList();

            // The clamp is applied after movement: with LB_corner.x 0 and RT_corner.x 10, x is
            // held between -2 and 12.
            Vector3 _boss_pos=transform.position;
            //锁定在某个范围
            if(_boss_pos.x <= LB_corner.x - 2f)
            {
                _boss_pos.x = LB_corner.x - 2f;
            }else if (_boss_pos.x >= RT_corner.x + 2f)
            {
                _boss_pos.x = RT_corner.x + 2f;
            }

            if(_boss_pos.y <= LB_corner.y - 0.5f)
            {
                _boss_pos.y = LB_corner.y - 0.5f;
            }else if(_boss_pos.y >= RT_corner.y + 0.8f)
            {
                _boss_pos.y = RT_corner.y + 0.8f;
            }
            transform.position=_boss_pos;
        }

        /// <summary>
        /// Called from outside to leave Ready; the first Rest then lasts 1 second.
        /// </summary>
        public void StartAI()
        {
            m_state=EvilEarl_P3_State.Rest;
            m_state_timer=1f;
        }

        /// <summary>
        /// Picks and keeps a hero to chase, then moves in one of three modes: to a chosen grid
        /// point, straight at the target, or away from it; offsets are written only when
        /// monsterAnim.move() returns true.
        /// </summary>
        private void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            if(reset_move_target_timer < 0f || move_target == null)
            {
                // A dead target is dropped only once the timer has run out; until then the boss
                // keeps it.
                if(reset_move_target_timer < 0f && move_target != null){
                    Creature _creature=move_target.GetComponent<Creature>();
                    if(_creature!=null && !_creature.IsAlive){
                        move_target=null;
                    }
                }

                reset_move_target_timer=Random.Range(1f,2f);
                if(move_target == null)
                {
                    // With no target the nearest hero is taken; otherwise
                    // MyAI.getRandomTransformDiscovered is called with 6, and the current target
                    // stays if that returns null.
                    move_target=MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer,transform);
                }else{
                    Transform _creature=MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer,transform,6f);
                    if(_creature !=null)
                    {
                        move_target=_creature;
                    }
                }
            }
            if(move_target == null)
            {
                return;
            }

            //需要获取目标点
            if(isNeedResetMoveP)
            {
                isNeedResetMoveP=false;
                isMoveToP=true;
                // The grid point must lie under 8 from the target and over 4 from the boss,
                // measured by MyMath.DistanceYHalf.
                move_2_p=getSuitMoveP(move_target,8f,4f);
            }

            if(monsterAnim.move())
            {
                if(isMoveToP)
                {
                    Vector2 _move_dir = move_2_p - (Vector2)transform.position;
                    // Scaling y by 4 before normalizing weights vertical closing more: an offset
                    // of (3, 0.5) becomes (3, 2), a direction of about (0.83, 0.55), multiplied by
                    // 1.2 times MoveSpeed.
                    _move_dir.y*=4f;
                    _move_dir = _move_dir.normalized * monster.MoveSpeed * 1.2f;
                    monster.moveHandler.offset_x=_move_dir.x;
                    monster.moveHandler.offset_y=_move_dir.y;

                    // Turning follows the target, not move_2_p: when the target lies opposite the
                    // facing direction the boss turns, so it travels to the point while facing the
                    // hero.
                    if( (move_target.position.x - transform.position.x ) * monster.getDir() < 0f)
                    {
                        monster.moveHandler.needTurn=true;
                    }

                    // Coming within 0.2 of the point ends point mode, and the boss approaches the
                    // target from the next frame on.
                    if(MyMath.DistanceYHalf(move_2_p,transform.position) < 0.2f)
                    {
                        isMoveToP=false;
                    }
                }else{
                    float move_dis=MyMath.DistanceYHalf(move_target.position,transform.position);
                    float dx=Mathf.Abs(move_target.position.x - transform.position.x);
                    float dy=Mathf.Abs(move_target.position.y - transform.position.y);
                   
                    //如果需要离开
                    if(isMoveAway)
                    {
                        Vector2 _move_dir = move_target.position - transform.position;
                        // Negating x while keeping y and tripling it makes the boss back off
                        // horizontally while still closing the vertical gap.
                        _move_dir.x *= -1f;
                        _move_dir.y*=3f;
                        _move_dir = _move_dir.normalized * monster.MoveSpeed;
                        monster.moveHandler.offset_x=_move_dir.x;
                        monster.moveHandler.offset_y=_move_dir.y;

                        if( (move_target.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            monster.moveHandler.needTurn=true;
                        }

                        moveAway_timer -= Time.deltaTime;
                        if(moveAway_timer < 0f)
                        {
                            isMoveAway=false;
                            // Finishing a back-off ends Battle early and starts a Rest of 1 to 2
                            // seconds.
                            m_state=EvilEarl_P3_State.Rest;
                            m_state_timer=Random.Range(1f,2f);
                        }
                    }else{
                        //否则就接近对象
                        Vector2 _move_dir = move_target.position - transform.position;
                        _move_dir.y*=4f;
                        _move_dir = _move_dir.normalized * monster.MoveSpeed;
                        monster.moveHandler.offset_x=_move_dir.x;
                        monster.moveHandler.offset_y=_move_dir.y;

                        if( (move_target.position.x - transform.position.x) * monster.getDir() < 0f)
                        {
                            monster.moveHandler.needTurn=true;
                        }

                        //距离过近或纵向偏差较大时，重新选点或者离开
                        if(move_dis < 2.5f || dx < dy)
                        {
                            int _rand=Random.Range(0,10);
                            if(_rand < 5)
                            {
                                isNeedResetMoveP=true;
                            }else{
                                isMoveAway=true;
                                moveAway_timer=Random.Range(0.5f,1f);
                            }
                        }
                    }
                    
                }

            }
        }

        //获取与目标距离在3米到away_2_target_max之间，并且与自己的距离大于away_2_self_min的点
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            // Takes up to 10 random samples; if none qualifies, the last sample is returned
            // anyway, so callers cannot assume the bounds hold; move_points_list must not be
            // empty.
            Vector2 _target_p=Vector2.zero;
            for (int i = 0; i < 10; i++)
            {
                int _index = Random.Range(0,move_points_list.Count);
                _target_p=move_points_list[_index];

                float d_t=MyMath.DistanceYHalf(target.position,_target_p);
                float d_s=MyMath.DistanceYHalf(transform.position,_target_p);
                if(d_t < away_2_target_max
                &&  d_t > 3f
                &&  d_s > away_2_self_min
                )
                {
                    return _target_p;
                }
            }
            return _target_p;
        }

        //射子弹
        private void UpdateShootBullet()
        {
            //等待
            if(cast_shoot_bullet_timer > 0f)
            {
                cast_shoot_bullet_timer-=Time.deltaTime;
                return;
            }

            //不能施放不执行
            if(!monsterAnim.isCanAtk())
            {
                return;
            }

            //射击
            cast_shoot_bullet_timer=cast_shoot_bullet_interval * Random.Range(0.5f,1.5f);

            //生成子弹
            Vector3 _born_p=transform.position;
            // The spawn point is 0.6 in front of the boss along its facing and 0.5 lower.
            _born_p.x+=monster.getDir() * 0.6f;
            _born_p.y-=0.5f;

            //射击
            photonView.RPC("OnEventBornBullet", RpcTarget.All, _born_p, Random.Range(-2147483647, 2147483646));
        }

        [Photon.Pun.PunRPC]
		protected void OnEventBornBullet(Vector3 born_p, int seed) {
			// InitState replaces the state of Unity's shared Random on each client, so later
			// Random calls there also follow this seed.
			Random.InitState(seed);
            float _flyBullet_speed=Random.Range(2.5f,8f);
            // This is the integer overload, so the angle is a whole number from -15 to 19, because
            // the upper bound is exclusive.
            float _flyBullet_dir_z=Random.Range(-15,20);

            //生成-飞行子弹-flyingObj_demonBullet
			GameObject _flyBullet=Instantiate(bullet_prefab);
            _flyBullet.transform.position=born_p;
            _flyBullet.transform.parent=ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            //设置左右方向
            Entity _entity=_flyBullet.GetComponent<Entity>();
            _entity.changeDir(monster.getDir());
            //设置速度 以及Z轴方向
            FlyingObj _flyObj=_flyBullet.GetComponent<FlyingObj>();
            _flyObj.speed=_flyBullet_speed;
            _flyObj.SetFlyDir(_flyBullet_dir_z);
            //设置伤害值
            DamageInfo _dInfo=_flyBullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Damage is read from the boss's attack at spawn time on each client.
            _dInfo.damage=monster.propertiesInspector.attack;
            _dInfo.tag="eDamage_collider";

            ddSystem.audioMgr.playSoundEffect(AudioCategory.flyingObject_demonBullet.ToString(),false,false,true);
		}

        //获取炸法随机数
        private void UpdateEvilExplosionAround()
        {
            if(cast_explosion_timer > 0f)
            {
                cast_explosion_timer-=Time.deltaTime;
                return;
            }

            //不能施放不执行
            if(!monsterAnim.isCanAtk())
            {
                return;
            }
            // Holds off another cast until the RPC below, which also runs on the master,
            // overwrites the timer with the seeded interval.
            cast_explosion_timer=3f;

            //射击
            photonView.RPC("OnEventBornEvilExplosion", RpcTarget.All, Random.Range(-2147483647, 2147483646));
        }

        //恶魔力量爆炸
        [Photon.Pun.PunRPC]
		protected void OnEventBornEvilExplosion(int seed) {
			Random.InitState(seed);
            //再次设置间隔
            cast_explosion_timer=cast_explosion_interval * Random.Range(0.2f, 1.5f);
            // Integer Range with an exclusive maximum, so 3 or 4 explosions.
            int _rand_count=Random.Range(3,5);
            //在周围生成3~4个
            for (int i = 0; i < _rand_count; i++)
            {
                //设置出生地,和方向
                Vector3 _born_pos=transform.position;
                // Each explosion lands within 6 units sideways and 2 vertically of the boss.
                _born_pos.x+=Random.Range(-6f,6f);
                _born_pos.y+=Random.Range(-2f,2f);

                float _demon_dmg=monster.propertiesInspector.attack * 1.05f;

                //生成一个 特效
                GameObject _demon_power_explode=ddSystem.effectsMgr.getEffectByName("demon_power_explode");
                _demon_power_explode.transform.position=_born_pos;
                //伤害
                DamageInfo _dInfo=_demon_power_explode.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                // Damage is 1.05 times attack, truncated: attack 100 gives 105, attack 10 gives
                // 10.
                _dInfo.damage=(int)_demon_dmg;
                _dInfo.tag="eDamage_collider";
            }
		}

        //获取目标，所有活着的对象
        private void UpdateAttackTargetList()
        {
            // Rebuilt once a second from the hero layer, keeping only children that carry a living
            // Creature.
            if(reset_target_list_timer > 0f)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }

            //重序列表
            reset_target_list_timer=1f;
            attack_target_list.Clear();
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature _creature=ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if(_creature!=null && _creature.IsAlive)
                {
                    attack_target_list.Add(_creature);
                }
            }
        }
        /// <summary>
        /// Runs the base death handling, plays the death animation, then starts the delayed drop
        /// sequence.
        /// </summary>
        public override void BossDie(){
            base.BossDie();
            monsterAnim.die();

            StartCoroutine(dropSoulDelay());
        }

        //闪屏
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private void flashScreen(){
            screen_cover.Play("born",0,0f);
        }

        //经过5秒掉落灵魂物体
        private IEnumerator dropSoulDelay(){
            // The drops wait 5 seconds, and the sequence then takes 2 more seconds before
            // EvilEarlDieOver.
            yield return new WaitForSeconds(5f);

            // Souls scatter from a point 0.5 to the left of and 0.3 above the boss, each offset by
            // up to 1 sideways and 0.5 vertically.
            Vector3 _soul_p = transform.position;
            _soul_p.x-=0.5f;
            _soul_p.y+=0.3f;
            
            //服务器执行生成
            if(PhotonNetwork.IsMasterClient && monster.m_dropSoulNum != 0)
            {
                //生成指定数量
                for (int i = 0; i < monster.m_dropSoulNum; i++)
                {
                    //计算概率
                    if(Random.Range(0, 100) < monster.m_dropSoulProb)
                    {
                        // Each small soul is rolled on its own: Random.Range(0,100) yields 0 to
                        // 99, so an m_dropSoulProb of 30 passes 30 times in 100; big souls below
                        // are not rolled.
                        var _soul = ddSystem.soulMgr.GetSoul();
                        Vector3 _born_p = _soul_p;
                        _born_p.x += Random.Range(-1f, 1f);
                        _born_p.y += Random.Range(-0.5f, 0.5f);
                        _soul.transform.position = _born_p;
                        _soul.gameObject.SetActive(true);
                        //下落
                        DropEntity _drop = _soul.GetComponent<DropEntity>();
                        float _f_speed_x = Random.Range(-6f, 6f);
                        float _f_speed_y = Random.Range(-3f, 3f);
                        _drop.Drop(_f_speed_x, _f_speed_y, _born_p);
                    }
                }
            }

            //大灵魂
            if(PhotonNetwork.IsMasterClient && monster.m_dropBigSoulNum != 0)
            {
                //生成指定数量
                for (int i = 0; i < monster.m_dropBigSoulNum; i++)
                {
                    var _soul = ddSystem.soulMgr.GetBigSoul();
                    Vector3 _born_p = _soul_p;
                    _born_p.x += Random.Range(-1f, 1f);
                    _born_p.y += Random.Range(-0.5f, 0.5f);
                    _soul.transform.position = _born_p;
                    _soul.gameObject.SetActive(true);
                    //下落
                    DropEntity _drop = _soul.GetComponent<DropEntity>();
                    float _f_speed_x = Random.Range(-6f, 6f);
                    float _f_speed_y = Random.Range(-3f, 3f);
                    _drop.Drop(_f_speed_x, _f_speed_y, _born_p);
                }
            }

            yield return new WaitForSeconds(1f);
            // Items unlock one second after the drops, and control is handed over one second after
            // that.
            monster.ItemUnLock();
            yield return new WaitForSeconds(1f);
            EvilEarlDieOver();
        }

        //恶魔死亡最终执行后，可以控制主角并且出现门
        private void EvilEarlDieOver()
        {
            // Set first so that OnDestroy does not run this a second time.
            isEvilEarlDieOver =true;

            //控制权移交玩家
            if(GameObject.Find("UI_Root") != null)
            {
                // Input changes only when a UI_Root object exists; it goes to the over menu if the
                // game is over and back to gameplay otherwise.
                if(GameSettingMgr.singleton.isGameOver)
                {
                    ddSystem.inputCtrl.inputLayer=InputController.InputLayer.OverMenu;
                }else{
                    ddSystem.inputCtrl.inputLayer=InputController.InputLayer.GAME;
                }
            }

            // Shows the way hint and moves the first exit of the current stage to (18, 0, 0).
            way_tip_effect_obj.gameObject.SetActive(true);
            //退出通道
            ddSystem.stageCtrl.cur_stage.exit_ways[0].transform.transform.position=new Vector3(18f,0f,0f);
        }

        //如果死亡到没有检测到，再检测一次
        void OnDestroy(){
            // Coroutines stop when the object is destroyed, so this covers a boss removed before
            // dropSoulDelay reached its end.
            if(isEvilEarlDieOver)
            {
                return;
            }
            EvilEarlDieOver();
        }

        protected override void OnEventBossDieOnLocal()
        {
            // After the base handling, marks the kill in the profile and saves it at once.
            base.OnEventBossDieOnLocal();
            //记录击杀Boss
            ddSystem.profileMgr.IsKillMonster = true;

            //立即保存
            ddSystem.profileMgr.SaveProfile(true);
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict) {
            base.SetSaveState(saveDict);
            // The state is stored as its int value and move_2_p widened to Vector3; move_target
            // and both lists are not saved, move_target being found again when null and the target
            // list on its next refresh.
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
            saveDict.SetAttribute("isBossDied", isBossDied);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
            saveDict.SetAttribute("cast_shoot_bullet_timer", cast_shoot_bullet_timer);
            saveDict.SetAttribute("cast_explosion_timer", cast_explosion_timer);
            saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
            if (way_tip_effect_obj)
            {
                saveDict.SetAttribute("way_tip_effect_obj.activeSelf", way_tip_effect_obj.activeSelf);
            }
            if (screen_cover)
            {
                // The screen cover's animator is kept as its state hash and normalized time on
                // layer 0.
                saveDict.SetAttribute("screen_cover.fullPathHash", screen_cover.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("screen_cover.normalizedTime", screen_cover.GetCurrentAnimatorStateInfo(0).normalizedTime);
            }
            saveDict.SetAttribute("isEvilEarlDieOver", isEvilEarlDieOver);
		}

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict) {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("m_state", out int d_m_state);
            m_state = (EvilEarl_P3_State)d_m_state;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
            saveDict.TryGetAttribute("isBossDied", out isBossDied);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            saveDict.TryGetAttribute("move_2_p", out Vector3 d_move_2_p);
            move_2_p = d_move_2_p;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
            saveDict.TryGetAttribute("cast_shoot_bullet_timer", out cast_shoot_bullet_timer);
            saveDict.TryGetAttribute("cast_explosion_timer", out cast_explosion_timer);
            saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
            if (way_tip_effect_obj)
            {
                saveDict.TryGetAttribute("way_tip_effect_obj.activeSelf", out bool d_saveDict);
                way_tip_effect_obj.SetActive(d_saveDict);
            }
            if (screen_cover)
            {
                saveDict.TryGetAttribute("screen_cover.fullPathHash", out int d_animFullPathHash);
                saveDict.TryGetAttribute("screen_cover.normalizedTime", out float d_normalizedTime);
                // normalizedTime counts loops, so only the fraction is replayed: 2.3 restarts the
                // state at 0.3.
                d_normalizedTime = d_normalizedTime % 1.0f;
                screen_cover.Play(d_animFullPathHash, 0, d_normalizedTime);
            }
            saveDict.TryGetAttribute("isEvilEarlDieOver", out isEvilEarlDieOver);
        }
    }
}
