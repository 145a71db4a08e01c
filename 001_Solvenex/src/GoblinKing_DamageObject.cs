/*
 * Applies the boss tank's axe damage through a 2D trigger box that is switched on only while the
 * tank animator plays its move state. When something enters the trigger, breakable entities are
 * broken and tagged monsters are killed. For heroes, the hero's own client reports the hit to the
 * master client. On the boss owner's client, a remote hero instead has damage and knockback
 * applied locally, and the result goes to the other clients as a JSON RPC. Hit heroes' animators
 * are tracked so a separate collider can follow each hero during the early part of its fall-down
 * or death animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using ND;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex {
	public class GoblinKing_DamageObject : MonoBehaviour {

		/// <summary>
		/// Supplies the axe damage value, the PhotonView used for RPCs and the axeCollideHero
		/// callback.
		/// </summary>
		public GoblinKing_AI boss_ai ;
		public Animator	boss_tank_animator ;
		/// <summary>
		/// Moved onto a knocked-down hero and enabled while that hero is early in its fall or death
		/// animation; disabled afterwards.
		/// </summary>
		public BoxCollider2D hero_collide_break_ent ;

		private BoxCollider2D damage_box ;

		/// <summary>
		/// Animators of heroes this axe has hit, used by Update to drive hero_collide_break_ent;
		/// Contains checks keep duplicates out.
		/// </summary>
		private List<Animator> knock_down_hero ;
		private DamageInfo damage_info ;
	
		/// <summary>
		/// The damage box starts disabled and is only enabled once Update sees the tank in its move
		/// state.
		/// </summary>
		void Start () {
			damage_box = GetComponent<BoxCollider2D>() ;
			damage_box.enabled = false ;

			knock_down_hero = new List<Animator> () ;

			damage_info = GetComponent<DamageInfo> () ;
			// The coroutine's first statement is a 5 s wait, so starting it before the assignments
			// below changes nothing; it copies the boss damage again at 5 s and at 15 s.
			StartCoroutine(setDamageInfoProcess()) ;
			damage_info.damage = boss_ai.tank_axe_damage ;
			damage_info.hard_value = 1000 ;
			damage_info.damage_width = 100.0f ;
		}

		IEnumerator setDamageInfoProcess() {
			yield return new WaitForSeconds(5.0f) ;
			damage_info.damage = boss_ai.tank_axe_damage ;
			damage_info.hard_value = 1000 ;
			damage_info.damage_width = 100.0f ;
			yield return new WaitForSeconds(10.0f) ;
			damage_info.damage = boss_ai.tank_axe_damage ;
			damage_info.hard_value = 1000 ;
			damage_info.damage_width = 100.0f ;
		}

		void Update () {
			// Only layer 0 is checked, and only an exact match on the full path "Base Layer.move"
			// enables the box.
			AnimatorStateInfo statue = boss_tank_animator.GetCurrentAnimatorStateInfo(0);
			if (statue.fullPathHash == Animator.StringToHash("Base Layer.move")) {
				damage_box.enabled = true;
			} else {
				damage_box.enabled = false;
			}

			// At most one animator leaves the list per frame: the last one found past the cutoff.
			// Remove(null) is a no-op when none qualified.
			Animator rm_ent = null ;
			for (int i = 0; i < knock_down_hero.Count; ++i) {
				Animator ent = knock_down_hero[i];
				if (null == ent) {
					continue;
				}
				AnimatorStateInfo ent_statue = ent.GetCurrentAnimatorStateInfo(0);
				if (ent_statue.fullPathHash == Animator.StringToHash("Base Layer.fellDown") ||
					ent_statue.fullPathHash == Animator.StringToHash("Base Layer.die")) {
					// normalizedTime is the fraction of the clip played; for a 2 s fellDown clip
					// the collider follows the hero for the first 0.5 s.
					if (ent_statue.normalizedTime < 0.25f) {
						hero_collide_break_ent.transform.position = ent.transform.localPosition ;
						hero_collide_break_ent.enabled = true ;
					} else {
						hero_collide_break_ent.enabled = false ;
						rm_ent = ent ;
					}
				}
			}
			knock_down_hero.Remove (rm_ent) ;
		}

		void OnTriggerEnter2D (Collider2D other) {
			// Every lookup below goes through attachedRigidbody, so colliders without one are
			// ignored entirely.
			if (other.attachedRigidbody == null) return;
			if (other.attachedRigidbody.GetComponent<BreakableEntity>() != null) {
				// Random.Range with int arguments excludes the maximum, so the second argument is
				// 3 to 7.
				other.attachedRigidbody.GetComponent<BreakableEntity>().Break(-1, UnityEngine.Random.Range(3, 8));
			}

			if (other.gameObject.CompareTag("eBody_collider") && other.attachedRigidbody != null && other.attachedRigidbody.GetComponent<Monster>() != null){
				other.attachedRigidbody.GetComponent<Monster>().die();
			}

			// A hero can be hit through either its body collider or its shadow collider.
			if(other.gameObject.CompareTag("mBody_collider") || other.gameObject.CompareTag("hero_shadow")){
				var hero_ent = other.attachedRigidbody.GetComponent<Hero>();
			if (hero_ent == null){
				return ;
			}

			// On the hero's own client, the hit is only reported to the master client via RPC; no
			// damage is applied here.
			if (hero_ent.IsOwner) {
			
				if( hero_ent.IsAlive ) {
					boss_ai.photonView.RPC ("RpcAxeColliderHero", RpcTarget.MasterClient) ;
					var ent = other.attachedRigidbody.GetComponent<Animator>() ;
					if (!knock_down_hero.Contains(ent)) {
						knock_down_hero.Add (ent) ;
					}
				}
			
			} else {

				// A remote hero's hit is processed only on the client that owns the boss, and only
				// when that hero's SelfPing is under 150.
				if( boss_ai.photonView.IsMine ) {
					if( hero_ent.SelfPing < 150 && hero_ent != null && hero_ent.IsAlive) {
						boss_ai.axeCollideHero(other) ;
						var hit_evt = new AttackInfo();
						
						hit_evt.origin_damage = damage_info.damage ;
						//赋值锤子属性
						hit_evt.hard_value = damage_info.hard_value ;
						hit_evt.isCritial = false ;
						hit_evt.attacker = boss_ai.transform;
						hit_evt.injurer = hero_ent.transform;

						// 被攻击
						int hp_show = hero_ent.BeAttacked(hit_evt, damage_info.back_dis, true) ;
						// Knockback direction is fixed to negative x, regardless of where the hero
						// stands relative to the boss.
						Vector3 dir = new Vector3(-1.0f, 0, 0) ;
						hero_ent.HardValueHandle(hit_evt.hard_value, damage_info.back_dis, dir, damage_info.fell_dowm_dis, hp_show, damage_info.fell_down_height);
						
						// RPC
						Dictionary<string, object> dict = new Dictionary<string, object>();
						dict.Add("a_d", hp_show);
						dict.Add("a_c", hit_evt.isCritial);
						dict.Add("a_h", hit_evt.hard_value);
						dict.Add("a_b", damage_info.back_dis);
						dict.Add("a_f_d", damage_info.fell_dowm_dis);
						dict.Add("a_f_h", damage_info.fell_down_height);
						dict.Add("a_f_x", dir.x);
						dict.Add("a_f_y", dir.y);
						dict.Add("a_e", damage_info.attack_effect);
						dict.Add("a_e_d", damage_info.attack_effect_addtion);
						dict.Add("b_a", hero_ent.IsBeAttacked);
						dict.Add("i_a", hero_ent.IsAlive);
							
						string jsonString =  MiniJSON.Json.Serialize(dict);
						// Sent to Others, so the hero's owning client receives the damage this
						// client has just applied locally.
						hero_ent.photonView.RPC("RpcBeAttacked", RpcTarget.Others, jsonString);


						var ent = other.attachedRigidbody.GetComponent<Animator>() ;
						if (!knock_down_hero.Contains(ent)) {
							knock_down_hero.Add (ent) ;
						}
					}
				}
			}
			}
		}

		/// <summary>
		/// Runs on every client while a living hero's shadow stays inside the trigger, calling
		/// axeCollideHero on every physics step rather than once.
		/// </summary>
		void OnTriggerStay2D(Collider2D other) {
			if (other.attachedRigidbody == null) return;
			if (other.gameObject.CompareTag("hero_shadow")) {
				var hero = other.attachedRigidbody.GetComponent<Hero>() ;
				if (hero != null && hero.IsAlive) {
					boss_ai.axeCollideHero(other);
				}
			}
		}
	}
}
