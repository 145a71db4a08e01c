/*
 * Resolves hits on a creature's body trigger collider. It watches 2D trigger overlaps with tagged
 * damage colliders and filters them by creature type, team, Photon view state, a startup delay and
 * per-collider repeat timing. For each hit that passes, it computes knockback sign, crit and
 * damage, applies the hit to the parent Creature and sends the result to other clients as a JSON
 * RPC. Colliders whose hit was rejected are parked in other_damage_list so OnTriggerStay2D can
 * retry them until a hit lands or they exit. TriggerAttack forces the same hit path from code, and
 * one reused AttackInfo plus the lastAtk_* fields carry state between hits.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using ND;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	/// <summary>
	/// Must sit on a child of a Creature object with its own BoxCollider2D, because every handler
	/// dereferences the parent's Creature read in Awake.
	/// </summary>
	public class BodyCollideDetector : MonoBehaviour
	{
		private void Awake()
		{
			// GameObject.Find returns null when no object has this name, and GetComponent on that
			// null throws here.
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.creature = base.transform.parent.GetComponent<Creature>();
			this.other_damage_list = new List<Collider2D>();
			this.m_body_collider = base.GetComponent<BoxCollider2D>();
			if (this.creature != null && this.creature.MyCreateureType == Creature.CreatureType.Enemy)
			{
				// m_monster is only set for enemies; the boss handling in BeAttacked checks it for
				// null before use.
				this.m_monster = base.transform.parent.GetComponent<Monster>();
			}
		}

		private void Start()
		{
			// One AttackInfo is allocated once and its fields are overwritten on every hit instead
			// of allocating a new one per hit.
			this.attackInfo = new AttackInfo();
			// Until this coroutine finishes 0.5 s after Start, enter, stay, exit and TriggerAttack
			// all return without doing anything.
			base.StartCoroutine(this.StartCanBeAttackedDelay());
		}

		private IEnumerator StartCanBeAttackedDelay()
		{
			yield return new WaitForSeconds(0.5f);
			this.isCanBeAttacked_forStartDelay = true;
			yield break;
		}

		private void Update()
		{
			// The list only shrinks when a parked hit lands, on trigger exit or in TriggerAttack,
			// so more than 100 entries is only logged and is not trimmed.
			if (this.other_damage_list.Count > 100)
			{
				Debug.LogError("BodyCollideDetector:  other_damage_list is too much obj. May be there is a bug!");
			}
			// Seconds since the last hit that passed the depth test; checkIsCanEffectMoreThanOnce
			// compares it against 0.02, 0.05, 0.1 and 0.25.
			this.lastAtk_timer += Time.deltaTime;
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			// A networked creature whose Photon view is inactive ignores every hit.
			if (this.creature.isHasPun && this.creature.photonView != null && !this.creature.photonView.isActived)
			{
				return;
			}
			if (!this.isCanBeAttacked_forStartDelay)
			{
				return;
			}
			if (!this.creature.IsAlive)
			{
				return;
			}
			// Routing by type: enemies take mDamage and damage tags plus eBody contact from flying
			// monsters. Neutrals take all three damage tags. Players take eDamage and damage tags,
			// and take mDamage only from another team.
			Creature.CreatureType myCreateureType = this.creature.MyCreateureType;
			if (myCreateureType == Creature.CreatureType.Enemy)
			{
				if (other.gameObject.CompareTag("mDamage_collider") || other.gameObject.CompareTag("damage_collider"))
				{
					// A collider that is already parked is left to OnTriggerStay2D; a fresh one
					// that BeAttacked rejects is parked for retries.
					if (!this.other_damage_list.Contains(other))
					{
						if (!this.BeAttacked(other))
						{
							this.other_damage_list.Add(other);
						}
					}
				}
				else if (other.gameObject.CompareTag("eBody_collider"))
				{
					// Flying-monster contact is never parked, so it gets no retries while the two
					// bodies stay overlapping.
					this.BeAttackedByFlyMon(other);
				}
			}
			else if (myCreateureType != Creature.CreatureType.Player)
			{
				if (myCreateureType == Creature.CreatureType.Neutral)
				{
					if (other.gameObject.CompareTag("mDamage_collider") || other.gameObject.CompareTag("eDamage_collider") || other.gameObject.CompareTag("damage_collider"))
					{
						if (!this.other_damage_list.Contains(other))
						{
							if (!this.BeAttacked(other))
							{
								this.other_damage_list.Add(other);
							}
						}
					}
				}
			}
			else if (other.gameObject.CompareTag("eDamage_collider") || other.gameObject.CompareTag("damage_collider"))
			{
				if (!this.other_damage_list.Contains(other))
				{
					if (!this.BeAttacked(other))
					{
						this.other_damage_list.Add(other);
					}
				}
			}
			else if (other.gameObject.CompareTag("mDamage_collider") && !other.gameObject.name.Contains("fart_effect_pigKing_skill") && other.gameObject.GetComponent<DamageInfo>().attacker_team_type != this.creature.MyTeamType && !this.other_damage_list.Contains(other) && !this.BeAttacked(other))
			{
				// The && chain short-circuits, so BeAttacked runs only for mDamage colliders that
				// pass the name, team and duplicate checks, and a rejected hit is parked.
				this.other_damage_list.Add(other);
			}
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			if (this.creature.isHasPun && this.creature.photonView != null && !this.creature.photonView.isActived)
			{
				return;
			}
			if (!this.isCanBeAttacked_forStartDelay)
			{
				return;
			}
			// Stay only retries parked colliders; a collider that already hit was removed, so it
			// cannot hit again until it exits and re-enters.
			if (!this.other_damage_list.Contains(other))
			{
				return;
			}
			if (!this.creature.IsAlive)
			{
				return;
			}
			Creature.CreatureType myCreateureType = this.creature.MyCreateureType;
			if (myCreateureType == Creature.CreatureType.Enemy)
			{
				if ((other.gameObject.CompareTag("mDamage_collider") || other.gameObject.CompareTag("damage_collider")) && this.BeAttacked(other))
				{
					// Removing the collider once it lands stops it from hitting on every physics
					// step while it remains inside.
					this.other_damage_list.Remove(other);
					return;
				}
			}
			else if (myCreateureType != Creature.CreatureType.Player)
			{
				if (myCreateureType == Creature.CreatureType.Neutral)
				{
					if ((other.gameObject.CompareTag("mDamage_collider") || other.gameObject.CompareTag("eDamage_collider") || other.gameObject.CompareTag("damage_collider")) && this.BeAttacked(other))
					{
						this.other_damage_list.Remove(other);
						return;
					}
				}
			}
			else if (other.gameObject.CompareTag("eDamage_collider") || other.gameObject.CompareTag("damage_collider"))
			{
				if (this.BeAttacked(other))
				{
					this.other_damage_list.Remove(other);
					return;
				}
			}
			else if (other.gameObject.CompareTag("mDamage_collider") && other.gameObject.GetComponent<DamageInfo>().attacker_team_type != this.creature.MyTeamType && this.BeAttacked(other))
			{
				this.other_damage_list.Remove(other);
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			// No collider can be parked before the delay, because OnTriggerEnter2D also returns
			// early until then.
			if (!this.isCanBeAttacked_forStartDelay)
			{
				return;
			}
			if (this.other_damage_list.Contains(other))
			{
				this.other_damage_list.Remove(other);
				// Besides the exiting collider, at most one null entry is also removed.
				this.other_damage_list.Remove(null);
			}
		}

		/// <summary>
		/// Forces a hit from attacker, which needs a DamageInfo and a Collider2D; tags, team and
		/// the parked list are not consulted. Unless ignoreInvincible is true, a missing or
		/// disabled body BoxCollider2D blocks the hit. Returns BeAttacked's result.
		/// </summary>
		public bool TriggerAttack(GameObject attacker, bool ignoreInvincible = false)
		{
			if (this.creature.isHasPun && this.creature.photonView != null && !this.creature.photonView.isActived)
			{
				return false;
			}
			if (!this.isCanBeAttacked_forStartDelay)
			{
				return false;
			}
			if (!this.creature.IsAlive)
			{
				return false;
			}
			if (attacker == null)
			{
				return false;
			}
			if (!ignoreInvincible)
			{
				BoxCollider2D bodyCollider = base.transform.GetComponent<BoxCollider2D>();
				if (bodyCollider == null)
				{
					return false;
				}
				if (!bodyCollider.isActiveAndEnabled)
				{
					return false;
				}
			}
			DamageInfo damageInfo = attacker.GetComponent<DamageInfo>();
			if (damageInfo == null)
			{
				return false;
			}
			// The flag is written on the attacker's own DamageInfo component and stays set for
			// later hits that read it.
			damageInfo.isForceAttack = true;
			Collider2D attackerCollider = attacker.GetComponent<Collider2D>();
			if (attackerCollider == null)
			{
				return false;
			}
			bool result = this.BeAttacked(attackerCollider);
			// The attacker is removed from the parked list whatever the result, so OnTriggerStay2D
			// will not retry it.
			if (this.other_damage_list.Contains(attackerCollider))
			{
				this.other_damage_list.Remove(attackerCollider);
				this.other_damage_list.Remove(null);
			}
			return result;
		}

		/// <summary>
		/// Returns true when the hit is consumed (applied, or swallowed as for a missing DamageInfo
		/// or the boss cases below) and false when the repeat gate or depth test rejects it, which
		/// makes the trigger callers park the collider. The damage collider is expected to be a
		/// grandchild of the attacking object, since parent.parent is dereferenced unchecked.
		/// </summary>
		private bool BeAttacked(Collider2D other)
		{
			Entity parentEntity = other.transform.parent.parent.GetComponent<Entity>();
			Transform parent = other.transform.parent.parent;
			DamageInfo damageInfo = other.gameObject.GetComponent<DamageInfo>();
			if (!this.checkIsCanEffectMoreThanOnce(other))
			{
				return false;
			}
			// Without DamageInfo the hit counts as consumed, so it is not parked, but no damage is
			// dealt.
			if (damageInfo == null)
			{
				return true;
			}
			if (this.IsAttacked(parent, damageInfo.damage_width))
			{
				// Recorded for checkIsCanEffectMoreThanOnce so the same collider and action cannot
				// land again too soon.
				this.lastAtk_actionName = damageInfo.action_name;
				this.lastAtk_collide = other;
				this.lastAtk_timer = 0f;
				float hitHalfWidth = other.bounds.extents.x;
				float hitCenterX = other.bounds.center.x;
				int attackerDir = 1;
				if (parentEntity != null)
				{
					attackerDir = parent.GetComponent<Entity>().getDir();
				}
				// The hit centre is shifted 0.2 units against the attacker's facing before the
				// knockback side is chosen.
				hitCenterX -= 0.2f * (float)attackerDir;
				float targetX = this.creature.transform.localPosition.x;
				float backDis = Mathf.Abs(damageInfo.back_dis);
				// For Both or None, a target within the hit box half-width is pushed along the
				// attacker's facing, and otherwise away from the hit centre. Example: centre 3,
				// half-width 0.5, target x 2: the distance 1 exceeds 0.5 and the centre is to the
				// right, so back_dis becomes -backDis. The signed value is written back onto the
				// attacker's DamageInfo.
				if (damageInfo.atk_dir == ActionInfo.AttackDir.Both || damageInfo.atk_dir == ActionInfo.AttackDir.None)
				{
					if (Mathf.Abs(hitCenterX - targetX) <= hitHalfWidth)
					{
						if (attackerDir > 0)
						{
							damageInfo.back_dis = backDis;
						}
						else
						{
							damageInfo.back_dis = -backDis;
						}
					}
					else if (hitCenterX > targetX)
					{
						damageInfo.back_dis = -backDis;
					}
					else
					{
						damageInfo.back_dis = backDis;
					}
				}
				else if (damageInfo.atk_dir == ActionInfo.AttackDir.Front)
				{
					// Front pushes along the attacker's facing and Back pushes against it,
					// whatever the target's position.
					damageInfo.back_dis = backDis * (float)attackerDir;
				}
				else if (damageInfo.atk_dir == ActionInfo.AttackDir.Back)
				{
					damageInfo.back_dis = backDis * -(float)attackerDir;
				}
				// Random.Range with ints yields 0..99, so critical acts as a percent: 0 never
				// crits and 100 always does.
				int critRoll = Random.Range(0, 100);
				bool isCritial = false;
				if (critRoll < damageInfo.critical)
				{
					isCritial = true;
				}
				int realDamage = 0;
				// Example: damage 50, defence 20 gives 30, and a crit gives 45. The floor is
				// 50/10+1 = 6, so damage 10 against defence 30 gives -20, which is raised to 2.
				// damage_factor scales after the floor, so 2 × 0.3 truncates to 0.
				realDamage = damageInfo.damage - (int)this.creature.propertiesInspector.defence;
				if (isCritial)
				{
					realDamage = (int)((float)realDamage * 1.5f);
				}
				int minDamage = damageInfo.damage / 10 + 1;
				if (realDamage < minDamage)
				{
					realDamage = minDamage;
				}
				realDamage = (int)(this.creature.damage_factor * (float)realDamage);
				this.attackInfo.origin_damage = damageInfo.damage;
				this.attackInfo.hard_value = damageInfo.hard_value;
				this.attackInfo.isCritial = isCritial;
				this.attackInfo.attacker = parent;
				this.attackInfo.injurer = this.creature.transform;
				this.attackInfo.isIgnoreProtect = damageInfo.isIgnoreProtect;
				// Decides whether this client applies the hit and broadcasts it. For a local
				// character attacker, it applies when SelfPing ≤ 150, or when 150 < SelfPing < 500
				// and this client also owns the target. For a remote character attacker, a locally
				// owned Hero applies when SelfPing > 150; other owned targets apply when 150 <
				// SelfPing < 500. Any other attacker leaves it to the target's owner. A player_num
				// of 1 forces true.
				bool isCanBeAttacked = false;
				PhotonView attackerView = this.attackInfo.attacker.GetComponent<PhotonView>();
				if (attackerView != null)
				{
					Entity attackerEntity = attackerView.GetComponent<Entity>();
					if (attackerEntity != null && (attackerEntity is Hero || attackerEntity is CharacterAnimal || attackerEntity is CharacterDemon))
					{
						if (attackerView.IsMine)
						{
							if (attackerEntity.SelfPing <= 150)
							{
								isCanBeAttacked = true;
							}
							else if (attackerEntity.SelfPing > 150 && attackerEntity.SelfPing < 500 && this.creature.IsOwner)
							{
								isCanBeAttacked = true;
							}
						}
						else if (this.creature is Hero && this.creature.IsOwner)
						{
							if (attackerEntity.SelfPing > 150)
							{
								isCanBeAttacked = true;
							}
						}
						else if (this.creature.IsOwner && attackerEntity.SelfPing > 150 && attackerEntity.SelfPing < 500)
						{
							isCanBeAttacked = true;
						}
					}
					else if (this.creature.IsOwner)
					{
						isCanBeAttacked = true;
					}
				}
				else if (this.creature.IsOwner)
				{
					isCanBeAttacked = true;
				}
				if (GameSettingMgr.singleton.player_num == 1)
				{
					isCanBeAttacked = true;
				}
				this.attackInfo.isCanBeAttacked = isCanBeAttacked;
				this.attackInfo.real_damage = realDamage;
				this.attackInfo.action_name = damageInfo.action_name;
				// A back_dis of exactly 0 counts as LEFT here.
				this.attackInfo.attack_dir = ((damageInfo.back_dis > 0f) ? DIR.RIGHT : DIR.LEFT);
				this.attackInfo.isFlyingObj = false;
				// Credits the hit to the real source: an owned FlyingObj's owner, the owner of an
				// ExtraObjInNet whose name matches either listed substring, DamageInfo.creature,
				// or the grandparent itself. A FlyingObj without an owner keeps the grandparent
				// and isFlyingObj stays false.
				if (parent.GetComponent<FlyingObj>() != null)
				{
					if (parent.GetComponent<FlyingObj>().GetOwner() != null)
					{
						this.attackInfo.isFlyingObj = true;
						this.attackInfo.attacker = parent.GetComponent<FlyingObj>().GetOwner();
					}
				}
				else if (parent.GetComponent<ExtraObjInNet>() != null)
				{
					this.attackInfo.isFlyingObj = true;
					if (parent.name.Contains("Wallet_Atk") || parent.name.Contains("Phatom_Attack"))
					{
						this.attackInfo.attacker = parent.GetComponent<ExtraObjInNet>().getOwner();
					}
					else
					{
						this.attackInfo.attacker = parent;
					}
				}
				else if (damageInfo.creature != null)
				{
					this.attackInfo.attacker = damageInfo.creature;
				}
				else
				{
					this.attackInfo.attacker = parent;
				}
				// Reached for mDamage colliders or when the credited attacker has a HeroBase;
				// CharacterAttackSub is only told when the attacker's name matches one of the
				// listed substrings and lacks the phantom substring.
				if (other.gameObject.CompareTag("mDamage_collider") || (this.attackInfo.attacker != null && this.attackInfo.attacker.GetComponent<HeroBase>() != null))
				{
					if (this.attackInfo.attacker != null)
					{
						if ((this.attackInfo.attacker.name.Contains("character") || this.attackInfo.attacker.name.Contains("fightingKnightNpc") || this.attackInfo.attacker.name.Contains("soulTreasureHunter")) && !this.attackInfo.attacker.name.Contains("phantom"))
						{
							CharacterAttackSub.GetInstance().CharacterAttack(this.attackInfo);
						}
					}
					// The effect is mirrored by the knockback sign. Without a crit, an attacker
					// Hero holding a listed melee category rolls 0..99: below 15 gives one effect,
					// 15..29 the other, and 30 or more gives none.
					if (this.attackInfo.isCritial)
					{
						if (damageInfo.back_dis > 0f)
						{
							this.ShowEffect(other, "SE_Ctital", 1f);
						}
						else
						{
							this.ShowEffect(other, "SE_Ctital", -1f);
						}
					}
					else if (other.attachedRigidbody != null)
					{
						Hero attackerHero = other.attachedRigidbody.GetComponent<Hero>();
						if (attackerHero != null && attackerHero.Weapon != null && (attackerHero.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE || attackerHero.Weapon.category == Equipment.EquipCategory.TWO_HANDED_MELEE || attackerHero.Weapon.category == Equipment.EquipCategory.SPEAR))
						{
							int effectRoll = Random.Range(0, 100);
							if (effectRoll < 15)
							{
								if (damageInfo.back_dis > 0f)
								{
									this.ShowEffect(other, "SE_Clank", 1f);
								}
								else
								{
									this.ShowEffect(other, "SE_Clank", -1f);
								}
							}
							else if (effectRoll < 30)
							{
								if (damageInfo.back_dis > 0f)
								{
									this.ShowEffect(other, "SE_Crack", 1f);
								}
								else
								{
									this.ShowEffect(other, "SE_Crack", -1f);
								}
							}
						}
					}
				}
				// Both fortress components follow the same rules: they reset special_beAtkEffect
				// and set damage_factor from the attacker's name and armour state. A mortarBomb
				// name returns true before creature.BeAttacked, so the effects above have already
				// played but no damage is applied.
				if (this.creature.MyCreateureType == Creature.CreatureType.Enemy && this.m_monster != null && this.m_monster.m_isBoss)
				{
					if (this.m_monster.transform.name.Contains("Goblin_Fortress"))
					{
						AI_Boss_GoblinFortress fortress = this.m_monster.GetComponent<AI_Boss_GoblinFortress>();
						AI_Boss_GoblinFortress_NewYear fortressNewYear = this.m_monster.GetComponent<AI_Boss_GoblinFortress_NewYear>();
						if (fortress != null)
						{
							this.special_beAtkEffect = "";
							if (parent.name.Contains("mortarBomb"))
							{
								return true;
							}
							if (parent.name.Contains("bomb"))
							{
								this.creature.damage_factor = 1.5f;
							}
							else
							{
								fortress.isAchieveBlasterAchievement = false;
								if (fortress.isArmorBreak)
								{
									this.creature.damage_factor = 1f;
								}
								else
								{
									this.creature.damage_factor = 0.3f;
									this.special_beAtkEffect = "breakShield";
								}
							}
						}
						if (fortressNewYear != null)
						{
							this.special_beAtkEffect = "";
							if (parent.name.Contains("mortarBomb"))
							{
								return true;
							}
							if (parent.name.Contains("bomb"))
							{
								this.creature.damage_factor = 1.5f;
							}
							else
							{
								fortressNewYear.isAchieveBlasterAchievement = false;
								if (fortressNewYear.isArmorBreak)
								{
									this.creature.damage_factor = 1f;
								}
								else
								{
									this.creature.damage_factor = 0.3f;
									this.special_beAtkEffect = "breakShield";
								}
							}
						}
					}
					else if (this.m_monster.transform.name.Equals("GoblinKing") && parent.name.Contains("trap"))
					{
						// For GoblinKing, attackers whose name contains trap are consumed here the
						// same way, without damage.
						return true;
					}
				}
				if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DoubleAttack) && parent.GetComponent<Entity>())
				{
					// Only origin_damage is doubled, and only when the grandparent has an Entity;
					// real_damage is not changed by this step.
					this.attackInfo.origin_damage = attackInfo.origin_damage * 2;
				}
				// The value returned by the creature replaces realDamage and is what the
				// hard-value handling, the RPC and the debuff check use.
				realDamage = this.creature.BeAttacked(this.attackInfo, damageInfo.back_dis, isCanBeAttacked);
				if (isCanBeAttacked)
				{
					Vector3 attackDir = this.GetAttackDir(parent, damageInfo.back_dis);
					this.creature.HardValueHandle(this.attackInfo.hard_value, damageInfo.back_dis, attackDir, damageInfo.fell_dowm_dis, realDamage, damageInfo.fell_down_height);
					// Short keys carry the values applied locally, so other clients can replay the
					// same damage, crit, knockback, fall and effects through RpcBeAttacked.
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("a_d", realDamage);
					dictionary.Add("a_c", this.attackInfo.isCritial);
					dictionary.Add("a_h", this.attackInfo.hard_value);
					dictionary.Add("a_b", damageInfo.back_dis);
					dictionary.Add("a_f_d", damageInfo.fell_dowm_dis);
					dictionary.Add("a_f_h", damageInfo.fell_down_height);
					dictionary.Add("a_f_x", attackDir.x);
					dictionary.Add("a_f_y", attackDir.y);
					dictionary.Add("a_e", damageInfo.attack_effect);
					dictionary.Add("a_e_d", damageInfo.attack_effect_addtion);
					dictionary.Add("b_a", this.creature.IsBeAttacked);
					dictionary.Add("i_a", this.creature.IsAlive);
					string json = Json.Serialize(dictionary);
					this.creature.photonView.RPC("RpcBeAttacked", RpcTarget.Others, new object[]
					{
						json
					});
				}
				else if (attackerView != null)
				{
					Entity attackerEntity = attackerView.GetComponent<Entity>();
					if (attackerEntity != null && (attackerEntity is Hero || attackerEntity is CharacterAnimal || attackerEntity is CharacterDemon) && attackerView.IsMine)
					{
						this.creature.BeAttackedLie(this.attackInfo, damageInfo.back_dis);
					}
				}
				// DontRequireReceiver lets these messages go to objects with no handler without
				// raising an error; the direction argument is 1 or -1 from the knockback sign.
				parent.SendMessage("attackCollided", SendMessageOptions.DontRequireReceiver);
				this.creature.SendMessage("CreatureBeAttacked", (damageInfo.back_dis > 0f) ? 1 : -1, SendMessageOptions.DontRequireReceiver);
				this.creature.SendMessage("CreatureBeAttackedHardValue", damageInfo.hard_value, SendMessageOptions.DontRequireReceiver);
				if (!string.IsNullOrEmpty(damageInfo.attack_effect))
				{
					this.ShowEffect(other, damageInfo.attack_effect, (damageInfo.back_dis > 0f) ? 1 : -1);
				}
				if (!string.IsNullOrEmpty(damageInfo.attack_effect_addtion))
				{
					this.ShowEffect(other, damageInfo.attack_effect_addtion, (damageInfo.back_dis > 0f) ? 1 : -1);
				}
				// Only enemies and HeroBase players get the colour flash; a HeroBase player also
				// reports a DamageTaken event when the manager instance exists.
				if (this.creature.MyCreateureType == Creature.CreatureType.Enemy)
				{
					this.ddSystem.beAttackedColorSys.ctrlBeAttackedColor(this.creature.transform, this.ddSystem.beAttackedColorSys.beAttackedColor, this.ddSystem.beAttackedColorSys.beAttackedColor_duration);
				}
				else if (this.creature.MyCreateureType == Creature.CreatureType.Player && this.creature is HeroBase)
				{
					LudeoManager instance = LudeoManager.Instance;
					if (instance != null)
					{
						instance.ReportPlayerAction(LudeoEvent.DamageTaken);
					}
					this.ddSystem.beAttackedColorSys.ctrlBeAttackedColor(this.creature.transform, this.ddSystem.beAttackedColorSys.beAttackedColor, this.ddSystem.beAttackedColorSys.beAttackedColor_duration);
				}
				if (this.creature.MyCreateureType == Creature.CreatureType.Player)
				{
					// The Hero is looked up through this collider's attached rigidbody, so a
					// player body collider without one throws here.
					Hero hero = base.GetComponent<Collider2D>().attachedRigidbody.GetComponent<Hero>();
					if (hero != null && other.attachedRigidbody != null && other.attachedRigidbody.transform.name.Contains("spider_tumour_grume") && damageInfo.action_name.Equals("attack0") && hero != null)
					{
						hero.becomeCocoon();
					}
					if (hero != null && this.ddSystem.bagMgr.GetBagSystem(hero.NetId).GetTreasureByType(Props.TreasureCategory.IronCaliga) != null)
					{
						// Setting debuff_obj to null on the attacker's DamageInfo skips the debuff
						// step below, and the field stays null on that component afterwards.
						if (other.transform.parent.parent.name.StartsWith("sting"))
						{
							damageInfo.debuff_obj = null;
						}
					}
				}
				// A debuff is only applied to a living target that took more than 0 damage after
				// creature.BeAttacked.
				if (damageInfo.debuff_obj != null && this.creature.IsAlive && realDamage > 0)
				{
					Debuff.DebuffInfo debuff_obj = damageInfo.debuff_obj;
					this.creature.GetDebuff(debuff_obj.debuffType, debuff_obj.damage, debuff_obj.duration_time, debuff_obj.interval, this.attackInfo.attacker);
				}
				return true;
			}
			// Reached when the depth test fails; the trigger callers then park the collider for
			// another try.
			return false;
		}

		/// <summary>
		/// Handles a knocked-down flying Monster sliding into another Monster. It skips the repeat
		/// gate and the network checks, and computes a contact point halfway between the two
		/// collider centres, relative to the target. The target is pushed along
		/// GetAttackDirFromEntity and the flyer is told the side and its own contact offset.
		/// </summary>
		private void BeAttackedByFlyMon(Collider2D other)
		{
			if (!this.creature.IsAlive)
			{
				return;
			}
			if (!(this.creature is Monster))
			{
				return;
			}
			Transform parent = other.transform.parent;
			Monster flyMonster = parent.GetComponent<Monster>();
			if (null == flyMonster)
			{
				return;
			}
			if (flyMonster.IsFellDown && this.IsAttackedByFlyMon(parent, flyMonster.BodySize.z))
			{
				this.ShowEffect(other, "beHit", 1f);
				Vector3 center = other.bounds.center;
				Vector3 bodyCenter = base.GetComponent<BoxCollider2D>().bounds.center;
				Vector3 hitPos = new Vector3((center.x + bodyCenter.x) / 2f, (center.y + bodyCenter.y) / 2f, 0f);
				hitPos -= this.creature.transform.localPosition;
				Vector3 attackDirFromEntity = this.GetAttackDirFromEntity(parent);
				(this.creature as Monster).BeAttackedByFlyingEntity(flyMonster.AttackByWallDamge, attackDirFromEntity, hitPos);
				hitPos = center - parent.localPosition;
				flyMonster.AttackedOther((attackDirFromEntity.x <= 0f) ? -1 : 1, hitPos);
			}
		}

		/// <summary>
		/// Depth test on the y axis, using shadow collider centres when present. The target band is
		/// y ± BodySize.z/2 and the attack band is y ± width/2. Example: target 1.0 with z 0.4
		/// gives 0.8..1.2; attacker 1.5 with width 0.4 gives 1.3..1.7, so there is no overlap; with
		/// width 0.8 it gives 1.1..1.9, which overlaps.
		/// </summary>
		private bool IsAttacked(Transform other, float attackWidth)
		{
			float targetY = this.creature.transform.localPosition.y;
			Transform targetShadow = this.creature.transform.Find("shadow");
			if (targetShadow != null)
			{
				BoxCollider2D targetShadowCollider = targetShadow.GetComponent<BoxCollider2D>();
				if (targetShadowCollider != null)
				{
					targetY = targetShadowCollider.bounds.center.y;
				}
			}
			float halfBodyDepth = this.creature.BodySize.z / 2f;
			float attackerY = other.position.y;
			Transform attackerShadow = other.Find("shadow");
			// Breakable attackers always use their transform y, even when they have a shadow.
			if (attackerShadow != null && other.GetComponent<BreakableEntity>() == null)
			{
				BoxCollider2D attackerShadowCollider = attackerShadow.GetComponent<BoxCollider2D>();
				if (attackerShadowCollider != null)
				{
					attackerY = attackerShadowCollider.bounds.center.y;
				}
			}
			return targetY + halfBodyDepth >= attackerY - attackWidth / 2f && targetY - halfBodyDepth <= attackerY + attackWidth / 2f;
		}

		/// <summary>
		/// Uses the same depth test as IsAttacked, plus a side test with the flyer's right axis
		/// mirrored in x. When the mirrored x is negative, the flyer must be to the right of
		/// target.x - 0.3·BodySize.x, and otherwise to the left of target.x + 0.3·BodySize.x.
		/// </summary>
		private bool IsAttackedByFlyMon(Transform other, float attackWidth)
		{
			Entity flyEntity = other.GetComponent<Entity>();
			Vector3 localPosition = this.creature.transform.localPosition;
			float halfBodyDepth = this.creature.BodySize.z * 0.5f;
			float frontEdgeOffset = this.creature.BodySize.x * 0.3f;
			Vector3 flyPos = flyEntity.transform.localPosition;
			Vector3 right = other.right;
			right.x *= -1f;
			if (localPosition.y + halfBodyDepth < flyPos.y - attackWidth / 2f || localPosition.y - halfBodyDepth > flyPos.y + attackWidth / 2f)
			{
				return false;
			}
			if (right.x < 0f)
			{
				if (flyPos.x <= localPosition.x - frontEdgeOffset)
				{
					return false;
				}
			}
			else if (flyPos.x >= localPosition.x + frontEdgeOffset)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the knockback vector from attacker to target. Angles strictly between 45 and 135
		/// degrees to the attacker's right axis become purely horizontal. Angles in (25, 45] or
		/// [135, 155) become (2.15·dy, dy). A horizontal gap over 0.3·BodySize.x also forces
		/// horizontal. Example: dir (0.3, 0.2), angle ≈33.7, becomes (0.43, 0.2), which normalizes
		/// to about (0.906, 0.421).
		/// </summary>
		private Vector3 GetAttackDir(Transform other, float backDis)
		{
			Vector3 localPosition = this.creature.transform.localPosition;
			Vector3 attackerPos = other.localPosition;
			Vector3 dir = localPosition - attackerPos;
			float angle = Vector3.Angle(dir, other.right);
			if (angle > 45f && angle < 135f)
			{
				dir = new Vector3(1f, 0f, 0f);
			}
			else if (angle > (float)this.fellDownAngle && angle < (float)(180 - this.fellDownAngle))
			{
				dir = new Vector3(2.15f * dir.y, dir.y, 0f);
			}
			else
			{
				dir.z = 0f;
			}
			if (Mathf.Abs(localPosition.x - attackerPos.x) > this.creature.BodySize.x * 0.3f)
			{
				dir = new Vector3(1f, 0f, 0f);
			}
			// Only the x sign follows backDis; the y component keeps its computed sign.
			if (backDis > 0f)
			{
				dir.x = Mathf.Abs(dir.x);
			}
			else
			{
				dir.x = -1f * Mathf.Abs(dir.x);
			}
			return Vector3.Normalize(dir);
		}

		/// <summary>
		/// Same slanting rule as GetAttackDir with the mirrored right axis, but there is no
		/// horizontal band or distance override, and the x sign follows the flyer's facing instead
		/// of a knockback value.
		/// </summary>
		private Vector3 GetAttackDirFromEntity(Transform other)
		{
			Vector3 localPosition = this.creature.transform.localPosition;
			Vector3 otherPos = other.localPosition;
			Vector3 dir = localPosition - otherPos;
			Vector3 right = other.right;
			right.x *= -1f;
			float angle = Vector3.Angle(dir, right);
			if (angle > (float)this.fellDownAngle && angle < (float)(180 - this.fellDownAngle))
			{
				dir = new Vector3(2.15f * dir.y, dir.y, 0f);
			}
			else
			{
				dir.z = 0f;
			}
			if (right.x < 0f)
			{
				dir.x = -1f * Mathf.Abs(dir.x);
			}
			else
			{
				dir.x = Mathf.Abs(dir.x);
			}
			return Vector3.Normalize(dir);
		}

		/// <summary>
		/// Spawns a hit effect near this creature, mirrored when dir is anything other than 1. A
		/// non-empty special_beAtkEffect replaces the name for every target except those named
		/// character; those only swap it when shield-defending with a single-handed melee weapon
		/// and hit from the side opposite their facing.
		/// </summary>
		private void ShowEffect(Collider2D other, string effectName, float dir = 1f)
		{
			if (!this.special_beAtkEffect.Equals(""))
			{
				if (this.creature.transform.name.Contains("character"))
				{
					HeroBase heroBase = this.creature.GetComponent<HeroBase>();
					if (heroBase != null && heroBase.Weapon != null && (heroBase.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE && heroBase.isDefenseByShield) && dir * heroBase.getDir() < 0f)
					{
						effectName = this.special_beAtkEffect;
					}
				}
				else
				{
					effectName = this.special_beAtkEffect;
				}
			}
			// The blood effect is skipped when the attacker's rigidbody carries no Creature.
			if (effectName.Equals("blood_spread_effect") && other.attachedRigidbody != null && other.attachedRigidbody.GetComponent<Creature>() == null)
			{
				return;
			}
			Entity entity = null;
			if (other.attachedRigidbody != null)
			{
				entity = other.attachedRigidbody.GetComponent<Entity>();
			}
			else
			{
				entity = other.transform.parent.parent.GetComponent<Entity>();
			}
			// With no Entity on the attacker's rigidbody or grandparent, no effect is spawned.
			if (entity == null)
			{
				return;
			}
			Vector3 effectPos;
			// Big targets place the effect at the attacker's leading collider edge and 0.02 lower.
			// Others place it 0.15 behind this creature's parent, against the attacker's facing,
			// and 0.1 lower.
			if (this.isBigBoy)
			{
				effectPos = entity.transform.position;
				effectPos.y -= 0.02f;
				effectPos.x = other.bounds.center.x + (float)entity.getDir() * other.bounds.size.x * 0.5f;
			}
			else
			{
				effectPos = Vector3.zero;
				effectPos.x = base.transform.parent.position.x;
				effectPos.x -= (float)entity.getDir() * 0.15f;
				effectPos.y = base.transform.parent.position.y;
				effectPos.y -= 0.1f;
			}
			GameObject effect = this.ddSystem.effectsMgr.getEffectByName(effectName, effectPos, 3);
			if (this.isBigBoy)
			{
				effect.transform.position = effectPos;
				Vector3 childLocalPos = Vector3.zero;
				childLocalPos.y = other.bounds.size.y * 0.6f;
				// Every child except shadow is lifted: here to 0.6 of the attacker collider height
				// in local space, and below to the body collider centre plus a tenth of its
				// height.
				for (int i = 0; i < effect.transform.childCount; i++)
				{
					Transform child = effect.transform.GetChild(i);
					if (!child.name.Equals("shadow"))
					{
						child.localPosition = childLocalPos;
					}
				}
			}
			else
			{
				effect.transform.position = effectPos;
				Vector3 childPos = effectPos;
				childPos.y = this.m_body_collider.bounds.center.y + this.m_body_collider.bounds.size.y / 10f;
				for (int j = 0; j < effect.transform.childCount; j++)
				{
					Transform child = effect.transform.GetChild(j);
					if (!child.name.Equals("shadow"))
					{
						child.position = childPos;
					}
				}
			}
			if (dir == 1f)
			{
				Vector3 localScale = effect.transform.localScale;
				localScale.z = 1f;
				effect.transform.localScale = localScale;
				effect.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
				effect.GetComponent<Entity>().changeDir(1);
				return;
			}
			// Mirroring uses a z scale of -1 together with a 180 degree y rotation, and
			// changeDir(-1) keeps the effect's Entity facing in step.
			Vector3 mirroredScale = effect.transform.localScale;
			mirroredScale.z = -1f;
			effect.transform.localScale = mirroredScale;
			effect.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
			effect.GetComponent<Entity>().changeDir(-1);
		}

		/// <summary>
		/// Repeat gate for BeAttacked. For the same collider, a hit is allowed after 0.25 s. Before
		/// that, a missing DamageInfo blocks it, a null action name allows it, and a repeated
		/// action is blocked unless isEffectMoreThanOnce is set, in which case it must also be 0.1
		/// s old. Example: a 0.08 s repeat is blocked and a 0.12 s repeat is allowed.
		/// </summary>
		private bool checkIsCanEffectMoreThanOnce(Collider2D other)
		{
			if (this.lastAtk_collide == other)
			{
				if (this.lastAtk_timer >= 0.25f)
				{
					return true;
				}
				DamageInfo damageInfo = other.GetComponent<DamageInfo>();
				if (damageInfo == null)
				{
					return false;
				}
				if (damageInfo.action_name == null)
				{
					return true;
				}
				if (damageInfo != null && damageInfo.action_name != null && damageInfo.action_name.Equals(this.lastAtk_actionName) && !damageInfo.isEffectMoreThanOnce)
				{
					return false;
				}
				if (this.lastAtk_timer < 0.1f && damageInfo != null && damageInfo.action_name != null && damageInfo.action_name.Equals(this.lastAtk_actionName))
				{
					return false;
				}
			}
			else
			{
				// A different collider is still blocked within 0.02 s of the last hit for enemies,
				// or 0.05 s for players.
				if (this.lastAtk_timer < 0.02f && this.creature != null && this.creature.MyCreateureType == Creature.CreatureType.Enemy)
				{
					return false;
				}
				if (this.lastAtk_timer < 0.05f && this.creature != null && this.creature.MyCreateureType == Creature.CreatureType.Player)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Switches ShowEffect between placing effects at the attacker's edge and placing them at
		/// this creature's own position.
		/// </summary>
		[HideInInspector]
		public bool isBigBoy;

		/// <summary>
		/// Name of an effect that replaces normal hit effects; the fortress boss handling sets and
		/// clears it.
		/// </summary>
		[HideInInspector]
		public string special_beAtkEffect;

		private Creature creature;

		private Monster m_monster;

		private DDSystem ddSystem;

		/// <summary>
		/// Colliders inside the trigger whose hit was rejected; OnTriggerStay2D retries only these.
		/// </summary>
		private List<Collider2D> other_damage_list;

		private AttackInfo attackInfo;

		private Collider2D lastAtk_collide;

		private string lastAtk_actionName;

		private float lastAtk_timer;

		/// <summary>
		/// Read by ShowEffect for effect height; TriggerAttack looks up the BoxCollider2D afresh
		/// instead.
		/// </summary>
		private BoxCollider2D m_body_collider;

		private bool isCanBeAttacked_forStartDelay;

		/// <summary>
		/// Angle in degrees that bounds the slanted knockback range in both direction helpers.
		/// </summary>
		private int fellDownAngle = 25;
	}
}
