/*
 * Applies a timed status effect to a Creature, and defines DebuffInfo, which records and saves one
 * effect's type, damage, duration and interval. The component expects its Creature on its
 * grandparent transform. Update keeps calling init until that hierarchy exists, then counts a
 * duration timer and an interval timer. It calls the virtual takeEffect on each interval and once
 * more at expiry, then calls debuffOver. Subclasses set debuff_type in Awake and override init,
 * takeEffect and debuffOver to apply and undo their effect. The isOver, needInit and canReuse
 * flags, with reuseDebuff and setCanReuse, let one component be ended and started again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using ND;
using DrareRix;

namespace Solvenex
{
	public class Debuff : MonoBehaviour
	{
		/// <summary>
		/// debuff类型
		/// </summary>
		public enum DebuffType
		{
			Burned,
			Freezing,
			Poisoned,
			Electrical,
			None,
			Confused,
			Slippery,
			Frozen,
			Bleeding,
			Petrochemical
		}

		[System.Flags]
		/// <summary>
		/// debuff类型
		/// </summary>
		public enum DebuffTypeFlag
		{
			Burned = 1,
			Freezing = 2,
			Poisoned = 4,
			Electrical = 8,
			None = 16,
			Confused = 32,
			Slippery = 64,
			Frozen = 128,
			Bleeding = 256,
			Petrochemical = 512,
		}

		/// <summary>
		/// Maps by name, not by value, because the two enums are numbered differently: Poisoned is
		/// 2 in DebuffType but 4 in DebuffTypeFlag, and None maps to 16, not 0. A value with no
		/// matching name, such as an out-of-range cast whose ToString is a number, gives 0.
		/// </summary>
		public static DebuffTypeFlag ParseFlag(DebuffType debuffType)
		{
			if (System.Enum.IsDefined(typeof(DebuffTypeFlag), debuffType.ToString()))
			{
				return (DebuffTypeFlag)System.Enum.Parse(typeof(DebuffTypeFlag), debuffType.ToString());
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// debuff数据
		/// 不使用类
		/// </summary>
		public class DebuffInfo : ND.IStateSaveable
		{
			public DebuffType debuffType;
			public int damage;
			public float duration_time;
			public float interval;

			/// <param name="duration"> 持续时间 </param>
			/// <param name="interval"> 伤害间隔 </param>
			/// <param name="damage"> 伤害 </param>
			public static DebuffInfo GetDebuffInfoByType(DebuffType debuffType, int damage, float duration = -1f, float interval = -1f)
			{
				// -1 means "use this type's default". Burned with both left at -1 gets a 4 s
				// duration and a 0.8 s interval, while Burned with duration 2 keeps 2 s and 0.8 s.
				// DebuffType.None has no case, so it returns null.
				DebuffInfo info = null;
				switch (debuffType)
				{
					case DebuffType.Burned:
						info = getBurnedInstance(damage, duration == -1f ? 4f : duration, interval == -1f ? 0.8f : interval);
						break;
					case DebuffType.Electrical:
						info = getElectricalInstance(damage, duration == -1f ? 3f : duration, interval == -1f ? 0.2f : interval);
						break;
					case DebuffType.Freezing:
						info = getFreezingInstance(damage, duration == -1f ? 5f : duration, interval == -1f ? 2f : interval);
						break;
					case DebuffType.Poisoned:
						info = getPoisonedInstance(damage, duration == -1f ? 5f : duration, interval == -1f ? 1f : interval);
						break;
					case DebuffType.Confused:
						info = getConfusedInstance(damage, duration == -1f ? 5f : duration, interval == -1f ? 1f : interval);
						break;
					case DebuffType.Slippery:
						info = getSlipperyInstance(damage, duration == -1f ? 8f : duration, interval == -1f ? 1f : interval);
						break;
					case DebuffType.Frozen:
						info = getFrozenInstance(damage, duration == -1f ? 4f : duration, interval == -1f ? 1f : interval);
						break;
					case DebuffType.Bleeding:
						info = getBleedingInstance(damage, duration == -1f ? 6f : duration, interval == -1f ? 0.8f : interval);
						break;
					case DebuffType.Petrochemical:
						info = getPetrochemicalInstance(damage, duration == -1f ? 7f : duration, interval == -1f ? 1f : interval);
						break;
				}
				return info;
			}

			private static DebuffInfo getBurnedInstance(int damage, float duration = 4f, float interval = 0.8f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Burned,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getElectricalInstance(int damage, float duration = 3f, float interval = 0.2f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Electrical,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getFreezingInstance(int damage, float duration = 5f, float interval = 2f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Freezing,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getPoisonedInstance(int damage, float duration = 5f, float interval = 1f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Poisoned,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getConfusedInstance(int damage, float duration = 5f, float interval = 1f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Confused,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getSlipperyInstance(int damage, float duration = 8f, float interval = 1f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Slippery,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getFrozenInstance(int damage, float duration = 4f, float interval = 1f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Frozen,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getBleedingInstance(int damage, float duration = 6f, float interval = 0.8f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Bleeding,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			private static DebuffInfo getPetrochemicalInstance(int damage, float duration = 7f, float interval = 1f)
			{
				return new DebuffInfo
				{
					debuffType = DebuffType.Petrochemical,
					damage = damage,
					duration_time = duration,
					interval = interval
				};
			}

			/// <summary>
			/// RestoreState must read these same four keys, so renaming one here stops saved states
			/// from loading.
			/// </summary>
			public void SetSaveState(TorritroStateObject saveDict)
			{
				saveDict.SetAttribute("debuffinfo.debuffType", (int)debuffType);
				saveDict.SetAttribute("damageinfo.damage", damage);
				saveDict.SetAttribute("damageinfo.duration_time", duration_time);
				saveDict.SetAttribute("damageinfo.interval", interval);
			}

			public void PreRestoreState(TorritroStateObjectRestore saveDict)
			{
				// nothing
			}

			/// <summary>
			/// The stored int is cast straight back to DebuffType, so reordering the enum members
			/// would change what older saves restore to.
			/// </summary>
			public void RestoreState(TorritroStateObjectRestore saveDict)
			{
				int typeValue;
				saveDict.TryGetAttribute("debuffinfo.debuffType", out typeValue);
				debuffType = (DebuffType)typeValue;
				saveDict.TryGetAttribute("damageinfo.damage", out damage);
				saveDict.TryGetAttribute("damageinfo.duration_time", out duration_time);
				saveDict.TryGetAttribute("damageinfo.interval", out interval);
			}

			public GameObject GetRootObject()
			{
				return null;
			}

			public string GetKey()
			{
				return null;
			}
		}

		/// <summary>
		/// debuff释放效果的间隔时间
		/// </summary>
		public float takeEffect_interval = 0.5f;
		/// <summary>
		/// debuff持续时间，若大于0则自动添加debuff，如果单纯的debuff则在自己同类型的球的子物体上添加一个debuff组件，并设置这个持续时间
		/// </summary>
		public float duration_time = 5f;
		/// <summary>
		/// debuff伤害数值
		/// </summary>
		public int damage_value = 0;
		/// <summary>
		/// debuff类型
		/// </summary>
		public DebuffType debuff_type { get; protected set; }

		[System.NonSerialized]
		public Transform attacker;
		protected DDSystem ddSystem;
		protected Creature creature;
		protected Transform noumenon;
		protected DamageInfo damageInfo;

		/// <summary>
		/// 持续时间计时器，超过持续时间就会变isOver
		/// </summary>
		protected float duration_timer;
		/// <summary>
		/// Counts up to takeEffect_interval and is reset to 0 after each effect.
		/// </summary>
		protected float takeEffect_timer;
		[System.NonSerialized]
		public bool isOver;
		[System.NonSerialized]
		public bool canReuse;
		[System.NonSerialized]
		public float canReuse_timer;
		/// <summary>
		/// While this is true, Update keeps calling init. Init clears it once a parent and
		/// grandparent exist, and reuseDebuff sets it again to restart the debuff.
		/// </summary>
		protected bool needInit = true;
		public bool NeedInit { get { return needInit; } }
		private int m_debuffCounter;
		/// <summary>
		/// Zero or negative assignments store 0, so setting -3 leaves the counter at 0.
		/// </summary>
		public int DebuffCounter { get { return m_debuffCounter; }
			set
			{
				if(value <= 0)
				{
					m_debuffCounter = 0;
					return;
				}
				m_debuffCounter = value;
			}
		}

		protected DebuffInfo debuffInfo;

		protected virtual void Start()
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
		}

		protected virtual void Update()
		{
			// The check is on needInit, not on init's return value. So DebufferTrigger also runs
			// when init cleared needInit but returned false, for example when the creature is
			// immune and only a delayed single hit is scheduled.
			if (needInit)
			{
				init();
				if (!needInit)
				{
					DebufferTrigger();
				}
			}
			else
			{
				if (debuffInfo != null && creature != null)
				{
					// A dead creature has its timer pushed to the full duration. Any positive
					// frame time then exceeds it, so the debuff expires this frame after one last
					// takeEffect.
					if (!creature.IsAlive)
					{
						duration_timer = debuffInfo.duration_time;
					}
					if (!isOver)
					{
						duration_timer += Time.deltaTime;
						// Expiry applies one last effect before ending; the interval tick below
						// does not run on that frame.
						if (duration_timer > debuffInfo.duration_time)
						{
							takeEffect();
							debuffOver();
							return;
						}
						takeEffect_timer += Time.deltaTime;
						// Uses the component's takeEffect_interval, not debuffInfo.interval.
						if (takeEffect_timer >= takeEffect_interval)
						{
							takeEffect_timer = 0f;
							takeEffect();
						}
					}
				}
				else
				{
					// A missing info or creature ends the debuff; setCanReuse and debuffOver both
					// clear the creature. Once isOver is set, debuffOver only stops particles
					// again.
					debuffOver();
				}
			}
		}

		/// <summary>
		/// debuff持续时间，重置持续时间
		/// </summary>
		/// <param name="duration"></param>
		public void ResetDuration(float duration)
		{
			// If init has not run yet, debuffInfo is built from the current fields before the new
			// length is written. The interval timer is left untouched.
			duration_timer = 0f;
			if (debuffInfo == null)
			{
				debuffInfo = new DebuffInfo();
				debuffInfo.debuffType = debuff_type;
				debuffInfo.damage = damage_value;
				debuffInfo.interval = takeEffect_interval;
			}
			debuffInfo.duration_time = duration;
			duration_time = duration;
		}

		/// <summary>
		/// 重使用
		/// </summary>
		public void reuseDebuff()
		{
			// The next Update runs init again, which resets both timers and reattaches to the
			// grandparent's Creature.
			needInit = true;
			canReuse = false;
			isOver = false;
			canReuse_timer = 0;
		}

		/// <summary>
		/// 一段缓冲后进入实体 初始化init
		/// </summary>
		protected virtual bool init()
		{

			// Creature is cleared first so a failed parent check leaves no stale target. Returning
			// with needInit still true makes Update retry next frame.
			creature = null;
			if (transform.parent == null)
			{
				return false;
			}
			if (!(transform.parent.parent != null))
			{
				return false;
			}
			needInit = false;
			creature = transform.parent.parent.GetComponent<Creature>();
			noumenon = transform.parent.Find("noumenon");
			damageInfo = transform.Find("damageObject").GetComponent<DamageInfo>();
			damageInfo.fell_dowm_dis = 1f;

			canReuse = false;
			isOver = false;
			duration_timer = 0f;
			// The first effect comes after the remaining 38.2% of the interval; with 0.5 s that is
			// about 0.19 s after init.
			takeEffect_timer = takeEffect_interval * 0.618f;
			canReuse_timer = 0f;

			debuffInfo = new DebuffInfo();
			debuffInfo.debuffType = debuff_type;
			debuffInfo.damage = damage_value;
			debuffInfo.duration_time = duration_time;
			debuffInfo.interval = takeEffect_interval;

			// Past this point needInit is already false, so these failures are not retried. With
			// no Creature, Update ends the debuff next frame.
			if (creature == null)
			{
				return false;
			}
			else if (!creature.IsDebuffTakeEffect(debuff_type))
			{
				// you have no this debuff
				StartCoroutine(CastOnceDamageDelay());
				return false;
			}

			// The owning client tells the other clients to apply the same debuff, with its damage,
			// duration and interval. A non-owner instead asks all clients, itself included, to
			// check whether the owner already has it. Only ScareCrow, HeroBase and Monster are
			// handled, tested in that order, so other Creature types send nothing.
			if (creature.IsOwner)
			{
				if (creature is ScareCrow)
				{
					((ScareCrow)creature).photonView.RPC("RpcOtherGetDebuff", RpcTarget.Others, new object[] { debuff_type, damage_value, duration_time, takeEffect_interval });
				}
				else if (creature is HeroBase)
				{
					((HeroBase)creature).photonView.RPC("RpcOtherGetDebuff", RpcTarget.Others, new object[] { debuff_type, damage_value, duration_time, takeEffect_interval });
				}
				else if (creature is Monster)
				{
					((Monster)creature).photonView.RPC("RpcOtherGetDebuff", RpcTarget.Others, new object[] { debuff_type, damage_value, duration_time, takeEffect_interval });
				}
			}
			else
			{
				if (creature is ScareCrow)
				{
					((ScareCrow)creature).photonView.RPC("RpcCheckOwnerIsHadDebuff", RpcTarget.All, new object[] { debuff_type });
				}
				else if (creature is HeroBase)
				{
					((HeroBase)creature).photonView.RPC("RpcCheckOwnerIsHadDebuff", RpcTarget.All, new object[] { debuff_type });
				}
				else if (creature is Monster)
				{
					((Monster)creature).photonView.RPC("RpcCheckOwnerIsHadDebuff", RpcTarget.All, new object[] { debuff_type });
				}
			}
			return true;
		}

		IEnumerator CastOnceDamageDelay()
		{
			yield return new WaitForEndOfFrame();
			// 等待整个ownerTransfer结束之后再执行
			yield return new WaitForEndOfFrame();
			if (creature != null)
			{
				// The hit lands only if damage plus defence stays below current HP. With damage 10
				// and defence 5, a creature at 20 HP is hit (15 < 20) but one at 15 HP is not. The
				// debuff ends in either case.
				if(damage_value + creature.propertiesInspector.defence < creature.propertiesInspector.CurrentHp)
				{
					creature.BeAttackedByDebuff(damage_value, debuff_type, attacker);
					creature.HardValueHandle(0, 0f, new Vector3(-creature.getDir(), 0, 0), 0.2f, 10, 0.8f);
				}
			}
			debuffOver();
		}

		public virtual void PreInit()
		{
		}

		public void DebufferTrigger()
		{
			if (creature != null)
			{
				creature.DebuffTrigger(this);
			}
		}

		public void ResetTimer()
		{
			duration_timer = 0f;
			canReuse = false;
			isOver = false;
		}

		/// <summary>
		/// Particles are stopped before the guards, so repeat calls still stop them. The state
		/// reset below runs once per activation and not before init has attached. Overrides undo
		/// their creature changes before calling this, because it sets creature to null.
		/// </summary>
		public virtual void debuffOver()
		{
			Transform debuff_transform = transform.Find("debuff_effect");
			if (debuff_transform != null)
			{
				var ps_list = debuff_transform.GetComponentsInChildren<ParticleSystem>();
				foreach (var item in ps_list)
				{
					item.Stop();
				}
			}
			if (isOver)
			{
				return;
			}
			if (needInit)
			{
				return;
			}
			isOver = true;
			needInit = false;
			creature = null;
			canReuse_timer = 0f;
			m_debuffCounter = 0;
		}

		/// <summary>
		/// 释放debuff伤害，具体实现写在子类
		/// </summary>
		public virtual void takeEffect()
		{
		}

		/// <summary>
		/// 设置复用
		/// </summary>
		public virtual void setCanReuse()
		{
			// Drops the creature, so if the debuff is still running, the next Update ends it
			// through debuffOver.
			canReuse = true;
			creature = null;
			canReuse_timer = 0f;
		}

		private void OnDestroy()
		{
			// Only a debuff that is still running gets debuffOver here, which lets the overrides
			// undo their effects on destruction.
			if (!canReuse && !needInit && !isOver)
			{
				debuffOver();
			}
		}

		/// <summary>
		/// 获得DebuffInfo
		/// </summary>
		/// <returns></returns>
		public DebuffInfo getInfo()
		{
			return debuffInfo;
		}
	}
}
