/*
 * Runs the final boss body, which owns eight heads and decides on the master client when each one
 * attacks. StartAI has the master broadcast one random seed that every client spreads across the
 * heads. Each frame the master counts busy heads, casts a timed lightning through the main head,
 * and picks random idle heads, skipping any whose conflicting heads are busy. Each chosen attack
 * runs locally on the master and is relayed by RPC with a seed to the other clients. The death
 * check runs on every client and leads to head deaths, soul drops on the master, and revival of
 * dead heroes.
 */
using DrareRix;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solvenex
{
    public class AI_Boss_DeathSpiritFinal_MainBody : BossAI
    {
        /// <summary>
        /// Normal allows four heads attacking at once; Angry, entered below half HP, allows five.
        /// </summary>
        enum DeathSpiritFinal_State
        {
            Normal,             //普通状态
            Angry,              //愤怒
        }

        public Vector2 LB_corner;
        public Vector2 RT_corner;


        DDSystem ddSystem;
        [System.NonSerialized]
        public bool isStartAI;
        [System.NonSerialized]
        public bool isBossDied;

        Monster monster;
        MonsterAnim monsterAnim;
        DamageInfo m_damageInfo;
        [System.NonSerialized]
        public List<Creature> attack_target_list;   //攻击目标列表

        public AI_Boss_DeathSpiritFinal_Head_Main head_main;
        public AI_Boss_DeathSpiritFinal_Head_A head_A;
        public AI_Boss_DeathSpiritFinal_Head_B head_B;
        public AI_Boss_DeathSpiritFinal_Head_C head_C;
        public AI_Boss_DeathSpiritFinal_Head_D head_D;
        public AI_Boss_DeathSpiritFinal_Head_E head_E;
        public AI_Boss_DeathSpiritFinal_Head_F head_F;
        public AI_Boss_DeathSpiritFinal_Head_G head_G;

        /// <summary>
        /// The order matters: OnEventHeadAttack receives an index into this list, and index 0 must
        /// be head_main because the lightning cast sends 0.
        /// </summary>
        List<AI_Boss_DeathSpiritFinal_Head_Base> head_list;           //头部列表
        int atking_number;
        DeathSpiritFinal_State m_state = DeathSpiritFinal_State.Normal;

        CameraEffectCtrl cameraEffectCtrl;

        /// <summary>
        /// The lightning timer starts at 5 so the first cast comes sooner than the later ones,
        /// which are spaced 8 to 12 seconds apart.
        /// </summary>
        float cast_lightning_interval = 10;
        float cast_lightning_timer = 5;

        /// <summary>
        /// At 0, the next UpdateAttackTargetList call rebuilds the list and restarts this
        /// one-second countdown.
        /// </summary>
        float reset_target_list_timer;



        public GameObject born_soul_obj;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            attack_target_list = new List<Creature>();

            head_list = new List<AI_Boss_DeathSpiritFinal_Head_Base>();
            head_list.Add(head_main);
            head_list.Add(head_A);
            head_list.Add(head_B);
            head_list.Add(head_C);
            head_list.Add(head_D);
            head_list.Add(head_E);
            head_list.Add(head_F);
            head_list.Add(head_G);

            m_state = DeathSpiritFinal_State.Normal;
        }

        public void StartAI()
        {
            isStartAI = true;
            cameraEffectCtrl = Camera.main.GetComponent<CameraEffectCtrl>();
            // Only the master draws the seed; RpcTarget.All makes it run OnEventSetHeadSeed as
            // well, so every client seeds its heads the same way.
            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("OnEventSetHeadSeed", Photon.Pun.RpcTarget.All, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
            }
        }
        /// <summary>
        /// Starts each head and makes every present hero attackable again; BossDie turns this off.
        /// </summary>
        public void Born()
        {
            foreach (AI_Boss_DeathSpiritFinal_Head_Base head in head_list)
            {
                head.Born();
            }
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if(ddSystem.heros[i] != null)
                    ddSystem.heros[i].SetIsCanBeAttacked(true);
            }
        }
        // Update is called once per frame
        void Update()
        {
            // These checks stop all boss logic until the view is active and StartAI has run, and
            // after the death has been handled once.
            if (!photonView.isActived)
            {
                return;
            }
            if (!isStartAI)
            {
                return;
            }
            if (isBossDied)
            {
                return;
            }
            // The target list is refreshed before the death check, so the heads can read it even
            // in the frame the boss dies.
            UpdateAttackTargetList();
            //死亡判定
            if (monster.propertiesInspector.CurrentHp <= 0)
            {
                // This death check runs on every client, not only the master. Setting isBossDied
                // afterwards keeps it from repeating, because Update returns early next frame.
                monster.IsAlive = false;
                monster.die();
                BossDie();
                isBossDied = true;
                ddSystem.achievementMgr.GainAchievement (AchievementType.The_Terminator);
            }
            // The camera is held at a fixed framing of the arena and is only released while a
            // shake is playing.
            if (cameraEffectCtrl != null)
            {
                if (!cameraEffectCtrl.IsShaking)
                    Camera.main.transform.position = new Vector3(34.2f, 1.8f, -10);
            }

            // Attack selection and the anger switch happen only on the master and stop while every
            // hero is dead; other clients follow through the RPCs.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
                return;

            //场上玩家都死亡
            if (ddSystem.isHerosDie())
                return;
            //攻击判定
            UpdateAttackJob();

            //愤怒状态
            if(m_state == DeathSpiritFinal_State.Normal && monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp * 0.5f)
            {
                // The switch is one-way: the state never returns to Normal. For example, with
                // maxHp 1000, any HP below 500 raises the cap from 4 to 5.
                m_state = DeathSpiritFinal_State.Angry;
            }
        }
        void UpdateAttackJob()
        {
            //1.统计当前正在攻击的头部数量
            atking_number = 0;
            // The count is taken once per frame, before any new attack starts in this call.
            for (int i = 0; i < head_list.Count; i++)
            {
                if (head_list[i].isAtking)
                {
                    atking_number++;
                }
            }

            int can_atking_number = 0;
            if (m_state == DeathSpiritFinal_State.Normal)
                can_atking_number = 4;
            else if (m_state == DeathSpiritFinal_State.Angry)
                can_atking_number = 5;


            //释放闪电
            if (!head_main.isAtking && cast_lightning_timer > 0)
            {
                // The lightning countdown pauses while the main head is busy with any attack.
                cast_lightning_timer -= Time.deltaTime;
            }
            // The cap is checked once against the count taken above. The lightning cast and the
            // random picks below can each start an attack in the same frame.
            if (atking_number < can_atking_number)
            {
                //随机选择一个头部进行攻击
                if(cast_lightning_timer <= 0 && !head_main.isAtking && !head_A.isAtking && !head_F.isAtking)
                {
                    // The next cast is scheduled 80% to 120% of the 10-second interval away, so 8
                    // to 12 seconds.
                    cast_lightning_timer = cast_lightning_interval * Random.Range(0.8f, 1.2f);
                    // Doubling and adding 1 gives an odd seed even if the multiplication wraps, so
                    // the main head plays attack1. The ordinary picks below use doubled, and
                    // therefore even, seeds.
                    int attack_seed = Random.Range(int.MinValue, int.MaxValue);
                    head_main.Attack(attack_seed * 2 + 1);
                    photonView.RPC("OnEventHeadAttack", Photon.Pun.RpcTarget.All, 0, attack_seed * 2 + 1);
                }
                // This loop makes eight draws with replacement, so a head may be drawn several
                // times and some heads not at all. Heads started earlier in the loop are already
                // busy and are skipped.
                for (int i = 0; i < head_list.Count; i++)
                {
                    int choose_index = Random.Range(0, head_list.Count);
                    AI_Boss_DeathSpiritFinal_Head_Base head = head_list[choose_index];
                    // Inside this switch, continue skips to the next draw, so a head whose
                    // conflicting heads are busy is passed over for this draw only.
                    if (!head.isAtking && head.isCanAtk)
                    {
                        //禁止互斥攻击
                        switch (head.head_type)
                        {
                            // The main head is blocked while A, E or F attacks. Below, A is
                            // blocked by main or B, B by main or A, C by B or D, D by A or C, E by
                            // main or F, F by main or E, and G by none.
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.Main:
                                if (head_A.isAtking || head_E.isAtking)
                                    continue;
                                if (head_F.isAtking)
                                    continue;
                                break;
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.A:
                                if (head_main.isAtking)
                                    continue;
                                if (head_B.isAtking)
                                    continue;
                                break;
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.B:
                                if (head_main.isAtking)
                                    continue;
                                if (head_A.isAtking)
                                    continue;
                                break;
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.C:
                                if (head_B.isAtking)
                                    continue;
                                if (head_D.isAtking)
                                    continue;
                                break;
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.D:
                                if (head_A.isAtking)
                                    continue;
                                if (head_C.isAtking)
                                    continue;
                                break;
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.E:
                                if (head_main.isAtking)
                                    continue;
                                if (head_F.isAtking)
                                    continue;
                                break;
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.F:
                                if (head_main.isAtking || head_E.isAtking)
                                    continue;
                                break;
                            case AI_Boss_DeathSpiritFinal_Head_Base.HeadType.G:
                                break;
                        }

                        // The master starts the attack directly and sends the same even seed to
                        // all; OnEventHeadAttack then ignores it on the master so the head does
                        // not attack twice.
                        int attack_seed = Random.Range(int.MinValue, int.MaxValue);
                        head.Attack(attack_seed * 2);
                        photonView.RPC("OnEventHeadAttack", Photon.Pun.RpcTarget.All, choose_index, attack_seed *2);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the target list at most once a second from the stage's hero layer, keeping only
        /// children whose Creature component is alive.
        /// </summary>
        void UpdateAttackTargetList()
        {
            if (reset_target_list_timer > 0)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }
            reset_target_list_timer = 1;
            attack_target_list.Clear();
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Transform t = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                if (t != null)
                {
                    Creature hero = t.GetComponent<Creature>();
                    if (hero != null && hero.IsAlive)
                    {
                        attack_target_list.Add(hero);
                    }
                }
            }
        }

        //RPC-设置头部随机种子
        [Photon.Pun.PunRPC]
        protected void OnEventSetHeadSeed(int seed)
        {
            // Offsets of 100 per head give each head its own seed, in the same list order on every
            // client, so seed 0 gives main 0, A 100, and so on up to G 700.
            head_main.SetSeed(seed);
            head_A.SetSeed(seed + 100);
            head_B.SetSeed(seed + 200);
            head_C.SetSeed(seed + 300);
            head_D.SetSeed(seed + 400);
            head_E.SetSeed(seed + 500);
            head_F.SetSeed(seed + 600);
            head_G.SetSeed(seed + 700);
        }
        //RPC-BossAI头部攻击
        [Photon.Pun.PunRPC]
        protected void OnEventHeadAttack(int index,int seed)
        {
            // On the master the head already attacked before this RPC was sent, so only the other
            // clients act here.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
                head_list[index].Attack(seed);
        }

        /// <summary>
        /// Runs once on each client from the death check. The heads die, heroes become unattackable
        /// and the revive sequence starts everywhere; only the master spawns the ten big souls.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            Debug.LogWarning("BossDie");
            foreach (AI_Boss_DeathSpiritFinal_Head_Base head in head_list)
            {
                head.BossDie();
            }
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                if (hero != null)
                {
                    hero.SetIsCanBeAttacked(false);
                }
            }
            StartCoroutine(RebornALlDiePlayer());
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
                return;
            //掉落大魂块
            for (int i = 0; i < 10; i++)
            {
                Component cptSoul = ddSystem.soulMgr.GetBigSoul().transform;
                cptSoul.transform.position = born_soul_obj.transform.position;
                cptSoul.gameObject.SetActive(true);
                DropEntity dropEntity = cptSoul.GetComponent<DropEntity>();


                // Each soul appears within 1 unit in x and 0.5 in y of born_soul_obj and is thrown
                // with a random velocity of up to 3 in x and 2 in y.
                float x_v = Random.Range(-3f, 3f);
                float y_v = Random.Range(-2f, 2f);
                Vector3 pos = cptSoul.transform.position;
                pos.x += Random.Range(-1f, 1f);
                pos.y += Random.Range(-0.5f, 0.5f);
                cptSoul.transform.position = pos;
                dropEntity.Drop(x_v, y_v, pos);
            }
        }

        /// <summary>
        /// Revives heroes that are dead when the boss dies. After 2 seconds the revive effect
        /// shows, and in games with more than one hero the revive UI also reports success. After 2
        /// more seconds the effect ends and the heroes are reborn.
        /// </summary>
        IEnumerator RebornALlDiePlayer()
        {
            yield return new WaitForSeconds(2f);
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                if (hero != null && !hero.IsAlive)
                {
                    // The revive UI is looked up by the hero's object name and is used only when
                    // there is more than one hero.
                    if (ddSystem.heros.Count > 1)
                    {
                        UIMgr.Instance.reviveUIMgr.GetReviveUI(hero.transform.name).ReviveSucceed();
                    }
                    hero.ShowReviveEffect(true);

                }
            }
            UIMgr.Instance.tipBoxMgr.HideAll();
            yield return new WaitForSeconds(2f);
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                Hero hero = ddSystem.heros[i];
                if (hero != null && !hero.IsAlive)
                {
                    hero.ShowReviveEffect(false);
                    // Each hero that is still dead is checked again. Only its owner calls
                    // Reborn(1), while RebornWithProps runs on every client.
                    if (hero.IsOwner)
                    {
                        hero.Reborn(1);
                    }
                    hero.RebornWithProps();

                }
            }
        }

        /// <summary>
        /// Saves the start and death flags, the attack count, the state stored as an int, and both
        /// timers under their field names.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute(nameof(this.isStartAI), isStartAI);
            saveDict.SetAttribute(nameof(this.isBossDied), isBossDied);
            saveDict.SetAttribute(nameof(this.atking_number), atking_number);
            saveDict.SetAttribute(nameof(this.m_state), (int)m_state);
            saveDict.SetAttribute(nameof(this.cast_lightning_timer), cast_lightning_timer);
            saveDict.SetAttribute(nameof(this.reset_target_list_timer), reset_target_list_timer);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute(nameof(this.isStartAI), out isStartAI);
            saveDict.TryGetAttribute(nameof(this.isBossDied), out isBossDied);
            int state;
            saveDict.TryGetAttribute(nameof(this.m_state), out state);
            // The stored int is cast back to the state enum; Normal is 0 and Angry is 1.
            m_state = (DeathSpiritFinal_State)state;
            saveDict.TryGetAttribute(nameof(this.cast_lightning_timer), out cast_lightning_timer);
            saveDict.TryGetAttribute(nameof(this.reset_target_list_timer), out reset_target_list_timer);
        }
    }
}
