/*
 * Networked skill object that, for a short window after spawning, turns its owner's next hit on a
 * living monster into a coin drop. InitExtraObj sets damage from the owner's attack times
 * damage_factor, sets destroy_timer to 3 and subscribes to CharacterAttackSub. DestroyObj
 * unsubscribes again. onNotify acts only on the master client while isOver is false, owner_net
 * exists and duration_timer has not run out. Timer, coin count, factor and isOver are saved and
 * restored.
 */
using Newtonsoft.Json.Linq;

using Photon.Pun;

using System;

using UnityEngine;



namespace Solvenex

{
    public class Skill_Wallet_Atk : ExtraObjInNet, Observer

    {

        public int coin_num = 5;



        public float damage_factor = 0.4f;



        /// <summary>
        /// Counts down in Update from 0.6 s. Once it drops below zero, attack events are ignored.
        /// </summary>
        private float duration_timer = 0.6f;



        public ParticleSystem hit_ps;



        private bool isOver = false;



        // Use this for initialization

        protected override void Start()

        {

            base.Start();



        }



        // Update is called once per frame

        protected override void Update()

        {

            base.Update();



            if (duration_timer >= 0)

            {

                duration_timer -= Time.deltaTime;

            }

        }



        protected override void InitExtraObj()

        {

            base.InitExtraObj();



            Creature cre = owner_net.GetComponent<Creature>();

        
            // Attack 50 × 0.4 gives 20. The int cast truncates, so 47 × 0.4 = 18.8 gives 18.
            transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = (int)((float)cre.propertiesInspector.attack * damage_factor);


            destroy_timer = 3f;



            //添加攻击监听

            CharacterAttackSub.GetInstance().addObserver(this);

        }

        protected override void DestroyObj()

        {

            base.DestroyObj();

            ClearSelfFromSub();

        }



        public void onNotify(ObEvent obEvent)

        {

            if (!PhotonNetwork.IsMasterClient)

            {

                return;

            }



            if (isOver)

            {

                return;

            }



            if (owner_net == null)

            {

                return;

            }



            if (duration_timer < 0)

            {

                return;

            }



            ObEventType type = obEvent.type;

            switch (type)

            {



                case ObEventType.CharacterAttack:

                    AttackInfo attackInfo = (AttackInfo)obEvent.obj;



                    // Attacker and owner are matched by object name, not by reference.
                    if (attackInfo.attacker.name.Equals(owner_net.transform.name))

                    {

                        Monster monster = attackInfo.injurer.GetComponent<Monster>();

                        if (monster != null && monster.IsAlive)

                        {

                            // Set before the drop, so one attack pays out once and later
                            // notifications return early.
                            isOver = true;



                            hit_ps.Play();



                            if (PhotonNetwork.IsMasterClient)

                            {

                                // Integer Range(0, 2) yields 0 or 1, so half the time one coin is
                                // added, e.g. 5 becomes 6. The change is to the field itself,
                                // which is also saved.
                                if (UnityEngine.Random.Range(0, 2) == 0)

                                {

                                    coin_num++;

                                }

                        



                                Vector3 pos = transform.position;

                                // The drop point is shifted 1.8 units along the value of getDir.
                                pos.x += getDir() * 1.8f;

                                for (int i = 0; i < coin_num; i++)

                                {



                                    // Every coin is requested at the same position.
                                    ddSystem.itemDropSys.coin_dropSys.GetCoin(pos);       

                                }

                            }



                        }

                    }

                    break;

            }





        }



        //从消息中心中清楚自己

        public void ClearSelfFromSub()

        {

            CharacterAttackSub.GetInstance().removeObserver(this);

        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)

        {

            base.SetSaveState(saveDict);

            saveDict.SetAttribute("coin_num", coin_num);

            saveDict.SetAttribute("damage_factor", damage_factor);

            saveDict.SetAttribute("duration_timer", duration_timer);

            saveDict.SetAttribute("isOver", isOver);

        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)

        {

            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("coin_num", out coin_num);

            saveDict.TryGetAttribute("damage_factor", out damage_factor);

            saveDict.TryGetAttribute("duration_timer", out duration_timer);

            saveDict.TryGetAttribute("isOver", out isOver);

        }
    }

}
