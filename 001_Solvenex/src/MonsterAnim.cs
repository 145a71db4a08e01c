/*
 * Drives a monster's Animator on base layer 0 and keeps its animation state in step across the
 * network through the shared animator_cur_state hash on MonsterStatePun. Start caches the
 * full-path hashes that every state check compares against. Action methods such as move or attack0
 * check the current state and cross-fade into the next one. On the owner they also publish the new
 * hash and arm a short timer so Update does not overwrite it at once. Otherwise the owner's Update
 * publishes the animator's current or next state, while non-owners cross-fade toward the published
 * one. Saving and restoring the playing state and parameters runs through IStateSaveable,
 * registered with LudeoManager while the component is enabled.
 */
using ND;
using DrareRix;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	//怪物的动画控制
	public class MonsterAnim : MonoBehaviour, IStateSaveable
	{
		/// <summary>
		/// Fetched in Awake; ChangeStateClip fetches it again if it is still null.
		/// </summary>
		[System.NonSerialized]
		public Animator animator;

		/// <summary>
		/// The Monster on the same GameObject; it supplies ownership, life and fall-down flags,
		/// DoAttack and the synced entity_state.
		/// </summary>
		protected Monster monster;

		/// <summary>
		/// Layer-0 state cached by UpdateCurrentStateInfo; most queries refresh it first, but
		/// isBorning and IsBeAttacked read whatever was cached last.
		/// </summary>
		[System.NonSerialized]
		public AnimatorStateInfo cur_stateInfo;

		/// <summary>
		/// While positive, the owner's Update skips publishing its own state. Each owner-side
		/// transition sets it to 0.01 s. At 60 fps one Update subtracts about 0.0167 and leaves
		/// about -0.0067, so the next Update publishes again and the hash written by the action
		/// method survives at least one Update.
		/// </summary>
		private float canSetSyncState_timer;
		private const float canSetSyncState_trigger = 0.01f;

		private bool clientFelldown_flag;

		/// <summary>
		/// Full-path hashes of layer-0 states, filled in Start; until Start runs they are all 0, so
		/// earlier state checks compare against 0.
		/// </summary>
		private int hash_idle;
		private int hash_move;
		private int hash_run;
		protected int hash_attack0;
		private int hash_attack1;
		private int hash_attack2;
		private int hash_attack3;
		private int hash_dashAttack;

		private int hash_skill;

		private int hash_skillA;

		private int hash_skillB;

		private int hash_skillC;

		private int hash_beAttackedA;

		private int hash_beAttackedB;

		private int hash_felldown;
		private int hash_die;
		public readonly string str_die = "die";
		private int hash_moveback;
		private int hash_born;

		/// <summary>
		/// Overrides need to call base, or animator and monster stay unset and every other method
		/// fails on them.
		/// </summary>
		protected virtual void Awake()
		{
			animator = this.GetComponent<Animator>();
			monster = this.GetComponent<Monster>();
		}

		private void OnEnable()
		{
			// The null-conditional call skips registration when no LudeoManager instance exists;
			// together with OnDisable it keeps the component registered only while enabled.
			LudeoManager.Instance?.RegisterStateSaveable(this);
		}

		private void OnDisable()
		{
			LudeoManager.Instance?.DeregisterStateSaveable(this);
		}

		// Use this for initialization
		protected virtual void Start()
		{
			// Names carry the 'Base Layer.' prefix because fullPathHash is compared against the
			// layer-qualified path; the knock-down state is stored in hash_felldown and the
			// backward move in hash_moveback.
			hash_idle = Animator.StringToHash("Base Layer.idle");
			hash_move = Animator.StringToHash("Base Layer.move");
			hash_run = Animator.StringToHash("Base Layer.run");
			hash_attack0 = Animator.StringToHash("Base Layer.attack0");
			hash_attack1 = Animator.StringToHash("Base Layer.attack1");
			hash_attack2 = Animator.StringToHash("Base Layer.attack2");
			hash_attack3 = Animator.StringToHash("Base Layer.attack3");
			hash_dashAttack = Animator.StringToHash("Base Layer.dashAttack");
			hash_skill = Animator.StringToHash("Base Layer.skill");
			hash_skillA = Animator.StringToHash("Base Layer.skillA");
			hash_skillB = Animator.StringToHash("Base Layer.skillB");
			hash_skillC = Animator.StringToHash("Base Layer.skillC");
			hash_beAttackedA = Animator.StringToHash("Base Layer.beAttackedA");
			hash_beAttackedB = Animator.StringToHash("Base Layer.beAttackedB");
			hash_felldown = Animator.StringToHash("Base Layer.beKnockedDown");
            hash_die = Animator.StringToHash("Base Layer.die");
			hash_moveback = Animator.StringToHash("Base Layer.move_backward");
			hash_born = Animator.StringToHash("Base Layer.born");
		}

		// Update is called once per frame
		void Update()
		{
			// Chapter entities get no per-frame cache refresh and no network sync here.
			if (monster.IsChapterEntity)
			{
				return;
			}
			this.UpdateCurrentStateInfo();

			// Dead non-boss monsters stop syncing after this refresh; bosses keep syncing, into
			// and through die.
			if(!monster.IsAlive && !monster.m_isBoss)
			return;


			// Sync runs only while the network view is active; MonsterStatePun holds the hash
			// shared between the owner and other clients.
			if (monster.photonView.isActived)
			{
				MonsterStatePun monsterStatePun = monster.entity_state as MonsterStatePun;
				// Non-owner: waits until no transition is running, then cross-fades over 0.1 s
				// toward the published hash. It does not fade if the current or next state already
				// matches, the current state is a hit, knock-down or death state, the next state
				// is knock-down or death, or the published state is a hit, knock-down or death
				// state.
				if (!monster.IsOwner)
				{
					if (!animator.IsInTransition(0))
					{
						AnimatorStateInfo nextAniInfo = animator.GetNextAnimatorStateInfo(0);
						if (cur_stateInfo.fullPathHash != monsterStatePun.animator_cur_state &&
							nextAniInfo.fullPathHash != monsterStatePun.animator_cur_state &&
							cur_stateInfo.fullPathHash != hash_felldown &&
							cur_stateInfo.fullPathHash != hash_die &&
							cur_stateInfo.fullPathHash != hash_beAttackedA &&
							cur_stateInfo.fullPathHash != hash_beAttackedB &&
							nextAniInfo.fullPathHash != hash_felldown &&
							nextAniInfo.fullPathHash != hash_die &&
							monsterStatePun.animator_cur_state != hash_felldown &&
							monsterStatePun.animator_cur_state != hash_beAttackedA &&
							monsterStatePun.animator_cur_state != hash_beAttackedB &&
							monsterStatePun.animator_cur_state != hash_die)
							{
							animator.CrossFade(monsterStatePun.animator_cur_state, 0.1f);
						}
					}
				}
				else
				{
					// Owner: a pending timer means an action method just wrote the hash, so this
					// frame only counts the timer down.
					if (canSetSyncState_timer > 0)
					{
						canSetSyncState_timer -= Time.deltaTime;
						return;
					}
					// During a transition the destination is published instead of the fading
					// source, so other clients head for the same state before it is reached; idle
					// fading into attack0 publishes attack0's hash.
					if (animator.IsInTransition(0))
					{
						var nextStateInfo = animator.GetNextAnimatorStateInfo(0);
						if (monsterStatePun.animator_cur_state != nextStateInfo.fullPathHash)
						{
							monsterStatePun.animator_cur_state = nextStateInfo.fullPathHash;
						}
					}
					else if (monsterStatePun.animator_cur_state != cur_stateInfo.fullPathHash)
					{
						monsterStatePun.animator_cur_state = cur_stateInfo.fullPathHash;
					}
				}
			}
		}

		/// <summary>
		/// Called on non-owners when the synced state changes. It uses a shorter 0.03 s fade than
		/// the 0.1 s in Update, and like Update it never fades out of, or into, hit, knock-down or
		/// death states.
		/// </summary>
		public void CurStateChangedOnOther()
		{
			if (monster.IsOwner)
				return;
			
			var stateRpc = monster.entity_state as MonsterStatePun;
			if (!animator.IsInTransition(0))
			{
				// Reads the animator directly instead of cur_stateInfo, so the check does not
				// depend on when the cache was last refreshed; unlike Update it does not look at
				// the next state.
				int curHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
				if (curHash != stateRpc.animator_cur_state &&
					curHash != hash_felldown && curHash != hash_die &&
					curHash != hash_beAttackedA && curHash != hash_beAttackedB &&
					stateRpc.animator_cur_state != hash_felldown &&
					stateRpc.animator_cur_state != hash_beAttackedA &&
					stateRpc.animator_cur_state != hash_beAttackedB &&
					stateRpc.animator_cur_state != hash_die)
				{
					animator.CrossFade(stateRpc.animator_cur_state, 0.03f);
				}
			}
		}

		/// <summary>
		/// Every query and action below refreshes the cache through here before comparing hashes.
		/// </summary>
		protected void UpdateCurrentStateInfo()
		{
			cur_stateInfo = animator.GetCurrentAnimatorStateInfo(0);
		}

		public virtual void idle()
		{
			UpdateCurrentStateInfo();

			// Only move or run fade to idle; any other state, or a running transition, leaves the
			// animator alone.
			if (animator.IsInTransition(0))
				return;

			if (cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
			{
				animator.CrossFade("idle", 0.1f);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_idle;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
		} 

		//Imp怪的被击退对象时，可以截断攻击和其他吃逆动作，并强制进入idle状态过渡。
		public virtual void ForceToIdle(float transitionDuration)
		{
			// Cross-fades regardless of the current state or any running transition, using the
			// caller's duration, and the owner publishes idle like idle() does.
			UpdateCurrentStateInfo();
				animator.CrossFade("idle", transitionDuration);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_idle;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			
		}

		public bool IsIdle()
		{
			UpdateCurrentStateInfo();
			// Any transition counts as not idle, even one fading into idle.
			if (animator.IsInTransition(0))
			{
				return false;
			}

			if (cur_stateInfo.fullPathHash == hash_idle)
			{
				return true;
			}
			return false;
		}

		public void SyncToIdle()
		{
			UpdateCurrentStateInfo();
			
			if (animator.IsInTransition(0))
				return;

			if (cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
			{
				// Publishes nothing: it snaps to idle with Play and no fade when the local
				// animator is still moving or running but the synced state is neither, e.g. local
				// run while the published hash is idle or attack0.
				if ((monster.entity_state as CreatureStatePun).animator_cur_state != hash_move &&
					(monster.entity_state as CreatureStatePun).animator_cur_state != hash_run)
				{
					animator.Play("idle", 0);
				}
			}
		}

		public virtual bool move()
		{
			// Returns true only once move is current. From idle it starts a 0.1 s fade and returns
			// false, calls during the fade return false at the transition check, and the first
			// call after the fade completes returns true.
			UpdateCurrentStateInfo();
			if (animator.IsInTransition(0))
			{
				return false;
			}
			// A fallen monster never starts moving.
			if (monster.IsFellDown)
				return false;

			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_run)
			{
				animator.CrossFade("move", 0.1f);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_move;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
			if (cur_stateInfo.fullPathHash == hash_move)
			{
				return true;
			}

			return false;
		}


		public virtual void SyncToMove()
		{
			// Counterpart of move for the synced side: it fades only from idle and publishes
			// nothing.
			UpdateCurrentStateInfo();
			if (animator.IsInTransition(0))
			{
				return;
			}
			if(monster.IsFellDown)
				return;

			if (cur_stateInfo.fullPathHash == hash_idle)
			{
				animator.CrossFade("move", 0.1f);
			}
		}

		public virtual bool run()
		{
			// Same pattern as move: idle or move fade to run, and true comes back only once run is
			// the current state.
			UpdateCurrentStateInfo();
			if (animator.IsInTransition(0))
			{
				return false;
			}
			if(monster.IsFellDown)
				return false;
	
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move)
			{
				animator.CrossFade("run", 0.1f);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_run;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
			if (cur_stateInfo.fullPathHash == hash_run)
			{
				return true;
			}
			return false;
		}

		public virtual void dashAttack()
		{
			UpdateCurrentStateInfo();
			if (animator.IsInTransition(0))
			{
				return;
			}
			// A dash attack can only start out of run; DoAttack gets the same attack name as the
			// fade.
			if (cur_stateInfo.fullPathHash == hash_run)
			{
				animator.CrossFade("dashAttack", 0.1f);
				monster.DoAttack("dashAttack", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_dashAttack;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
		}

		public virtual void dashAttackInAnim(string state_name)
		{
			UpdateCurrentStateInfo();
			if (animator.IsInTransition(0))
			{
				return;
			}

			// Like dashAttack, but the required source state is the one named by state_name,
			// hashed with the 'Base Layer.' prefix; passing 'skill' lets the dash start only from
			// the skill state.
			if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer." + state_name))
			{
				animator.CrossFade("dashAttack", 0.1f);
				monster.DoAttack("dashAttack", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_dashAttack;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
		}

		public virtual void attack0()
        {
			UpdateCurrentStateInfo();
            // For GameObjects whose name contains 'lilith' the transition check is skipped, so the
            // attack can start while a fade runs as long as the current state is idle or move; the
            // brace-less if covers only that check.
            if (!this.gameObject.name.Contains("lilith"))
                if (animator.IsInTransition(0))
                {
                    return;
                }
      

			// Attacks start only from idle or move; a running monster gets dashAttack instead.
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move )
			{
				animator.CrossFade("attack0", 0.1f);
				monster.DoAttack("attack0", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_attack0;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
        }

		public virtual void attack1()
        {
			UpdateCurrentStateInfo();
            if (!this.gameObject.name.Contains("lilith"))
            {
                if (animator.IsInTransition(0))
                {
                    return;
                }
            }
            

			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move )
			{
				animator.CrossFade("attack1", 0.1f);
				monster.DoAttack("attack1", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_attack1;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
        }

		public virtual void attack2()
		{
			UpdateCurrentStateInfo();
            if (!this.gameObject.name.Contains("lilith"))
                if (animator.IsInTransition(0))
                {
                    return;
                }


			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move )
			{
				animator.CrossFade("attack2", 0.1f);
				monster.DoAttack("attack2", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_attack2;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
		}

		public virtual void attack3()
        {
			UpdateCurrentStateInfo();
            if (!this.gameObject.name.Contains("lilith"))
                if (animator.IsInTransition(0))
                {
                    return;
                }
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move)
			{
				animator.CrossFade("attack3", 0.1f);
				monster.DoAttack("attack3", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_attack3;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
        }

		public virtual bool skill()
		{
			UpdateCurrentStateInfo();
            if (!this.gameObject.name.Contains("lilith"))
                if (animator.IsInTransition(0))
                {
                    return false;
                }
			// Unlike the attacks, skills may also start from either hit reaction, so a skill cuts
			// a stagger short; the method returns true both when this call starts the skill and
			// when skill is already current.
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB)
			{
				animator.CrossFade("skill", 0.1f);
				monster.DoAttack("skill", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_skill;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
				return true;
			}

			if (cur_stateInfo.fullPathHash == hash_skill)
			{
				return true;
			}
			return false;
		}

		public virtual bool skillA()
		{
			UpdateCurrentStateInfo();
            if (!this.gameObject.name.Contains("lilith"))
                if (animator.IsInTransition(0))
                {
                    return false;
                }
			// Same source states as skill; it returns true when this call starts skillA, or while
			// the current state is skill.
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB)
			{
				animator.CrossFade("skillA", 0.1f);
				monster.DoAttack("skillA", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_skillA;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
				return true;
			}

			if (cur_stateInfo.fullPathHash == hash_skill)
			{
				return true;
			}
			return false;
		}

		public virtual bool skillB()
		{
			UpdateCurrentStateInfo();
            if (!this.gameObject.name.Contains("lilith"))
                if (animator.IsInTransition(0))
                {
                    return false;
                }
			// Source states and return rule are the same as in skillA.
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB)
			{
				animator.CrossFade("skillB", 0.1f);
				monster.DoAttack("skillB", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_skillB;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
				return true;
			}
			if (cur_stateInfo.fullPathHash == hash_skill )
			{
				return true;
			}
			return false;
		}

		public virtual bool skillC()
		{
			UpdateCurrentStateInfo();
            if (!this.gameObject.name.Contains("lilith"))
                if (animator.IsInTransition(0))
                {
                    return false;
                }
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB)
			{
				animator.CrossFade("skillC", 0.1f);
				monster.DoAttack("skillC", false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = hash_skillC;
					canSetSyncState_timer = canSetSyncState_trigger;
				}
				return true;
			}
			if (cur_stateInfo.fullPathHash == hash_skill )
			{
				return true;
			}
			return false;
		}

		public bool otherAttack(string state_name)
		{
			UpdateCurrentStateInfo();
			if (animator.IsInTransition(0))
			{
				return false;
			}
			// Generic attack by state name: it starts only from idle or move, publishes the hash
			// of 'Base Layer.' plus the name, and returns true when started or already in that
			// state; any transition returns false.
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move)
			{
				animator.CrossFade(state_name, 0.1f);
				monster.DoAttack(state_name, false);
				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = Animator.StringToHash("Base Layer." + state_name);
					canSetSyncState_timer = canSetSyncState_trigger;
				}
				return true;
			}

			if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer." + state_name))
			{
				return true;
			}
			return false;
		}


		public virtual void beAttackedA(int times)
		{
			UpdateCurrentStateInfo();
			AnimatorStateInfo nextAniInfo = animator.GetNextAnimatorStateInfo(0);
			// Ignored while in skill, dashAttack, knock-down or death, or while fading into death
			// or knock-down; attack0–3 and skillA–C are not in that list, so a hit cuts them off.
			if (cur_stateInfo.fullPathHash == hash_skill  || cur_stateInfo.fullPathHash == hash_dashAttack || cur_stateInfo.fullPathHash == hash_felldown || cur_stateInfo.fullPathHash == hash_die)
			{
				return;
			}

			if(nextAniInfo.fullPathHash == hash_die || nextAniInfo.fullPathHash == hash_felldown)
				return;
			

			// The parity of times alternates the reaction: 2 plays beAttackedA, 3 plays
			// beAttackedB. The hash is published here without an owner check.
			if (times % 2 == 0)
			{
				animator.CrossFade("beAttackedA", 0.1f);
				(monster.entity_state as MonsterStatePun).animator_cur_state = hash_beAttackedA;
				canSetSyncState_timer = canSetSyncState_trigger;
			}
			else
			{
				animator.CrossFade("beAttackedB", 0.1f);
				(monster.entity_state as MonsterStatePun).animator_cur_state = hash_beAttackedB;
				canSetSyncState_timer = canSetSyncState_trigger;
			}
		}

		public virtual void beKnockedDown()
		{
			UpdateCurrentStateInfo();

			//动画剪辑做的未倒地动画
			AnimatorStateInfo nextAniInfo = animator.GetNextAnimatorStateInfo(0);
			if (cur_stateInfo.fullPathHash != hash_die && nextAniInfo.fullPathHash != hash_die)
			{
				// Play at time 0 with no fade restarts the knock-down even when it is already
				// playing; only death, current or pending, blocks it.
				animator.Play("beKnockedDown", 0, 0f);
                (monster.entity_state as MonsterStatePun).animator_cur_state = hash_felldown;
                canSetSyncState_timer = canSetSyncState_trigger;
            }

		}

		public virtual void SetIntParament(string para, int value)
		{
			// Only the 'isDead' integer is forwarded; any other name is ignored.
			if (para == "isDead")
			{
				animator.SetInteger("isDead", value);
			}
		}


		public virtual void die()
		{
			// Plays death at once with no state check or fade. For non-boss monsters, Update stops
			// syncing as soon as IsAlive is false.
			animator.Play("die");
			if (monster.IsOwner)
			{
				(monster.entity_state as MonsterStatePun).animator_cur_state = hash_die;
				canSetSyncState_timer = canSetSyncState_trigger;
			}
		}

		public bool IsHadPlayDeadAnim()
		{
			UpdateCurrentStateInfo();
			// The integer part of normalizedTime counts completed plays, so 1.0 or more means the
			// death clip has run through once; while death is still fading in, the current state
			// is not die and the result is false.
			if(cur_stateInfo.fullPathHash == hash_die && cur_stateInfo.normalizedTime >= 1.0f)
			{
				return true;
			}
			return false;
		}

		public bool IsMoving()
        {
			UpdateCurrentStateInfo();
			if (cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
			{
				return true;
			}
			return false;
		}

		public virtual void discover()
		{
			// Checked before the refresh, so a fallen monster never plays discover.
			if(monster.IsFellDown)
				return;
			UpdateCurrentStateInfo();
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move)
			{
				animator.Play("discover", 0, 0);
				// Advancing the animator by one frame's time applies the new state at once, so
				// later queries in the same frame already see discover.
				animator.Update(Time.deltaTime);

				if (monster.IsOwner)
				{
					(monster.entity_state as MonsterStatePun).animator_cur_state = Animator.StringToHash("Base Layer.discover");
					canSetSyncState_timer = canSetSyncState_trigger;
				}
			}
		}

		public virtual void unactivated()
		{
			animator.Play("unactivated", 0, 0f);
			// Update(0) applies the jump without advancing time, leaving the clip on its first
			// frame; nothing is published.
			animator.Update(0);
		}

		public virtual void born()
		{
			animator.Play("born", 0, 0f);
			animator.Update(0);

			// Unlike unactivated and Talking, born is published for other clients.
			if (monster.IsOwner)
			{
				(monster.entity_state as MonsterStatePun).animator_cur_state = Animator.StringToHash("Base Layer.born");
				canSetSyncState_timer = canSetSyncState_trigger;
			}
		}

        public virtual void Talking()
        {
            animator.Play("talking", 0, 0f);
            animator.Update(0);
        }

        public void ForceTransition(string name, float transitionDuration = 0.1f, bool isAtk = false)
		{
			UpdateCurrentStateInfo();
			// No state or transition checks apply. With isAtk set, DoAttack also fires under the
			// same name, and the owner publishes the hash of 'Base Layer.' plus the name, so the
			// name has to be a layer-0 state for other clients to match it.
			animator.CrossFade(name, transitionDuration);
			if (isAtk)
				monster.DoAttack(name, false);
			if (monster.IsOwner)
			{
				(monster.entity_state as MonsterStatePun).animator_cur_state = Animator.StringToHash("Base Layer." + name);
				canSetSyncState_timer = canSetSyncState_trigger;
			}
		}

		#region 状态检测（攻防盾逻辑类的地方使用）
		public virtual bool isAttacking()
		{
			UpdateCurrentStateInfo();
			// Checks the current state only, so dashAttack returns false, and so does a fade from
			// idle into an attack that has not finished yet.
			if (cur_stateInfo.fullPathHash == hash_attack0 || cur_stateInfo.fullPathHash == hash_attack1 || cur_stateInfo.fullPathHash == hash_attack2
				|| cur_stateInfo.fullPathHash == hash_attack3 || cur_stateInfo.fullPathHash == hash_skill || cur_stateInfo.fullPathHash == hash_skillA
							|| cur_stateInfo.fullPathHash == hash_skillB || cur_stateInfo.fullPathHash == hash_skillC)
			{
				return true;
			}
			return false;
		}

		public virtual bool isUsingSkill()
		{
			UpdateCurrentStateInfo();
			if (cur_stateInfo.fullPathHash == hash_skill || cur_stateInfo.fullPathHash == hash_skillA
							|| cur_stateInfo.fullPathHash == hash_skillB || cur_stateInfo.fullPathHash == hash_skillC)
			{
				return true;
			}
			return false;
		}

		public virtual bool isRun()
		{
			UpdateCurrentStateInfo();
			if (cur_stateInfo.fullPathHash == hash_run)
			{
				return true;
			}
			return false;
		}

		public virtual bool isDashAttack()
		{
			UpdateCurrentStateInfo();
			if (cur_stateInfo.fullPathHash == hash_dashAttack)
			{
				return true;
			}
			return false;
		}


		public virtual bool isBeKnockedDown()
		{
			UpdateCurrentStateInfo();
			if (cur_stateInfo.fullPathHash == hash_felldown)
			{
				return true;
			}
			return false;
		}

		public virtual bool isBeAttacked()
		{
			UpdateCurrentStateInfo();
			if (cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB)
			{
				return true;
			}
			return false;
		}

		public virtual bool isBorning()
		{
			// Reads the cached state without refreshing it, so the result reflects whichever call
			// last refreshed cur_stateInfo.
			if (cur_stateInfo.fullPathHash == hash_born)
			{
				return true;
			}
			return false;
		}

		public virtual bool isNotInState(string name)
		{
			UpdateCurrentStateInfo();
			// Returns true for every state except the named one, which is hashed with the 'Base
			// Layer.' prefix.
			if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer." + name))
			{
				return false;
			}
			return true;
		}

		public virtual bool isCanAtk()
		{
			UpdateCurrentStateInfo();
			// A fade from idle, move or run into any other state returns false, e.g. idle fading
			// into attack0. A fade between locomotion states, such as idle into move, still
			// returns true, while a fade from attack0 into idle returns false because attack0 is
			// still current.
			if (animator.IsInTransition(0))
			{
				var nextStateInfo = animator.GetNextAnimatorStateInfo(0);
				if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
				{
					if (nextStateInfo.fullPathHash != hash_idle && nextStateInfo.fullPathHash != hash_move && nextStateInfo.fullPathHash != hash_run)
					{
						return false;
					}
				}
			}
			
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run)
			{
				return true;
			}
			return false;
		}

		public virtual bool isCanSkill()
		{
			UpdateCurrentStateInfo();
			// Idle, move and run plus both hit reactions, the same states skill can start from;
			// transitions are not checked here.
			if (cur_stateInfo.fullPathHash == hash_idle || cur_stateInfo.fullPathHash == hash_move || cur_stateInfo.fullPathHash == hash_run || cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB)
			{
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// 动画控制器里是否含有状态名，但实际这个状态中却没有动画片段
		/// </summary>
		public bool isHasAnim(string state_name)
		{
			// False when layer 0 has no such state, and also false when any clip in the controller
			// is named exactly like the state; state 'skillB' plus a clip named 'skillB' gives
			// false. The match goes by clip name, not by the motion assigned to the state.
			int hash = Animator.StringToHash("Base Layer." + state_name);

			if (!animator.HasState(0, hash))
			{
				return false;
			}
			else
			{
				bool stateEmpty = false;
				AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
				foreach (AnimationClip clip in clips)
				{
					if (clip.name.Equals(state_name))
					{
						stateEmpty = true;
						break;
					}
				}
				if (stateEmpty)
				{
					return false;
				}
				else
				{
					return true;
				}
			}			
		}

		public void EventRun()
		{
			// Jumps to the start of run and applies it with Update(0); unlike run() it has no
			// state guard and publishes nothing.
			animator.Play("run", 0, 0f);
			animator.Update(0);
		}

		public bool IsInDeadAnim()
        {
			UpdateCurrentStateInfo();
			if(cur_stateInfo.fullPathHash == hash_die)
            {
				return true;
            }
			return false;
        }

		/// <summary>
		/// 动态改变动画状态机中的动画剪辑 Animation Clip
		/// </summary>
		public void ChangeStateClip(string stateName, AnimationClip clip)
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}

            // The cast throws InvalidCastException unless the controller in use is an
            // AnimatorOverrideController.
            AnimatorOverrideController animatorOverride = (AnimatorOverrideController)animator.runtimeAnimatorController;
            AnimationClipPair[] animationClipPairs = animatorOverride.clips;

            foreach (AnimationClipPair item in animationClipPairs)
            {
                // Compares the original clip's name with stateName, so the state name has to equal
                // the clip name; every pair with that name is replaced.
                if (item.originalClip.name == stateName)
                {
                    item.overrideClip = clip;
                }
            }

            // The edited array is assigned back so the controller takes the new overrides.
            animatorOverride.clips = animationClipPairs;
        }

		public bool IsBeAttacked()
        {
		    // Uses the cached state without refreshing it; true only in the first half of a hit
		    // reaction, so normalizedTime 0.4 gives true and 0.6 gives false.
		    return (cur_stateInfo.fullPathHash == hash_beAttackedA || cur_stateInfo.fullPathHash == hash_beAttackedB) && cur_stateInfo.normalizedTime < 0.5f;
		}
	
		#region 属性保存

		/// <summary>
		/// Saves the layer-0 state hash, its normalized time and loop flag, the GameObject path and
		/// key, then each Bool, Int and Float parameter under three sub-components; trigger
		/// parameters match none of these branches and are not saved.
		/// </summary>
		public virtual void SetSaveState(TorritroStateObject saveDict)
		{
			// Animation
            saveDict.SetAttribute("animFullPathHash", this.animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            saveDict.SetAttribute("loop", this.animator.GetCurrentAnimatorStateInfo(0).loop);

            // Restore
            saveDict.SetAttribute("path", this.gameObject.GetGameObjectPath(true, false).ParseToLudeoNull());
            saveDict.SetAttribute("key", this.GetKey().ParseToLudeoNull());

            // Get animator parameters
            saveDict.CreateOrGetStateComponent("boolParameters", out var boolParams);
            saveDict.CreateOrGetStateComponent("intParameters", out var intParams);
            saveDict.CreateOrGetStateComponent("floatParameters", out var floatParams);
            foreach (var parameter in this.animator.parameters)
            {
                if (parameter.type == AnimatorControllerParameterType.Bool)
                {
                    boolParams.SetAttribute(parameter.name, this.animator.GetBool(parameter.name));
                }
                else if (parameter.type == AnimatorControllerParameterType.Int)
                {
                    intParams.SetAttribute(parameter.name, this.animator.GetInteger(parameter.name));
                }
                else if (parameter.type == AnimatorControllerParameterType.Float)
                {
                    floatParams.SetAttribute(parameter.name, this.animator.GetFloat(parameter.name));
                }
            }
		}

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
		    // Get animator parameters
            saveDict.CreateOrGetStateComponent("boolParameters", out var boolParams);
            boolParams.GetAllAttributes(out Dictionary<string, bool> boolParamsValues);

            saveDict.CreateOrGetStateComponent("intParameters", out var intParams);
            intParams.GetAllAttributes(out Dictionary<string, int> intParamsValues);

            saveDict.CreateOrGetStateComponent("floatParameters", out var floatParams);
            floatParams.GetAllAttributes(out Dictionary<string, float> floatParamsValues);

            // Set animator parameters early for driving logic
            foreach(var boolParam in boolParamsValues)
            {
                this.animator.SetBool(boolParam.Key, boolParam.Value);
            }

            foreach (var intParam in intParamsValues)
            {
                this.animator.SetInteger(intParam.Key, intParam.Value);
            }

            foreach (var floatParam in floatParamsValues)
            {
                this.animator.SetFloat(floatParam.Key, floatParam.Value);
            }
        }

        public virtual void RestoreState(TorritroStateObjectRestore saveDict)
		{
			// Unity's bool check on the Animator skips the restore when the component is missing
			// or destroyed.
			if (this.animator)
			{
				int animFullPathHash = 0;
				float normalizedTime = 0.0f;
				bool loop = false;

                saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);

                // Non-looping clips that ran past the end are clamped to 1, so they stay on their
                // last frame. Looping clips keep only the fraction, e.g. 2.3 becomes 0.3.
                if (normalizedTime > 1.0f && !loop)
                {
                    this.animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime %= 1.0f;
                    }
                    // Play by full-path hash on layer 0 jumps straight into the saved state with
                    // no fade.
                    this.animator.Play(animFullPathHash, 0, normalizedTime);
                }
			}
		}

        public GameObject GetRootObject()
        {
			return this.gameObject;
        }

        public string GetKey()
        {
			// Built with the same path helper as the saved 'path' attribute, but with the second
			// flag set.
			return this.gameObject.GetGameObjectPath(true, true);
        }

		#endregion
	}
}
