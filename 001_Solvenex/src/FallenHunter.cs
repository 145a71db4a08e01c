/*
 * Drives a networked enemy hero. When it is born it rolls base stats. One frame later the master
 * client picks a random weapon and armor from the equipment manager and announces them to all
 * clients by RPC, and every client re-rolls HP from the shared Sync_Seed. Equipment arriving
 * through InitBornEquip is applied as weapon or armor. rectifyPropertiesInspector then folds those
 * bonuses into the inspected stats while keeping the current HP fraction. Each Update on an active
 * view reads the animator state to switch shield defense on and off for single-handed melee
 * weapons, and the save hooks persist back2defenceIdle_times alongside the base state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using LitJson;
using DrareRix;

namespace Solvenex
{
	public class FallenHunter : HeroBase
	{
        /// <summary>
        /// Counts Update frames spent fully in specialAction2, outside a transition. When it drops
        /// from 1 to 0, the animator jumps back into specialAction at 90% of its length. The value
        /// is saved and restored with the entity.
        /// </summary>
        [NonSerialized] public int back2defenceIdle_times;

        /// <summary>
        /// The tenths-scaled speed bonus that the last rectifyPropertiesInspector call added to
        /// m_baseMoveSpeed. It is kept so the next call can take it back out before adding the new
        /// one.
        /// </summary>
        private float m_gearMoveSpeedBonus;
        /// <summary>
        /// The m_baseMoveSpeed value as left by the last rectifyPropertiesInspector call. If the
        /// base speed later differs, it was rewritten elsewhere, so the old bonus is not subtracted
        /// from it.
        /// </summary>
        private float m_speedWithGear;

        /// <summary>
        /// Runs on every client: it fetches "runningEffect" from the effects manager and then moves
        /// it to the given world position.
        /// </summary>
        [PunRPC]
        protected void RpcBornSmoke(Vector3 pos)
        {
            ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5).transform.position = pos;
        }

        public void BornSmoke(Vector3 pos)
        {
            // RpcTarget.All includes the caller, so the sending client shows the smoke through the
            // same RPC path as everyone else.
            photonView.RPC("RpcBornSmoke", RpcTarget.All, pos);
        }		

        /// <summary>
        /// Marks the hunter as an enemy creature on the enemy team and flags its Extra_DamageObject
        /// component. It then resets alive state, body height and both hardness values from their
        /// base fields, the same reset that born performs.
        /// </summary>
        protected override void Start ()
		{
			base.Start ();
            m_creatureType = CreatureType.Enemy;
            m_teamType = TeamType.Enemy;
            GetComponent<Extra_DamageObject>().isFallenHunter = true;
            IsAlive = true;
            bodyHeight = m_NoumenonTransform.localPosition.y;
            m_beAttackedHardValue = m_beAttackedHardValueBase;
            m_FellDownHardValue = m_fellDownHadValueBase;
        }
		
		public override void born(){
			// isBorn makes born run once; later calls return without touching stats or starting
			// another InitDelay.
			if (isBorn)
				return;
			isBorn = true;
            IsAlive = true;
            bodyHeight = m_NoumenonTransform.localPosition.y;
            m_beAttackedHardValue = m_beAttackedHardValueBase;
            m_FellDownHardValue = m_fellDownHadValueBase;
			StartCoroutine(InitDelay());
           
			// The int overload of Random.Range excludes the upper bound, so min 100 and max 120
			// give 100 to 119. This roll uses the unseeded global state, and InitDelay replaces it
			// with the Sync_Seed roll at end of frame.
			basicAttribute.HP = UnityEngine.Random.Range(initial_hp_min,initial_hp_max);
			basicAttribute.Attack = initial_attack;
			basicAttribute.Defence = initial_defence;
            initPropertiesInspector();
		}

        /// <summary>
        /// Waits until end of frame. On the master client only, it chooses and broadcasts the
        /// starting gear. Then, on every client, it re-rolls HP, reapplies attack and defence, and
        /// slows animation to 0.9. Finally, only the owning client sets rootDir from the sign of
        /// the x scale.
        /// </summary>
        IEnumerator InitDelay()
        {
            yield return new WaitForEndOfFrame();
            if (PhotonNetwork.IsMasterClient)
            {
                // The global random state is saved so that seeding with Sync_Seed for the gear
                // draws does not change the sequence other code sees afterwards; it is put back
                // once both RPCs are sent.
                var back_rnd_state = UnityEngine.Random.state;
                UnityEngine.Random.InitState(Sync_Seed);
                // Weapon names the random weapon draw is told to leave out; the armor draw gets no
                // such list.
                List<string> exclude_tips = new List<string>();
                exclude_tips.Add("Transformer_DB");
                exclude_tips.Add("Transformer_BOW");
                exclude_tips.Add("Divider Sword");
                exclude_tips.Add("Divider Axe");
                exclude_tips.Add("Cursed Staff");
                exclude_tips.Add("Werewolf's Head");
                exclude_tips.Add("Holly Wood Bow");
                exclude_tips.Add("Ocean Power");
                exclude_tips.Add("Bow of Erosion");
                exclude_tips.Add("Daggers of Erosion");
                exclude_tips.Add("Flintlock of Erosion");
                exclude_tips.Add("Sword of Erosion");
                exclude_tips.Add("Spear of Erosion");
                exclude_tips.Add("Staff of Erosion");
                exclude_tips.Add("Broadsword of Erosion");
                exclude_tips.Add("Holy Flintlock");
                exclude_tips.Add("Holy Scepterter");
                exclude_tips.Add("Staff of Gravity");
                exclude_tips.Add("Bow of Gravity");
                exclude_tips.Add("Soul Texture Bow");
                exclude_tips.Add("Soul Texture Stings");
                exclude_tips.Add("Soul Texture Flintlock");
                exclude_tips.Add("Soul Texture Sword");
                exclude_tips.Add("Soul Texture Spear");
                exclude_tips.Add("Soul Texture Staff");
                exclude_tips.Add("Soul Texture Blade");
                Equipment temp_weapon = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, exclude_tips, ConditionLevel.StageLevel);
                // Only the NetId is sent, so every client resolves the same networked equipment
                // object rather than drawing its own.
                photonView.RPC("RpcFindInitEquip", RpcTarget.All, temp_weapon.NetId);
                Equipment temp_armor = ddSystem.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.ARMOR, ConditionLevel.StageLevel);
                photonView.RPC("RpcFindInitEquip", RpcTarget.All, temp_armor.NetId);
                UnityEngine.Random.state = back_rnd_state;
            }
            // Runs on every client seeded from Sync_Seed so HP matches between clients; the global
            // random state is restored afterwards.
            var hp_rnd_state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(Sync_Seed);
            basicAttribute.HP = UnityEngine.Random.Range(initial_hp_min, initial_hp_max);
            UnityEngine.Random.state = hp_rnd_state;
            basicAttribute.Attack = initial_attack;
            basicAttribute.Defence = initial_defence;
            initPropertiesInspector();
            // Both the hero's own animation speed factor and the Animator component's speed are
            // set to 0.9.
            changeAnimSpeedFactor(0.9f);
            m_Animator.speed = 0.9f;
            if (photonView.IsMine)
            {
                // A scale of exactly 0 counts as facing right, giving rootDir 1.
                if (transform.localScale.x >= 0)
                {
                    entity_state.rootDir = 1;
                }
                else
                {
                    entity_state.rootDir = -1;
                }
            }
        }
		
		protected override void Update ()
		{
			base.Update ();
            // The base Update still runs for an inactive view; only the shield check below is
            // skipped.
            if (!photonView.isActived)
            {
                return;
            }
            UpdateCheckSpAtkByAnimatorState();
        }

        /// <summary>
        /// equip_id is looked up as a PhotonView id. If no view has that id, nothing beyond the
        /// base call happens. Any found equipment whose type is not WEAPON is put on as armor.
        /// </summary>
        protected override void InitBornEquip(int equip_id)
        {
            base.InitBornEquip(equip_id);
            PhotonView tempview = PhotonView.Find(equip_id);
            if (tempview != null)
            {
                var tempeqiup = tempview.GetComponent<Equipment>();
                if (tempeqiup.type == Equipment.EquipType.WEAPON)
                {
                    ChangeWeapon(tempeqiup);
                }
                else
                {
                    ChangeArmor(tempeqiup);
                }
            }
        }

        protected override void ChangeheadPortrait()
        {
            colorBean.RecoverSpriteRendererColor_Hero();
        }

        /// <summary>
        /// Rebuilds max HP, attack, defence, critical, CD reduction and move speed from the base
        /// attributes plus any weapon and armor bonuses. Current HP is scaled to keep its previous
        /// fraction: 50 of 100 with a new max of 120 becomes 60.
        /// </summary>
        protected override void rectifyPropertiesInspector()
        {
            //计算基础属性
            float hpRatio = ((float)propertiesInspector.CurrentHp / (float)propertiesInspector.maxHp);
            propertiesInspector.maxHp = basicAttribute.HP;
            propertiesInspector.attack = basicAttribute.Attack;
            propertiesInspector.defence = basicAttribute.Defence;
            propertiesInspector.critical = basicAttribute.Critical;

            // CD_Reduction is rebuilt from base_cd_reduction on each call, so the equipment
            // bonuses never stack across calls.
            CD_Reduction = base_cd_reduction;
            int moveSpeed = 0;
            //按需加算武器属性
            if (null != m_Weapon)
            {
                propertiesInspector.maxHp += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.HP, false, true);
                propertiesInspector.attack += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.ATTACK, false, true);
                propertiesInspector.defence += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE, false, true);
                propertiesInspector.critical += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL, false, true);
                CD_Reduction += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD, false, true);
                moveSpeed += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.Speed, false, true);
            }
            //按需加算护甲属性
            if (null != m_Armor)
            {
                propertiesInspector.maxHp += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.HP, false, true);
                propertiesInspector.attack += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.ATTACK, false, true);
                propertiesInspector.defence += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE, false, true);
                propertiesInspector.critical += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL, false, true);
                CD_Reduction += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD, false, true);
                moveSpeed += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.Speed, false, true);
            }
            propertiesInspector.CurrentHp = propertiesInspector.maxHp;
            // This overwrites the full-HP value set just above. RoundToInt sends halves to the
            // even neighbour, so half of a 61 max, 30.5, gives 30.
            propertiesInspector.CurrentHp = Mathf.RoundToInt(propertiesInspector.maxHp * hpRatio);
            // Gear speed is added in tenths; the bonus applied on the previous call is removed
            // first, unless the base speed was set elsewhere since. Example: speed 5 adds 0.5.
            if (m_baseMoveSpeed != m_speedWithGear)
            {
                m_gearMoveSpeedBonus = 0;
            }
            m_baseMoveSpeed += moveSpeed / 10.0f - m_gearMoveSpeedBonus;
            m_gearMoveSpeedBonus = moveSpeed / 10.0f;
            m_speedWithGear = m_baseMoveSpeed;
            
        }
        #region Hunter
        /// <summary>
        /// Shield defense applies only with a SINGLE_HANDED_MELEE weapon. It is on while
        /// specialAction is past 70% of its normalized time or while specialAction2 plays, and off
        /// otherwise. Entering defense sets the body collider's special hit effect to
        /// "breakShield", and leaving it clears that effect.
        /// </summary>
        private void UpdateCheckSpAtkByAnimatorState()
        {
            // The previous value lets the end of this method detect the frame on which defense
            // switches off.
            bool preDefenseByShield = isDefenseByShield;
            if (m_Weapon != null && m_Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
            {
                // The state hashes are built from full paths, so both states must be on "Base
                // Layer" to match.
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

                // Frames inside a blend on layer 0 are not counted, only frames where
                // specialAction2 plays on its own.
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2") && !anim.animator.IsInTransition(0))
                {
                    // With a count of 3, the third qualifying frame restarts specialAction at 90%.
                    // A count of 0 or less skips the countdown.
                    if (back2defenceIdle_times > 0)
                    {
                        back2defenceIdle_times--;
                        if (back2defenceIdle_times <= 0)
                        {
                            anim.animator.Play("specialAction", 0, 0.9f);
                        }
                    }
                    // The sp_over animator bool ends the loop with a 0.05-second crossfade to
                    // idle.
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
            if (preDefenseByShield && !isDefenseByShield)
            {
                m_NoumenonTransform.GetComponent<BodyCollideDetector>().special_beAtkEffect = "";
            }
        }

        [DoNotRename]
        public void ShakeJoystick(float shakeTime)
        {
        }
        [DoNotRename]
        public void ShakeJoystickSoft(float shakeTime)
        {
        }
        [DoNotRename]
        private void ShakeCameraSelf()
        {
        }
        [DoNotRename]
        private void ShakeCameraSoft()
        {
        }
        [DoNotRename]
        private void ShakeCameraWithPara(string time_amount)
        {
           
        }
        #endregion Hunter
        #region 存档
        /// <summary>
        /// 取存档属性
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            // Only back2defenceIdle_times is added to the base save. The shield flag and the gear
            // speed fields are not stored.
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("back2defenceIdle_times", back2defenceIdle_times);
        }
        /// <summary>
        /// 存档属性初始化
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // Read back under the same key that SetSaveState writes.
            saveDict.TryGetAttribute("back2defenceIdle_times", out back2defenceIdle_times);
        }
        #endregion 存档
    }
}
