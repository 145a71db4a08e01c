using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using ND;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	public class BodyCollideDetector : MonoBehaviour
	{
		private void Awake()
		{
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.creature = base.transform.parent.GetComponent<Creature>();
			this.other_damage_list = new List<Collider2D>();
			this.m_body_collider = base.GetComponent<BoxCollider2D>();
			if (this.creature != null && this.creature.MyCreateureType == Creature.CreatureType.Enemy)
			{
				this.m_monster = base.transform.parent.GetComponent<Monster>();
			}
		}

		private void Start()
		{
			this.attackInfo = new AttackInfo();
			base.StartCoroutine(this.StartCanBeAttackedDelay());
		}

		private IEnumerator StartCanBeAttackedDelay()
		{
			// New creatures cannot be hit for their first half second.
			yield return new WaitForSeconds(0.5f);
			this.isCanBeAttacked_forStartDelay = true;
			yield break;
		}

		private void Update()
		{
			// The list is only cleared on exit, so a large count means exits were missed.
			if (this.other_damage_list.Count > 100)
			{
				Debug.LogError("BodyCollideDetector:  other_damage_list is too much obj. May be there is a bug!");
			}
			this.lastAtk_timer += Time.deltaTime;
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			// An inactive network view means this copy is not live in the session, so hits are
			// ignored.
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
			Creature.CreatureType myCreateureType = this.creature.MyCreateureType;
			if (myCreateureType == Creature.CreatureType.Enemy)
			{
				if (other.gameObject.CompareTag("mDamage_collider") || other.gameObject.CompareTag("damage_collider"))
				{
					// Colliders that were rejected, for example by the repeat window or depth
					// check, are remembered and checked again each frame while they overlap.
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
			if (!this.isCanBeAttacked_forStartDelay)
			{
				return;
			}
			if (this.other_damage_list.Contains(other))
			{
				this.other_damage_list.Remove(other);
				// Destroyed colliders become null in the list and are cleared here so the list
				// does not grow.
				this.other_damage_list.Remove(null);
			}
		}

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
			// Unless invincibility is ignored, a disabled body collider means the creature cannot
			// be hit.
			if (!ignoreInvincible)
			{
				BoxCollider2D component = base.transform.GetComponent<BoxCollider2D>();
				if (component == null)
				{
					return false;
				}
				if (!component.isActiveAndEnabled)
				{
					return false;
				}
			}
			DamageInfo component2 = attacker.GetComponent<DamageInfo>();
			if (component2 == null)
			{
				return false;
			}
			// Forced attacks mark the DamageInfo so the hit can apply without trigger contact.
			component2.isForceAttack = true;
			Collider2D component3 = attacker.GetComponent<Collider2D>();
			if (component3 == null)
			{
				return false;
			}
			bool result = this.BeAttacked(component3);
			if (this.other_damage_list.Contains(component3))
			{
				this.other_damage_list.Remove(component3);
				this.other_damage_list.Remove(null);
			}
			return result;
		}

		private bool BeAttacked(Collider2D other)
		{
			Entity component = other.transform.parent.parent.GetComponent<Entity>();
			Transform parent = other.transform.parent.parent;
			DamageInfo component2 = other.gameObject.GetComponent<DamageInfo>();
			if (!this.checkIsCanEffectMoreThanOnce(other))
			{
				return false;
			}
			if (component2 == null)
			{
				return true;
			}
			if (this.IsAttacked(parent, component2.damage_width))
			{
				this.lastAtk_actionName = component2.action_name;
				this.lastAtk_collide = other;
				this.lastAtk_timer = 0f;
				float x = other.bounds.extents.x;
				float num = other.bounds.center.x;
				int num2 = 1;
				if (component != null)
				{
					num2 = parent.GetComponent<Entity>().getDir();
				}
				// The hit point is shifted 0.2 units against the attacker's facing, so a collider
				// centred on the target leans toward the attacker's side when the side is decided
				// below.
				num -= 0.2f * (float)num2;
				float x2 = this.creature.transform.localPosition.x;
				float num3 = Mathf.Abs(component2.back_dis);
				if (component2.atk_dir == ActionInfo.AttackDir.Both || component2.atk_dir == ActionInfo.AttackDir.None)
				{
					// If the shifted hit centre lies within the collider's half-width of the
					// target, the target counts as overlapped and knockback follows the attacker's
					// facing; otherwise it pushes away from the hit centre.
					if (Mathf.Abs(num - x2) <= x)
					{
						if (num2 > 0)
						{
							component2.back_dis = num3;
						}
						else
						{
							component2.back_dis = -num3;
						}
					}
					else if (num > x2)
					{
						component2.back_dis = -num3;
					}
					else
					{
						component2.back_dis = num3;
					}
				}
				else if (component2.atk_dir == ActionInfo.AttackDir.Front)
				{
					component2.back_dis = num3 * (float)num2;
				}
				else if (component2.atk_dir == ActionInfo.AttackDir.Back)
				{
					component2.back_dis = num3 * (float)(-(float)num2);
				}
				int num4 = Random.Range(0, 100);
				bool isCritial = false;
				if (num4 < component2.critical)
				{
					isCritial = true;
				}
				int num5 = 0;
				num5 = component2.damage - (int)this.creature.propertiesInspector.defence;
				if (isCritial)
				{
					num5 = (int)((float)num5 * 1.5f);
				}
				// Damage has a floor of a tenth of the raw damage plus one, so high defence never
				// cancels a hit. Example: damage 45, defence 60 gives -15, floored to 45/10+1 = 5,
				// then scaled by damage_factor.
				int num6 = component2.damage / 10 + 1;
				if (num5 < num6)
				{
					num5 = num6;
				}
				num5 = (int)(this.creature.damage_factor * (float)num5);
				this.attackInfo.origin_damage = component2.damage;
				this.attackInfo.hard_value = component2.hard_value;
				this.attackInfo.isCritial = isCritial;
				this.attackInfo.attacker = parent;
				this.attackInfo.injurer = this.creature.transform;
				this.attackInfo.isIgnoreProtect = component2.isIgnoreProtect;
				// Decides whether this client applies the hit for real. Player-type attackers with
				// a ping of 150 or less resolve their own hits; above that the target's owner
				// takes over, and from 500 up only a Hero owner does. Any other attacker is
				// resolved by the target's owner.
				bool isCanBeAttacked = false;
				PhotonView component3 = this.attackInfo.attacker.GetComponent<PhotonView>();
				if (component3 != null)
				{
					Entity component4 = component3.GetComponent<Entity>();
					if (component4 != null && (component4 is Hero || component4 is CharacterAnimal || component4 is CharacterDemon))
					{
						if (component3.IsMine)
						{
							if (component4.SelfPing <= 150)
							{
								isCanBeAttacked = true;
							}
							else if (component4.SelfPing > 150 && component4.SelfPing < 500 && this.creature.IsOwner)
							{
								isCanBeAttacked = true;
							}
						}
						else if (this.creature is Hero && this.creature.IsOwner)
						{
							if (component4.SelfPing > 150)
							{
								isCanBeAttacked = true;
							}
						}
						else if (this.creature.IsOwner && component4.SelfPing > 150 && component4.SelfPing < 500)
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
				// With one player there is nobody to hand the hit to, so it always applies
				// locally.
				if (GameSettingMgr.singleton.player_num == 1)
				{
					isCanBeAttacked = true;
				}
				this.attackInfo.isCanBeAttacked = isCanBeAttacked;
				this.attackInfo.real_damage = num5;
				this.attackInfo.action_name = component2.action_name;
				// The knockback sign chosen above is the only source of the reported attack
				// direction.
				this.attackInfo.attack_dir = ((component2.back_dis > 0f) ? DIR.RIGHT : DIR.LEFT);
				this.attackInfo.isFlyingObj = false;
				// Projectiles and networked extra objects report their owner as attacker so credit
				// and debuffs go to whoever launched them; the collider's grandparent is used only
				// as a fallback.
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
				else if (component2.creature != null)
				{
					this.attackInfo.attacker = component2.creature;
				}
				else
				{
					this.attackInfo.attacker = parent;
				}
				if (other.gameObject.CompareTag("mDamage_collider") || (this.attackInfo.attacker != null && this.attackInfo.attacker.GetComponent<HeroBase>() != null))
				{
					if (this.attackInfo.attacker != null)
					{
						if ((this.attackInfo.attacker.name.Contains("character") || this.attackInfo.attacker.name.Contains("fightingKnightNpc") || this.attackInfo.attacker.name.Contains("soulTreasureHunter")) && !this.attackInfo.attacker.name.Contains("phantom"))
						{
							CharacterAttackSub.GetInstance().CharacterAttack(this.attackInfo);
						}
					}
					if (this.attackInfo.isCritial)
					{
						if (component2.back_dis > 0f)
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
						Hero component5 = other.attachedRigidbody.GetComponent<Hero>();
						if (component5 != null && component5.Weapon != null && (component5.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE || component5.Weapon.category == Equipment.EquipCategory.TWO_HANDED_MELEE || component5.Weapon.category == Equipment.EquipCategory.SPEAR))
						{
							int num7 = Random.Range(0, 100);
							if (num7 < 15)
							{
								if (component2.back_dis > 0f)
								{
									this.ShowEffect(other, "SE_Clank", 1f);
								}
								else
								{
									this.ShowEffect(other, "SE_Clank", -1f);
								}
							}
							else if (num7 < 30)
							{
								if (component2.back_dis > 0f)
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
				if (this.creature.MyCreateureType == Creature.CreatureType.Enemy && this.m_monster != null && this.m_monster.m_isBoss)
				{
					if (this.m_monster.transform.name.Contains("Goblin_Fortress"))
					{
						AI_Boss_GoblinFortress component6 = this.m_monster.GetComponent<AI_Boss_GoblinFortress>();
						AI_Boss_GoblinFortress_NewYear component7 = this.m_monster.GetComponent<AI_Boss_GoblinFortress_NewYear>();
						if (component6 != null)
						{
							// special_beAtkEffect is cleared on every hit against this boss, so
							// the shield effect only shows while the armour is still up.
							this.special_beAtkEffect = "";
							if (parent.name.Contains("mortarBomb"))
							{
								// Returning true without applying damage still counts as handled,
								// so the collider is not queued for repeat checks in the stay
								// callback.
								return true;
							}
							if (parent.name.Contains("bomb"))
							{
								// damage_factor is written here but was already applied to the
								// damage computed above, so it affects the value used on a later
								// hit.
								this.creature.damage_factor = 1.5f;
							}
							else
							{
								component6.isAchieveBlasterAchievement = false;
								if (component6.isArmorBreak)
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
						if (component7 != null)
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
								component7.isAchieveBlasterAchievement = false;
								if (component7.isArmorBreak)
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
						return true;
					}
				}
				if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DoubleAttack) && parent.GetComponent<Entity>())
				{
					this.attackInfo.origin_damage = attackInfo.origin_damage * 2;
				}
				// creature.BeAttacked may change the damage, so its return value replaces the
				// local figure used for hard value, the RPC and the debuff check.
				num5 = this.creature.BeAttacked(this.attackInfo, component2.back_dis, isCanBeAttacked);
				if (isCanBeAttacked)
				{
					Vector3 attackDir = this.GetAttackDir(parent, component2.back_dis);
					this.creature.HardValueHandle(this.attackInfo.hard_value, component2.back_dis, attackDir, component2.fell_dowm_dis, num5, component2.fell_down_height);
					// Short keys keep the RPC payload small; receivers must read the same keys, so
					// rename them on both sides together.
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("a_d", num5);
					dictionary.Add("a_c", this.attackInfo.isCritial);
					dictionary.Add("a_h", this.attackInfo.hard_value);
					dictionary.Add("a_b", component2.back_dis);
					dictionary.Add("a_f_d", component2.fell_dowm_dis);
					dictionary.Add("a_f_h", component2.fell_down_height);
					dictionary.Add("a_f_x", attackDir.x);
					dictionary.Add("a_f_y", attackDir.y);
					dictionary.Add("a_e", component2.attack_effect);
					dictionary.Add("a_e_d", component2.attack_effect_addtion);
					dictionary.Add("b_a", this.creature.IsBeAttacked);
					dictionary.Add("i_a", this.creature.IsAlive);
					string json = Json.Serialize(dictionary);
					this.creature.photonView.RPC("RpcBeAttacked", RpcTarget.Others, new object[]
					{
						json
					});
				}
				else if (component3 != null)
				{
					Entity component8 = component3.GetComponent<Entity>();
					if (component8 != null && (component8 is Hero || component8 is CharacterAnimal || component8 is CharacterDemon) && component3.IsMine)
					{
						this.creature.BeAttackedLie(this.attackInfo, component2.back_dis);
					}
				}
				parent.SendMessage("attackCollided", SendMessageOptions.DontRequireReceiver);
				this.creature.SendMessage("CreatureBeAttacked", (component2.back_dis > 0f) ? 1 : -1, SendMessageOptions.DontRequireReceiver);
				this.creature.SendMessage("CreatureBeAttackedHardValue", component2.hard_value, SendMessageOptions.DontRequireReceiver);
				if (!string.IsNullOrEmpty(component2.attack_effect))
				{
					this.ShowEffect(other, component2.attack_effect, (component2.back_dis > 0f) ? 1 : -1);
				}
				if (!string.IsNullOrEmpty(component2.attack_effect_addtion))
				{
					this.ShowEffect(other, component2.attack_effect_addtion, (component2.back_dis > 0f) ? 1 : -1);
				}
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
					Hero component9 = base.GetComponent<Collider2D>().attachedRigidbody.GetComponent<Hero>();
					if (component9 != null && other.attachedRigidbody != null && other.attachedRigidbody.transform.name.Contains("spider_tumour_grume") && component2.action_name.Equals("attack0") && component9 != null)
					{
						component9.becomeCocoon();
					}
					// A wearer of the IronCaliga treasure ignores the debuff of attacks coming
					// from objects whose names start with "sting".
					if (component9 != null && this.ddSystem.bagMgr.GetBagSystem(component9.NetId).GetTreasureByType(Props.TreasureCategory.IronCaliga) != null)
					{
						if (other.transform.parent.parent.name.StartsWith("sting"))
						{
							component2.debuff_obj = null;
						}
					}
				}
				// A debuff is only applied when the final damage is above zero and the target is
				// still alive.
				if (component2.debuff_obj != null && this.creature.IsAlive && num5 > 0)
				{
					Debuff.DebuffInfo debuff_obj = component2.debuff_obj;
					this.creature.GetDebuff(debuff_obj.debuffType, debuff_obj.damage, debuff_obj.duration_time, debuff_obj.interval, this.attackInfo.attacker);
				}
				return true;
			}
			return false;
		}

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
			Monster component = parent.GetComponent<Monster>();
			if (null == component)
			{
				return;
			}
			if (component.IsFellDown && this.IsAttackedByFlyMon(parent, component.BodySize.z))
			{
				this.ShowEffect(other, "beHit", 1f);
				Vector3 center = other.bounds.center;
				Vector3 center2 = base.GetComponent<BoxCollider2D>().bounds.center;
				Vector3 rhs = new Vector3((center.x + center2.x) / 2f, (center.y + center2.y) / 2f, 0f);
				rhs -= this.creature.transform.localPosition;
				Vector3 attackDirFromEntity = this.GetAttackDirFromEntity(parent);
				(this.creature as Monster).BeAttackedByFlyingEntity(component.AttackByWallDamge, attackDirFromEntity, rhs);
				rhs = center - parent.localPosition;
				component.AttackedOther((int)((attackDirFromEntity.x <= 0f) ? -1 : 1), rhs);
			}
		}

		private bool IsAttacked(Transform other, float attackWidth)
		{
			float num = this.creature.transform.localPosition.y;
			Transform transform = this.creature.transform.Find("shadow");
			if (transform != null)
			{
				BoxCollider2D component = transform.GetComponent<BoxCollider2D>();
				if (component != null)
				{
					num = component.bounds.center.y;
				}
			}
			float num2 = this.creature.BodySize.z / 2f;
			float num3 = other.position.y;
			Transform transform2 = other.Find("shadow");
			// Breakable entities use their transform position instead of the shadow centre.
			if (transform2 != null && other.GetComponent<BreakableEntity>() == null)
			{
				BoxCollider2D component2 = transform2.GetComponent<BoxCollider2D>();
				if (component2 != null)
				{
					num3 = component2.bounds.center.y;
				}
			}
			// Vertical overlap check on the ground plane: the target's body depth, centred on its
			// shadow, must meet the attack band of attackWidth around the attacker's shadow.
			return num + num2 >= num3 - attackWidth / 2f && num - num2 <= num3 + attackWidth / 2f;
		}

		private bool IsAttackedByFlyMon(Transform other, float attackWidth)
		{
			Entity component = other.GetComponent<Entity>();
			Vector3 localPosition = this.creature.transform.localPosition;
			float num = this.creature.BodySize.z * 0.5f;
			float num2 = this.creature.BodySize.x * 0.3f;
			Vector3 localPosition2 = component.transform.localPosition;
			Vector3 right = other.right;
			right.x *= -1f;
			// The flying monster must overlap in depth and must not already have passed the
			// target's front edge, which is 30% of the target's body width.
			if (localPosition.y + num < localPosition2.y - attackWidth / 2f || localPosition.y - num > localPosition2.y + attackWidth / 2f)
			{
				return false;
			}
			if (right.x < 0f)
			{
				if (localPosition2.x <= localPosition.x - num2)
				{
					return false;
				}
			}
			else if (localPosition2.x >= localPosition.x + num2)
			{
				return false;
			}
			return true;
		}

		private Vector3 GetAttackDir(Transform other, float backDis)
		{
			Vector3 localPosition = this.creature.transform.localPosition;
			Vector3 localPosition2 = other.localPosition;
			Vector3 vector = localPosition - localPosition2;
			float num = Vector3.Angle(vector, other.right);
			// Hits roughly perpendicular to the attacker's facing become a flat horizontal push;
			// angles between fellDownAngle and 45 degrees keep an upward part with a fixed x:y
			// ratio of 2.15.
			if (num > 45f && num < 135f)
			{
				vector = new Vector3(1f, 0f, 0f);
			}
			else if (num > (float)this.fellDownAngle && num < (float)(180 - this.fellDownAngle))
			{
				vector = new Vector3(2.15f * vector.y, vector.y, 0f);
			}
			else
			{
				vector.z = 0f;
			}
			// Once the target is more than 30% of its body width away horizontally, the push is
			// always flat.
			if (Mathf.Abs(localPosition.x - localPosition2.x) > this.creature.BodySize.x * 0.3f)
			{
				vector = new Vector3(1f, 0f, 0f);
			}
			// The x sign always follows the knockback side, whatever the geometry gave.
			if (backDis > 0f)
			{
				vector.x = Mathf.Abs(vector.x);
			}
			else
			{
				vector.x = -1f * Mathf.Abs(vector.x);
			}
			return Vector3.Normalize(vector);
		}

		private Vector3 GetAttackDirFromEntity(Transform other)
		{
			Vector3 localPosition = this.creature.transform.localPosition;
			Vector3 localPosition2 = other.localPosition;
			Vector3 vector = localPosition - localPosition2;
			Vector3 right = other.right;
			right.x *= -1f;
			float num = Vector3.Angle(vector, right);
			if (num > (float)this.fellDownAngle && num < (float)(180 - this.fellDownAngle))
			{
				vector = new Vector3(2.15f * vector.y, vector.y, 0f);
			}
			else
			{
				vector.z = 0f;
			}
			if (right.x < 0f)
			{
				vector.x = -1f * Mathf.Abs(vector.x);
			}
			else
			{
				vector.x = Mathf.Abs(vector.x);
			}
			return Vector3.Normalize(vector);
		}

		private void ShowEffect(Collider2D other, string effectName, float dir = 1f)
		{
			// An override effect replaces the requested one. On characters it only does so when
			// they block with a one-handed melee weapon and shield and the hit comes from the
			// front.
			if (!this.special_beAtkEffect.Equals(""))
			{
				if (this.creature.transform.name.Contains("character"))
				{
					HeroBase component = this.creature.GetComponent<HeroBase>();
					if (component != null && component.Weapon != null && (component.Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE && component.isDefenseByShield) && dir * component.getDir() < 0f)
					{
						effectName = this.special_beAtkEffect;
					}
				}
				else
				{
					effectName = this.special_beAtkEffect;
				}
			}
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
			if (entity == null)
			{
				return;
			}
			Vector3 vector;
			// Big targets place the effect at the attacker's collider edge. Others place it just
			// in front of this body, about a tenth of its height above the centre.
			if (this.isBigBoy)
			{
				vector = entity.transform.position;
				vector.y -= 0.02f;
				vector.x = other.bounds.center.x + (float)entity.getDir() * other.bounds.size.x * 0.5f;
			}
			else
			{
				vector = Vector3.zero;
				vector.x = base.transform.parent.position.x;
				vector.x -= (float)entity.getDir() * 0.15f;
				vector.y = base.transform.parent.position.y;
				vector.y -= 0.1f;
			}
			GameObject effectByName = this.ddSystem.effectsMgr.getEffectByName(effectName, vector, 3);
			if (this.isBigBoy)
			{
				effectByName.transform.position = vector;
				Vector3 zero = Vector3.zero;
				zero.y = other.bounds.size.y * 0.6f;
				for (int i = 0; i < effectByName.transform.childCount; i++)
				{
					Transform child = effectByName.transform.GetChild(i);
					if (!child.name.Equals("shadow"))
					{
						child.localPosition = zero;
					}
				}
			}
			else
			{
				effectByName.transform.position = vector;
				Vector3 position = vector;
				position.y = this.m_body_collider.bounds.center.y + this.m_body_collider.bounds.size.y / 10f;
				for (int j = 0; j < effectByName.transform.childCount; j++)
				{
					Transform child2 = effectByName.transform.GetChild(j);
					if (!child2.name.Equals("shadow"))
					{
						child2.position = position;
					}
				}
			}
			// Facing left mirrors the effect by a 180 degree y rotation and negative z scale, and
			// tells its Entity the new direction.
			if (dir == 1f)
			{
				Vector3 localScale = effectByName.transform.localScale;
				localScale.z = 1f;
				effectByName.transform.localScale = localScale;
				Quaternion localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
				effectByName.transform.localRotation = localRotation;
				effectByName.GetComponent<Entity>().changeDir(1);
				return;
			}
			Vector3 localScale2 = effectByName.transform.localScale;
			localScale2.z = -1f;
			effectByName.transform.localScale = localScale2;
			Quaternion localRotation2 = Quaternion.Euler(new Vector3(0f, 180f, 0f));
			effectByName.transform.localRotation = localRotation2;
			effectByName.GetComponent<Entity>().changeDir(-1);
		}

		private bool checkIsCanEffectMoreThanOnce(Collider2D other)
		{
			// Guards against one collider landing many hits. The same collider hits again only
			// after 0.25 s, or sooner only if the action changed or it allows multiple effects and
			// at least 0.1 s has passed.
			if (this.lastAtk_collide == other)
			{
				if (this.lastAtk_timer >= 0.25f)
				{
					return true;
				}
				DamageInfo component = other.GetComponent<DamageInfo>();
				if (component == null)
				{
					return false;
				}
				if (component.action_name == null)
				{
					return true;
				}
				if (component != null && component.action_name != null && component.action_name.Equals(this.lastAtk_actionName) && !component.isEffectMoreThanOnce)
				{
					return false;
				}
				if (this.lastAtk_timer < 0.1f && component != null && component.action_name != null && component.action_name.Equals(this.lastAtk_actionName))
				{
					return false;
				}
			}
			else
			{
				// A different collider is still blocked for a short window after any hit: 0.02 s
				// for enemies and 0.05 s for players.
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

		[HideInInspector]
		public bool isBigBoy;

		[HideInInspector]
		public string special_beAtkEffect;

		private Creature creature;

		private Monster m_monster;

		private DDSystem ddSystem;

		private List<Collider2D> other_damage_list;

		private AttackInfo attackInfo;

		private Collider2D lastAtk_collide;

		private string lastAtk_actionName;

		private float lastAtk_timer;

		private BoxCollider2D m_body_collider;

		private bool isCanBeAttacked_forStartDelay;

		private int fellDownAngle = 25;
	}
}
