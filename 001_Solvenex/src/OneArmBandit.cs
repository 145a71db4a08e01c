/*
 * Runs a networked slot machine that a player pays to spin. Interaction checks the player's money,
 * charges it, locks the machine and calls Use, which picks the prize into item_list and an
 * AwardType. RollingOnServer turns that type into three reel symbols, and RpcRolling sends them to
 * every client, where the RollingBar components spin and each report back through RollingEnd.
 * After the third report the machine opens and, on the master client, DropItem and UpdateDropItem
 * either throw the prize items out one at a time or send a thunder punishment. EndDropItem then
 * closes the mouth and, through CloseDelay and CanRoll, clears isRollling, so a new spin can only
 * start after that whole chain finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class OneArmBandit : SceneItem
    {
        /// <summary>
        /// The numeric values are also reel symbol indices. A win sends the same value to all three
        /// reels, and None, whose value is 9, is the count of symbols that losing spins pick from.
        /// </summary>
        public enum AwardType
        {
            Money = 0,
            ActProps,
            Item,
            Weapon,
            Armor,
            Potion,
            Punish,
            Cthulhu,
            Supply,
            None,
        }
        
        /// <summary>
        /// Payout multipliers for a money prize. One is picked uniformly per win and applied to the
        /// current price. The list must hold at least one entry, because an empty list makes the
        /// index lookup in Use fail.
        /// </summary>
        public List<float> money_reback_rate;
        
        /// <summary>
        /// Use draws 0 to 99 and pays out only when the draw is at most this value, so 70 gives 71
        /// winning draws out of 100.
        /// </summary>
        public int had_award_prob = 70;     // 有奖励的概率（以100为满值）
        
        /// <summary>
        /// These are relative weights, not percentages. Use sums all nine and tests them
        /// cumulatively in the order money, potion, armor, weapon, punish, active props, item,
        /// Cthulhu, supply, which is not the order they are declared in here.
        /// </summary>
        public int drop_act_props_prob = 20;                // 主动道具概率
        public int drop_money_prob = 50;                     // 金币掉落概率
        public int drop_potion_prob = 30;                    // 药水掉落概率
        public int drop_weapon_prob = 20;                     // 武器掉落概率
        public int drop_armor_prob = 20;                     // 防具掉落概率
        public int drop_punish_prob = 20;                     // 惩罚掉落
        public int drop_item_prob = 20;                   // 被动道具掉落概率
        public int drop_supply_prob = 20;                   // 补给调落概率
        public int drop_cthulhu_prob = 5;                   // 克系调落概率

        /// <summary>
        /// Weights that split a passive-item prize between common and treasure props. With 25 and
        /// 20, Use draws 0 to 44 and the first 25 values give a common prop.
        /// </summary>
        public int drop_passive_common_prob = 25;           // 被动道具中普通、宝藏的分配权重
        public int drop_passive_treature_prob = 20;
        

        /// <summary>
        /// Items chosen by Use for the current spin. UpdateDropItem removes them one by one as they
        /// are dropped.
        /// </summary>
        private List<Item> item_list;
        /// <summary>
        /// Bounds in seconds for the random gap between two dropped items.
        /// </summary>
        private const float MinDropTime = 0.05f;
        private const float MaxDropTime = 0.2f;
        /// <summary>
        /// Range of launch angles in degrees. Both bounds are negative, so every item is thrown
        /// with a downward component, anywhere from down-left (-150) to down-right (-30).
        /// </summary>
        private const float DropAngleMin = -150f;
        private const float DropAngleMax = -30f;

        private float dropTimer;
        private bool isDropItem;
        private bool isHadPunish;
        private AwardType awardType;
        private bool isHadAward;

        public List<RollingBar> rollingBarList;
        /// <summary>
        /// Positive while RollingStartProcess counts down the two-second lock after a paid spin.
        /// Interaction refuses new spins until it falls to zero or below.
        /// </summary>
        private float rollingStartProcess_timer = -1f;
        /// <summary>
        /// Counts RollingEnd reports from the reels for the current spin. Use resets it to zero,
        /// and so does the third report.
        /// </summary>
        private int rollindEndNum;
        /// <summary>
        /// Spin lock set by Interaction. Only CanRollRelay clears it, half a second after CanRoll
        /// is called.
        /// </summary>
        private bool isRollling;
        
        private Animator animator;

        protected override void Start()
        {
            base.Start();

            item_list = new List<Item>();
            animator = GetComponent<Animator>();
        }

        protected override void Update()
        {
            base.Update();
            if (isDropItem) UpdateDropItem();
        }

        public override string GetItemIntro(string player_name)
        {
            // The localized intro text is a format string, and its first placeholder receives the
            // current spin price.
            return String.Format(this.itemIntro[GameSettingMgr.singleton.language], GetPrice());
        }


        /// <summary>
        /// Starting price of a spin; GetPrice adds two per stage level.
        /// </summary>
        private int basePrice = 4;


        public override void Interaction(int playerId)
        {
            // Both guards reject the interaction while a spin or its starting countdown is still
            // running.
            if (isRollling) 
                return;

            if (rollingStartProcess_timer > 0)
                return;

            Hero hero = PhotonView.Find(playerId).GetComponent<Hero>();
            var heroName = hero.transform.name;
            // Money is read from the interacting player's own bag, so the price check uses that
            // player's balance.
            var curMoney = ddSystem.bagMgr.GetBagSystem(playerId).GetMoney();
            var price = GetPrice();
            if (curMoney >= price)
            {
                isRollling = true;
                
                // The gold tooth can make a spin free, but only while the hero keeps more than a
                // tenth of max HP. With maxHp 55 the floor is (int)5.5 = 5, so CurrentHp must
                // exceed 5. Price is set to 0 before the charge below, so nothing is deducted.
                if (hero.gold_tooth != null)
                {
                    int confirmHpValue = (int)(hero.propertiesInspector.maxHp * 0.1f);      // 至少要保留下总基础血量的10%
                    
                    if (hero.propertiesInspector.CurrentHp > confirmHpValue &&
                        hero.gold_tooth.CanFreeToGet_Bandit())
                    {
                        price = 0;
                        hero.gold_tooth.TakeEffects();
                    }
                }
                
                // The charge is a negative amount sent to the client that owns the hero, whose
                // RpcAddMoney updates the balance.
                hero.photonView.RPC("RpcAddMoney", hero.photonView.Owner, -price, true);

                base.Interaction(playerId);
                // Use runs after the charge and the lock are in place; it picks the prize and
                // broadcasts the reel results.
                Use(playerId);
                
                RpcSendAudioEvent("RpcAudioActive");
                StartCoroutine(RollingStartProcess());
                
                StatisticsData.Instance.GetStatisticsPersonalData(hero.GetStatID()).gamble_num++;
            }
            else
            {
                hero.NotEnoughMoneyTalk();
            }
        }

        /// <summary>
        /// Holds the two-second start lock. The timer counts down by frame time after each frame
        /// ends, and isRollling is set again on every frame of the countdown.
        /// </summary>
        IEnumerator RollingStartProcess()
        {
            rollingStartProcess_timer = 2.0f;
            while (rollingStartProcess_timer > 0)
            {
                yield return new WaitForEndOfFrame();
                rollingStartProcess_timer -= Time.deltaTime;
                isRollling = true;
            }

            isRollling = true;
        }
        
        /// <summary>
        /// Resets the spin state and decides the outcome on this client. playerId is stored so that
        /// the punishment and achievement target the player who paid.
        /// </summary>
        private void Use(int playerId)
        {
            item_list.Clear();
            this.playerId = playerId;

            isHadAward = true;
            isHadPunish = false;
            rollindEndNum = 0;
            
            awardType = AwardType.None;

            // 生成奖品
            int had_award = UnityEngine.Random.Range(0, 100);
            // A losing spin drops nothing, and the reels get three mixed symbols.
            if (had_award > had_award_prob)
            {
                isHadAward = false;
                RollingOnServer(AwardType.None);
                return;
            }
            
            
            // Some active daily tasks zero certain weights. The fields themselves are overwritten,
            // so a zeroed weight stays zero for every later spin of this machine.
            if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.IamVampair))
            {
                Debug.LogWarning("DailyTaskType.IamVampair  don't drop Supply");
                drop_supply_prob = 0;
            }
            if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.WeaponMaster)
               || DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.SuperBomber))
            {
                Debug.LogWarning("DailyTaskType.WeaponMaster  don't drop Weapon");
                drop_weapon_prob = 0;
            }
            if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.FamilyEquipment)) 
            {
                if(DailyTaskMgr.Instance.equip_type == Equipment.EquipType.WEAPON)
                {
                    Debug.LogWarning("DailyTaskType.FamilyEquipment don't drop Weapon");
                    drop_weapon_prob = 0;
                }
                else
                {
                    Debug.LogWarning("DailyTaskType.FamilyEquipment don't drop Armor");
                    drop_armor_prob = 0;
                }
            }
                


            // Worked example with the default weights: the total is 205, so random_num is 0 to
            // 204. Below 50 gives money, below 80 potion, below 100 armor, below 120 weapon, below
            // 140 punish, below 160 active props, below 180 item, below 185 Cthulhu, and 185 to
            // 204 supply.
            int total_award_prob = drop_money_prob + drop_potion_prob + drop_armor_prob
                                   + drop_weapon_prob + drop_punish_prob + drop_act_props_prob
                                   + drop_item_prob + drop_cthulhu_prob + drop_supply_prob;

            int random_num = UnityEngine.Random.Range(0, total_award_prob);
            if (random_num < drop_money_prob)
            {
                awardType = AwardType.Money;
                
                int rate = UnityEngine.Random.Range(0, money_reback_rate.Count);
                // Coin count scales with the price, and any fraction rounds up. With price 10 and
                // a rate of 0.5, CeilToInt(5.0) gives 5 coins.
                int coin_count = Mathf.CeilToInt(GetPrice() * money_reback_rate[rate]);
                for (var i = 0; i < coin_count; ++i)
                {
                    Item item = ddSystem.coinMgr.getCoinCloneByType(Coin.CoinType.COIN);
                    item_list.Add(item);
                }
            }
            else if (random_num < drop_money_prob + drop_potion_prob)
            {
                awardType = AwardType.Potion;
                
                Item item = ddSystem.potionMgr.GetAllPotionByRandom();
                item_list.Add(item);
            }
            else if (random_num < drop_money_prob + drop_potion_prob + drop_armor_prob)
            {
                awardType = AwardType.Armor;
                
                var item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, appear_condition);
                item_list.Add(item);
            }
            else if (random_num < drop_money_prob + drop_potion_prob + drop_armor_prob + drop_weapon_prob)
            {
                awardType = AwardType.Weapon;
                var item = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, appear_condition);
                item_list.Add(item);
            }
            else if (random_num < drop_money_prob + drop_potion_prob + drop_armor_prob + drop_weapon_prob + drop_punish_prob)
            {
                // A punishment drops nothing. isHadPunish makes UpdateDropItem send the thunder
                // RPC instead.
                awardType = AwardType.Punish;
                isHadPunish = true;
            }
            else if (random_num < drop_money_prob + drop_potion_prob + drop_armor_prob
                     + drop_weapon_prob + drop_punish_prob + drop_act_props_prob)
            {
                awardType = AwardType.ActProps;
                // An active-props prize can add several items, and each is dropped separately.
                List<Props> act_props_list = ddSystem.propsMgr.GetActivePropsByRandom();
                for (int i = 0; i < act_props_list.Count; i++)
                {
                    item_list.Add(act_props_list[i]);
                }
            }
            else if (random_num < drop_money_prob + drop_potion_prob + drop_armor_prob + drop_weapon_prob + drop_punish_prob + drop_act_props_prob + drop_item_prob)
            {
                // Treasure props are excluded by zeroing their weight, which, like the weights
                // above, stays zero on this machine.
                if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DinosaurMaster)
                    || DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.ElfsKing))
                {
                    Debug.LogWarning("DailyTaskType.DinosaurMaster , DailyTaskType.ElfsKing  don't drop Treasure Props");
                    drop_passive_treature_prob = 0;
                }
                
                
                int probIndex = drop_passive_common_prob + drop_passive_treature_prob;
                if (UnityEngine.Random.Range(0, probIndex) < drop_passive_common_prob)
                {
                    var item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Common
                        , appear_condition);
                    item_list.Add(item);
                }
                else
                {
                    var item = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure, appear_condition);
                    item_list.Add(item);
                }

                awardType = AwardType.Item;
            }
            else if (random_num < drop_money_prob + drop_potion_prob + drop_armor_prob + drop_weapon_prob 
                     + drop_punish_prob + drop_act_props_prob + drop_item_prob + drop_cthulhu_prob)
            {
                awardType = AwardType.Cthulhu;
                var item = ddSystem.equipMgr.GetCthulhuWeaponByRandom();
                item_list.Add(item);
            }
            else
            {
                awardType = AwardType.Supply;
                var item = ddSystem.supplyMgr.getSupplyColneByRandom();
                item_list.Add(item);
            }
            
            
            RollingOnServer(awardType);
        }

        /// <summary>
        /// A winning spin sends its AwardType value to all three reels, so they line up on the same
        /// symbol.
        /// </summary>
        private void RollingOnServer(AwardType award_type)
        {
            if (award_type != AwardType.None)
            {
                RollingCallEvent((int)award_type, (int)award_type, (int)award_type);
            }
            else
            {
                // On a loss each reel gets a symbol from 0 to 8. If the first two match, the
                // second moves on by one, wrapping from 8 to 0, so the three reels never all show
                // the same symbol. For example, 4, 4, 4 becomes 4, 5, 4.
                int total_award = (int) AwardType.None;
                int rolling_1 = UnityEngine.Random.Range(0, total_award);
                int rolling_2 = UnityEngine.Random.Range(0, total_award);
                if (rolling_1 == rolling_2) rolling_2 = (rolling_1 + 1) % total_award;
                int rolling_3 = UnityEngine.Random.Range(0, total_award);

                RollingCallEvent(rolling_1, rolling_2, rolling_3);
            }
        }
        
        /// <summary>
        /// Packs the three symbols as "a_b_c" and broadcasts the string to every client, including
        /// this one.
        /// </summary>
        private void RollingCallEvent(int rolling_1, int rolling_2, int rolling_3)
        {
            string rolling_str = rolling_1.ToString() + "_" + rolling_2.ToString() + "_" + rolling_3.ToString();
            photonView.RPC("RpcRolling", RpcTarget.All, rolling_str);
        }

        /// <summary>
        /// On each client, splits the string and starts each of the first three reels on its
        /// symbol, so rollingBarList needs at least three entries. Parsing with the invariant
        /// culture matches the plain ToString used when packing. It also records this machine's
        /// MonsterData manual name with the manual data manager.
        /// </summary>
        [PunRPC]
        protected void RpcRolling(string rolling_str)
        {
            string[] rollingStr = rolling_str.Split('_');
            rollingBarList[0].Roll(Int32.Parse(rollingStr[0], CultureInfo.InvariantCulture));
            rollingBarList[1].Roll(Int32.Parse(rollingStr[1], CultureInfo.InvariantCulture));
            rollingBarList[2].Roll(Int32.Parse(rollingStr[2], CultureInfo.InvariantCulture));
            animator.Play("rolling");
            
            var monsterData = GetComponent<MonsterData>();
            ddSystem.manualDataMgr.AddKilledMonster(monsterData.Manual_Name);
        }

        /// <summary>
        /// Runs half a second after the mouth opens, and only on the master client. The isDropItem
        /// check stops a second start while a drop is in progress, and setting dropTimer to 0 makes
        /// UpdateDropItem throw the first item on its next call.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        void DropItem()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (isDropItem) return;

            if (isHadAward)
            {
                dropTimer = 0;
                isDropItem = true;
            
                if (isHadPunish)
                {
                    photonView.RPC("RpcAudioBad", RpcTarget.All);
                }
                else
                {
                    photonView.RPC("RpcAudioGood", RpcTarget.All);
                }
            }
            else
            {
                // With no award, this branch unlocks the machine, returns it to idle and plays the
                // fail sound locally.
                Debug.LogWarning("DropItem  not isHadAward");
                CanRoll(); // 别忘记解锁
                animator.Play("idle");
            
                RpcAudioFail();
            }
        }
        
        /// <summary>
        /// Broadcasts the named audio RPC to every client with the argument true.
        /// </summary>
        private void RpcSendAudioEvent(string method_name, bool play = true)
        {
            photonView.RPC(method_name, RpcTarget.All, true);
        }
        
        [PunRPC]
        protected void RpcAudioActive(bool play)
        {
            // When play is true, the active sound starts with a second argument of true. When it
            // is false the sound is stopped, which RollingEnd does locally.
            if(play)
                ddSystem.audioMgr.playSoundEffect(AudioCategory.OneArmBandit_active.ToString(), true);
            else
                ddSystem.audioMgr.stopSoundEffect(AudioCategory.OneArmBandit_active.ToString());
        }
        
        [PunRPC]
        protected void RpcAudioGood()
        {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.OneArmBandit_good.ToString());
        }
        
        [PunRPC]
        protected void RpcAudioBad()
        {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.OneArmBandit_bad.ToString());
        }
        
        [PunRPC]
        protected void RpcAudioFail()
        {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.OneArmBandit_fail.ToString());
        }

        [PunRPC]
        protected void RpcPunish(int player_id)
        {
            StartCoroutine(thunderPunish(player_id));
        }

        /// <summary>
        /// After half a second, takes the thunder effect and sets its damage to a tenth of the
        /// target's max HP plus 80 percent of its defence; maxHp 100 and defence 10 give 10 + 8 =
        /// 18. It then places the effect just below the player's feet. This runs on every client
        /// that receives RpcPunish.
        /// </summary>
        IEnumerator thunderPunish(int player_id)
        {
            yield return new WaitForSeconds(0.5f);
            var effect = ddSystem.effectsMgr.getEffectByName("thunder");
            
            var damage_obj = effect.transform.Find("noumenon/damageObject");
            if (damage_obj != null)
            {
                var damage_info = damage_obj.GetComponent<DamageInfo>();
                var hero = PhotonView.Find(player_id).GetComponent<Creature>();
                damage_info.damage = (int)(hero.propertiesInspector.maxHp * 0.1f + hero.propertiesInspector.defence * 0.8f);
                damage_info.hard_value = 1;

                var pos = hero.transform.position;
                pos.y -= 0.15f;
                effect.transform.position = pos;
                
                // A child of the hero layer whose name contains "scarecrow" moves the strike under
                // itself instead. If there are several, the last one in child order wins.
                for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; ++i)
                {
                    var child = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                    if (child != null && child.name.Contains("scarecrow"))
                    {
                        var scarecrowPos = child.position;
                        scarecrowPos.y -= 0.1f;
                        effect.transform.position = scarecrowPos;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only on the master client, each frame while isDropItem is set. A punishment or an
        /// empty list ends the drop at once.
        /// </summary>
        void UpdateDropItem()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (isHadPunish)
            {
                EndDropItem();
                photonView.RPC("RpcPunish", RpcTarget.All, playerId);
                return;
            }

            if (item_list.Count <= 0)
            {
                EndDropItem();
                return;
            }

            dropTimer -= Time.deltaTime;
            if (dropTimer < 0)
            {
                // Each item waits a random 0.05 to 0.2 seconds after the previous one.
                dropTimer = UnityEngine.Random.Range(MinDropTime, MaxDropTime);
                
                int item_id = UnityEngine.Random.Range(0, item_list.Count);
                var item = item_list[item_id];
              
                // A null entry ends the drop only when it is the last one left; otherwise the
                // frame ends without a drop.
                if (item == null)
                {
                    if (item_list.Count == 1)
                    {
                        EndDropItem();
                    }

                    return;
                }

                item.gameObject.SetActive(true);
                DropEntity dropEntity = item.GetComponent<DropEntity>();
                item.transform.position = this.transform.position;
                
                // 爆炸力度只会是负面数值
                int dir = UnityEngine.Random.Range((int) DropAngleMin, (int) DropAngleMax);
                float speed = UnityEngine.Random.Range(2.5f, 6f);
                // Integer Range excludes its upper bound, so dir runs from -150 to -31. At -90
                // degrees cos is 0 and sin is -1, so the item falls straight down with its speed
                // cut to 70 percent. At -150 it moves left at about 0.87 times speed and down at
                // half speed.
                if (dir < -60 && dir > -120)                    // 接近垂直向下掉落时，降低速度
                {
                    speed *= 0.7f;
                }
                float xFactor = Mathf.Cos(dir * Mathf.Deg2Rad) * speed;
                float yFactor = Mathf.Sin(dir * Mathf.Deg2Rad) * speed;

                // The item's shadow child must carry a BoxCollider2D, which is enabled before the
                // throw.
                var collider = item.transform.Find("shadow").GetComponent<BoxCollider2D>();
                collider.enabled = true;
                
                // Removing the item before Drop keeps it from being picked again.
                item_list.Remove(item);
                dropEntity.Drop(xFactor, yFactor, this.transform.position);
            }
        }

        /// <summary>
        /// Clears the drop flags on the master and tells every client to close the mouth, which
        /// leads on to unlocking.
        /// </summary>
        void EndDropItem()
        {
            isDropItem = false;
            isHadPunish = false;
            photonView.RPC("CloseMouth", RpcTarget.All);
        }
        
        [PunRPC]
        protected void CloseMouth()
        {
            StartCoroutine(CloseDelay());
        }
        
        /// <summary>
        /// Unlocking takes about 1.5 seconds in all: 0.5 before the close animation, 0.5 before
        /// CanRoll, and 0.5 inside CanRollRelay.
        /// </summary>
        IEnumerator CloseDelay()
        {
            yield return new WaitForSeconds(0.5f);
            animator.Play("close_mouth");
            yield return new WaitForSeconds(0.5f);
            CanRoll(); // 别忘记解锁
        }

        IEnumerator DelayCheckDropItem()
        {
            yield return new WaitForSeconds(0.5f);
            DropItem();
        }

        /// <summary>
        /// Each RollingBar calls this when it stops, and the prize is handled only on the third
        /// call. isHadAward is whatever value this client holds.
        /// </summary>
        public void RollingEnd()   // 滚动铺好了，即可掉落内容
        {
            rollindEndNum += 1;
            if (rollindEndNum >= 3) // 三个滚轴都停下后才处理
            {
                rollindEndNum = 0;
                if (isHadAward)
                {
                    animator.Play("open_mouth");
                    StartCoroutine(DelayCheckDropItem());
                }
                else
                {
                    CanRoll(); // 别忘记解锁
                    animator.Play("idle");
                    
                    RpcAudioFail();
                }
                
                // The Gambler achievement is saved only on the client that owns the player's
                // PhotonView, so it counts once per spin.
                var view = PhotonView.Find(playerId);
                if (view != null && view.IsMine)
                {
                    ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Gambler, 1);
                }
            }
            // Runs on every reel stop, not only the third, and stops the active sound locally.
            RpcAudioActive(false);
        }
        
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        void CanRoll()
        {
            StartCoroutine(CanRollRelay());
        }
        
        IEnumerator CanRollRelay()
        {
            yield return new WaitForSeconds(0.5f);
            isRollling = false;
        }

        /// <summary>
        /// The price grows by 2 per level: level 0 costs 4, and level 3 costs 10.
        /// </summary>
        private int GetPrice()
        {
            return basePrice + (int)ddSystem.stageCtrl.level * 2; 
        }
    }
}
