/*
 * Networked companion hero whose equipment and HP come from the shared Sync_Seed. born runs once
 * after every client has loaded the scene. The master client then picks weapon and armor with
 * Random seeded by Sync_Seed and sends their network ids through RpcFindInitEquip, while every
 * client rolls HP from the same seed. InitBornEquip polls each frame until the equipment's
 * PhotonView exists and is initialized, then equips it. rectifyPropertiesInspector rebuilds the
 * shown stats from base attributes plus gear, and Update tracks shield defense from the animator
 * state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Solvenex.Function;
using ExitGames.Client.Photon;
using Photon.Pun;



using OPS.Obfuscator.Attribute;
using UnityEngine.UI;

namespace Solvenex
{
    public class Teammate : HeroBase
    {
        /// <summary>
        /// When true, IsCanSyncPos allows position sync without consulting HeroBase.
        /// </summary>
        public bool IsAnimal { get; set; }

        /// <summary>
        /// Runs on every client: it spawns the effect at this object's local position, then moves
        /// it to pos.
        /// </summary>
        [PunRPC]
        protected void RpcBornSmoke(Vector3 pos)
        {
            GameObject g = ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5);
            g.transform.position = pos;
        }
        /// <summary>
        /// Broadcasts RpcBornSmoke to all clients, including this one.
        /// </summary>
        public void BornSmoke(Vector3 pos)
        {
            this.photonView.RPC("RpcBornSmoke", RpcTarget.All, pos);
        }


        /// <summary>
        /// Returns early until every client has loaded the scene, so callers can invoke it
        /// repeatedly; isBorn makes the rest run only once.
        /// </summary>
        public override void born()
        {
            if (isBorn)
            {
                return;
            }
            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }
            isBorn = true;
            IsAlive = true;
            bodyHeight = m_NoumenonTransform.localPosition.y;
            m_beAttackedHardValue = m_beAttackedHardValueBase;
            m_FellDownHardValue = m_fellDownHadValueBase;
            if (PhotonNetwork.IsMasterClient)
            {
                // Saving and restoring Random.state keeps the seeded picks from shifting the
                // global random sequence used by other code.
                Random.State rs = Random.state;
                Random.InitState(Sync_Seed);
                // With isRandomEquip, a weapon is chosen by stage level with obtain_list passed
                // along, and an armor by stage level alone. Otherwise one predefined pair is used.
                if (this.isRandomEquip)
                {
                    List<string> obtain_list = new List<string>();
                    obtain_list.Add("Transformer_DB");
                    obtain_list.Add("Transformer_BOW");
                    obtain_list.Add("Divider Sword");
                    obtain_list.Add("Divider Axe");
                    Equipment weapon = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, obtain_list, ConditionLevel.StageLevel);
                    this.photonView.RPC("RpcFindInitEquip", RpcTarget.All, weapon.NetId);
                    Equipment armor = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, ConditionLevel.StageLevel);
                    this.photonView.RPC("RpcFindInitEquip", RpcTarget.All, armor.NetId);
                }
                else
                {                    
                    // Range on ints excludes the top value, so with 3 pairs the index is 0, 1 or
                    // 2; the weapon and the armor come from the same pair.
                    int random_seed = Random.Range(0, equipPairList.Count);
                    Equipment weapon = ddSystem.equipMgr.getEquipmentCloneAndInit(equipPairList[random_seed].weapon_str);
                    this.photonView.RPC("RpcFindInitEquip", RpcTarget.All, weapon.NetId);

                    Equipment armor = ddSystem.equipMgr.getEquipmentCloneAndInit(equipPairList[random_seed].armor_str);
                    this.photonView.RPC("RpcFindInitEquip", RpcTarget.All, armor.NetId);
                }
                Random.state = rs;
            }
            // HP is rolled on every client from Sync_Seed, with the random state saved and
            // restored around it. The int Range excludes initial_hp_max.
            Random.State hpState = Random.state;
            Random.InitState(Sync_Seed);
            basicAttribute.HP = UnityEngine.Random.Range(initial_hp_min, initial_hp_max);
            Random.state = hpState;
            basicAttribute.Attack = initial_attack;
            basicAttribute.Defence = initial_defence;
            initPropertiesInspector();
        }

        /// <summary>
        /// Sets the same alive state and hardness values as born, without waiting for clients or
        /// rolling gear and HP.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            IsAlive = true;
            bodyHeight = m_NoumenonTransform.localPosition.y;
            m_beAttackedHardValue = m_beAttackedHardValueBase;
            m_FellDownHardValue = m_fellDownHadValueBase;
        }
        public override bool IsCanSyncPos()
        {
            if (IsAnimal)
            {
                return true;
            }
            return base.IsCanSyncPos();
        }

        protected override void Update()
        {
            base.Update();
            if (!photonView.isActived)
            {
                return;
            }
            UpdateCheckSpAtkByAnimatorState();
        }
        /// <summary>
        /// Equipment ids can arrive before their objects exist or finish initializing, so equipping
        /// is left to a polling coroutine.
        /// </summary>
        protected override void InitBornEquip(int equip_id)
        {
            base.InitBornEquip(equip_id);
            StartCoroutine(InitBornEquipWaitBagInitOver(equip_id));
        }

        /// <summary>
        /// Loops once per frame until the PhotonView is found and its Equipment reports IsInit. Any
        /// type other than WEAPON is equipped as armor.
        /// </summary>
        private IEnumerator InitBornEquipWaitBagInitOver(int equip_id)
        {
            while (true)
            {
                PhotonView equipPhotonView = PhotonView.Find(equip_id);
                if (equipPhotonView != null)
                {
                    Equipment equipment = equipPhotonView.GetComponent<Equipment>();
                    if (equipment.IsInit)
                    {
                        if (equipment.type == Equipment.EquipType.WEAPON)
                        {
                            ChangeWeapon(equipment);
                        }
                        else
                        {
                            ChangeArmor(equipment);
                        }
                        break;
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }
        protected override void ChangeheadPortrait()
        {
            colorBean.RecoverSpriteRendererColor_Hero();
        }
        protected override void rectifyPropertiesInspector()
        {
            // The ratio is taken before maxHp changes, so current HP keeps its proportion: 50 of
            // 100, with a new max of 120, gives 60.
            float rate = (float)propertiesInspector.CurrentHp / propertiesInspector.maxHp;            
            propertiesInspector.maxHp = basicAttribute.HP;
            propertiesInspector.attack = basicAttribute.Attack;
            propertiesInspector.defence = basicAttribute.Defence;
            propertiesInspector.critical = basicAttribute.Critical;
            // Sets m_baseMoveSpeed back to the armor's speed, as HeroBase does, so the gear speed
            // below is added onto that and does not stack.
            ResetHardValueByArmor();
            // Reset to the base value on each call, so gear bonuses are not added twice.
            CD_Reduction = base_cd_reduction;
            int addSpeed = 0;
            if (null != m_Weapon)
            {
                propertiesInspector.maxHp += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.HP);
                propertiesInspector.attack += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.ATTACK);
                propertiesInspector.defence += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE);
                propertiesInspector.critical += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL);
                CD_Reduction += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD);
                addSpeed += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.Speed);
            }
            if (null != m_Armor)
            {
                propertiesInspector.maxHp += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.HP);
                propertiesInspector.attack += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.ATTACK);
                propertiesInspector.defence += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE);
                propertiesInspector.critical += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL);
                CD_Reduction += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD);
                addSpeed += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.Speed);
            }
            propertiesInspector.CurrentHp = propertiesInspector.maxHp;
            propertiesInspector.CurrentHp = Mathf.RoundToInt(propertiesInspector.maxHp * rate);

            // Speed attributes are in tenths, so 5 adds 0.5.
            m_baseMoveSpeed += addSpeed / 10.0f;
        }
        /// <summary>
        /// Shield defense is on only with a single-handed melee weapon, during specialAction past
        /// 70% of its playback or anywhere in specialAction2. Entering it sets the body's hit
        /// effect to breakShield. Leaving it, meaning it was on last frame and is off now, clears
        /// the effect.
        /// </summary>
        private void UpdateCheckSpAtkByAnimatorState()
        {
            bool lastState = isDefenseByShield;
            if (null != m_Weapon && m_Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
            {

                if ((anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction") && anim.cur_stateInfo.normalizedTime > 0.7f)
                    || anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                {
                    if (!isDefenseByShield)
                    {
                        m_NoumenonTransform.GetComponent<BodyCollideDetector>().special_beAtkEffect = "breakShield";
                    }
                    isDefenseByShield = true;
                }
                else
                {
                    isDefenseByShield = false;
                }
                // Outside transitions, back2defenceIdle_times counts down once per Update; a value
                // of 3 lasts three frames. When it reaches 0, the animator replays specialAction
                // at 90%, which is still inside the defense window. A set sp_over bool crossfades
                // to idle over 0.05.
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2") && !anim.animator.IsInTransition(0))
                {
                    if (back2defenceIdle_times > 0)
                    {
                        back2defenceIdle_times--;
                        if (back2defenceIdle_times <= 0)
                        {
                            anim.animator.Play("specialAction", 0, 0.9f);
                        }
                    }
                    if (anim.animator.GetBool("sp_over"))
                    {
                        anim.animator.CrossFade("idle", 0.05f);
                    }
                }
            }
            else
            {
                isDefenseByShield = false;
            }
            if (lastState && !isDefenseByShield)
            {
                m_NoumenonTransform.GetComponent<BodyCollideDetector>().special_beAtkEffect = "";
            }
        }


        [DoNotRenameAttribute]
        public void ShakeJoystick(float shakeTime)
        {
        }

        [DoNotRenameAttribute]
        public void ShakeJoystickSoft(float shakeTime)
        {
        }

        [DoNotRenameAttribute]
        private void ShakeCameraSelf()
        {
        }

        [DoNotRenameAttribute]
        private void ShakeCameraSoft()
        {
        }

        [DoNotRenameAttribute]
        private void ShakeCameraWithPara(string time_amount)
        {
        }


        /// <summary>
        /// Names of one weapon and one armor, looked up by getEquipmentCloneAndInit when
        /// isRandomEquip is false.
        /// </summary>
        [System.Serializable]
        public class EquipPair
        {
            public string weapon_str;
            public string armor_str;
            public EquipPair()
            {

            }
        }

        public List<EquipPair> equipPairList;
        public bool isRandomEquip = true;
        /// <summary>
        /// Not serialized by Unity, so it starts at 0 on each instance and takes no value from the
        /// Inspector.
        /// </summary>
        [System.NonSerialized]
        public int back2defenceIdle_times = 0;

    }
}
