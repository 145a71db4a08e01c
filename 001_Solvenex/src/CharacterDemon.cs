/*
 * Runs a networked form that stands in for a hero. It finds the hero through the view id carried
 * in its instantiation data, follows the hero's position and facing, and hides the hero's sprites
 * each LateUpdate until the form ends. On the owning client, Update mirrors the hero animator into
 * the demon animator, and HandleInput turns keys into hero move offsets and attack combos. The
 * resulting animator state hash is kept in entity_state and streamed by OnPhotonSerializeView;
 * remote copies cross-fade to it. setDamageInfo reloads the damage object on every state change,
 * and RecoverHero ends the form on all clients.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using Photon.Pun;

namespace Solvenex
{

	public class CharacterDemon: Entity, Observer {



	/// <summary>
	/// Base damage added to the hero's Attack in setDamageInfo before each state's multiplier is
	/// applied.
	/// </summary>
	public int  		demon_damage;
		/// <summary>
		/// Base step size; demon_true_speed scales it by 0.7 plus 0.3 times demon_move_timer.
		/// </summary>
		public float 		demon_move_speed;
	/// <summary>
	/// Indexed by GameSettingMgr.singleton.language when PickUp is pressed with something in focus.
	/// </summary>
	public DictionaryOfGameLanguageAndString  pickUpDialog;
		Hero 				hero;
		HeroAnim 			heroAnim;
		Animator 			hero_animator;
		Animator 			demon_animator;
		/// <summary>
		/// Filled by setup_sr_list: sr_list holds the hero renderers that were enabled at setup and
		/// are turned back on by RpcRecoverHero; sr_all_list holds every hero renderer and is
		/// hidden in LateUpdate.
		/// </summary>
		List<SpriteRenderer> sr_list;
		List<SpriteRenderer> sr_all_list;
		/// <summary>
		/// Set by setup; together with isDemonOver it gates following, mirroring, smoke, input and
		/// sprite hiding.
		/// </summary>
		bool				isDemonStart = false;
		/// <summary>
		/// Set first thing in RpcRecoverHero so LateUpdate stops hiding the hero's sprites.
		/// </summary>
		bool				isDemonOver = false;
		/// <summary>
		/// Added to the hero's noumenon local y each frame; for example, hero 0.5 gives the demon
		/// 0.18.
		/// </summary>
		float				hero_and_demon_noumenon_diff_y  = -0.32f;
		/// <summary>
		/// Compared with the current position to tell whether the hero moved since the previous
		/// frame.
		/// </summary>
		Vector3 			lastFrame_pos;
		/// <summary>
		/// Rises while in move or run and falls at twice that rate otherwise; it drives the
		/// move-to-run switch and demon_true_speed.
		/// </summary>
		float				demon_move_timer;
		float				demon_true_speed;

		/// <summary>
		/// Countdown to the next move or run smoke puff.
		/// </summary>
		float				move_smoke_timer = 0f;
		/// <summary>
		/// Previous frame's state, used to detect a state change and refresh damage values.
		/// </summary>
		AnimatorStateInfo	lastFrame_demon_animState;

		/// <summary>
		/// Minimum real seconds between accepted Attack presses when combo mode is on.
		/// </summary>
		float				attackInterval = 0.25f;
		/// <summary>
		/// Keeps the "to_move" bool true for 0.2 s after the last direction key, so Update does not
		/// fade to idle between key repeats.
		/// </summary>
		float				reset_to_move_timer = 0f;

		/// <summary>
		/// True once the hero has been found; after that, Update destroys this object if the hero
		/// disappears.
		/// </summary>
		bool				isInit = false;

		float				boxCollider_hideTimer = 0f;

		/// <summary>
		/// Parallel to original_color_list, index for index, both filled by GetSpriteRender.
		/// </summary>
		List<SpriteRenderer> 	spriteRenderList;
		List<Color> 			original_color_list;

		/// <summary>
		/// Set when the revive cross-fade starts and cleared when the hero leaves revive, so the
		/// fade fires once per revive.
		/// </summary>
		bool reviveTag = false;
		/// <summary>
		/// Realtime stamp of the last accepted Attack press.
		/// </summary>
		float attackIntervalTimer = 0f;
		protected override void Awake()
		{
			base.Awake();
			demon_animator = GetComponent<Animator>();
			// Wraps the state so that it carries animator_cur_state for network sync.
			entity_state = new CreatureAnimalStatePun(entity_state);
			// Parks the animator at the end of "die" until setup starts the form.
			demon_animator.Play("die", 0, 1);
		}

		protected override void Start()
		{
			base.Start();
			// onNotify later moves the object out of this layer and back in around stage changes.
			transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
			lastFrame_demon_animState = demon_animator.GetCurrentAnimatorStateInfo(0);
			// The hero's view may not exist yet on this client, so setup waits in a coroutine.
			StartCoroutine(DelayToGetPhotonView());
		}

		/// <summary>
		/// Reports the hero's ping once the hero is known, and the base value before that.
		/// </summary>
		public override int SelfPing 
		{
			get {
				if (hero!=null) {
					return hero.SelfPing;
				}
				return base.SelfPing;
			}
		}

		IEnumerator DelayToGetPhotonView()
		{
			// The instantiation data must decode into an EntityToken whose sync_view_id names the
			// hero's view; the loop polls once per frame until that view exists.
			EntityToken entityToken = new EntityToken((object[])photonView.InstantiationData);
			Photon.Pun.PhotonView pun_entity = Photon.Pun.PhotonView.Find(entityToken.sync_view_id);
			while (null == pun_entity)
			{
				yield return new WaitForEndOfFrame();
				pun_entity = Photon.Pun.PhotonView.Find(entityToken.sync_view_id);
			}
			hero = pun_entity.GetComponent<Hero>();
			// Links the hero back to this object before setup takes over its sprites.
			hero.SetCharacterDemon(this.gameObject);
			setup(hero);

			if (ddSystem.pvpMgr.getIsPVPMode) {
				if (null != NoumenonTransform) {
					// In PvP mode the noumenon gets an outline coloured by casting the hero's team
					// value, owned by the hero's view.
					Outline fireball_outline = NoumenonTransform.gameObject.AddComponent<Outline>();
					fireball_outline.color = (Outline.OutlineColorType)((int)hero.MyTeamType);
					fireball_outline.owner_photonview = hero.photonView;					
				} else {
					Debug.LogError(this.gameObject.name + " noumenon is empty");
				}
			}
			// Subscribes to both stage events; OnDestroy undoes this through ClearSelfFromSub.
			BeforeStageChangeSub.getInstance().addObserver(this);
			StageChangedSub.getSingleton().addObserver(this);
			isInit = true;
		}


		protected override void OnDestroy()
		{
			base.OnDestroy();
			ClearSelfFromSub();
		}

		/// <summary>
		/// 脱离订阅，防止内存泄漏
		/// </summary>
		public void ClearSelfFromSub()
		{
			BeforeStageChangeSub.getInstance().removeObserver(this);
			StageChangedSub.getSingleton().removeObserver(this);
		}


		/// <summary>
		/// set hero
		/// </summary>
		/// <param name="h">Hero</param>
		public void setup(Hero h)
		{
			// Caches the hero's components, records its renderers, snaps to its position and
			// facing, then plays the summon effect and sound.
			hero = h; 
			heroAnim = h.GetComponent<HeroAnim>();
			hero_animator = h.GetComponent<Animator>();
			sr_list = new List<SpriteRenderer>();
			sr_all_list = new List<SpriteRenderer>();
			// Must run before LateUpdate hides sprites, so sr_list records only the renderers that
			// were visible.
			setup_sr_list(h.transform);
			isDemonStart = true;
			transform.position = hero.transform.position;
			changeDir(hero.getDir());
			DDSystem ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			GameObject summonEffect =  ddSystem.effectsMgr.getEffectByName("summon_effect");
			Vector3 pos = transform.position;
			// The summon effect sits 0.1 below the demon's position.
			pos.y -= 0.1f;
			summonEffect.transform.position = pos;


			hero.GetComponent<HumanAppearance>().HideWeapon();
			bool isOwer = IsOwner;
			ddSystem.audioMgr.playSoundEffect("hero_male_become_demon", false, false, true);

			// Captures the demon's own renderers and their colours for the blink in Lie.
			GetSpriteRender();
		}

		protected override void Update()
		{
			base.Update();
			// Before init the hero may still be loading, so only an already-initialised instance
			// destroys itself.
			if (null == hero) {
				if (isInit) {
					DestorySelf();
				}
				return;
			}

			// Follows the hero 0.05 lower and keeps the demon's noumenon height tied to the
			// hero's, as it changes with jumps.
			if (isDemonStart) {
				Vector3 t = hero.transform.position;
				t.y -= 0.05f;
				transform.position = t;
				changeDir(hero.getDir());
				Vector3 noumenon_local_pos = hero.transform.Find("noumenon").localPosition;
				Vector3 trans_local_pos = transform.Find("noumenon").localPosition;
				trans_local_pos.y = noumenon_local_pos.y + hero_and_demon_noumenon_diff_y;
				transform.Find("noumenon").localPosition = trans_local_pos;
			}
	

			// Only the owner drives the animator from the hero; remote copies follow the synced
			// hash further down.
			if (IsOwner && !isDemonOver && isDemonStart) {
				AnimatorStateInfo hero_animState = hero_animator.GetCurrentAnimatorStateInfo(0);
				AnimatorStateInfo heroAnimState_next = hero_animator.GetNextAnimatorStateInfo(0);
				AnimatorStateInfo demon_animState = demon_animator.GetCurrentAnimatorStateInfo(0);
				AnimatorStateInfo demonAnimState_next = demon_animator.GetNextAnimatorStateInfo(0);

				// On movement, idle switches to move only if the hero can move and is not about to
				// be hit or fall.
				if (lastFrame_pos != transform.position) {
					if (demon_animState.fullPathHash == Animator.StringToHash("Base Layer.idle"))
					{
						if (heroAnim.IsCanMove() && 
							heroAnimState_next.fullPathHash != Animator.StringToHash("Base Layer.beAttackedA") &&
							heroAnimState_next.fullPathHash != Animator.StringToHash("Base Layer.beAttackedB") &&
							heroAnimState_next.fullPathHash != Animator.StringToHash("Base Layer.fellDown"))
						{
							demon_animator.Play("move");
							heroAnim.move();
						}
					}
				} else {
					// When stationary and no direction key has been pressed within 0.2 s, move or
					// run fades to idle, unless a transition is already under way.
					if (!demon_animator.GetBool("to_move"))
					if (demon_animState.fullPathHash == Animator.StringToHash("Base Layer.move") ||
						demon_animState.fullPathHash == Animator.StringToHash("Base Layer.run"))
					{
						if (!demon_animator.IsInTransition(0))
						{
							demon_animator.CrossFade("idle",0.1f);
						}
					}
				}
				// After more than 1.2 s in move the demon fades to run; in run the timer is capped
				// near 1.5; elsewhere it decays at twice the rate.
				if (demon_animState.fullPathHash == Animator.StringToHash("Base Layer.move"))
				{
					demon_move_timer += Time.deltaTime;
					if (demon_move_timer > 1.2f && !demon_animator.IsInTransition(0))
					{
						demon_animator.CrossFade("run",0.1f);
					}
				} else if (demon_animState.fullPathHash == Animator.StringToHash("Base Layer.run")) {
					if (demon_move_timer < 1.5f) {
						demon_move_timer += Time.deltaTime;
					}
				} else {
					if (demon_move_timer > 0f)
					{
						demon_move_timer -= Time.deltaTime * 2f;
					}
				}

				// Example: a timer of 0 gives 0.7 times base speed; a timer of 1.5 gives 0.7 +
				// 0.45 = 1.15 times base speed.
				float speed_rate = demon_move_timer / 1.0f;
				demon_true_speed = demon_move_speed * (0.7f + 0.3f * speed_rate);

				// When the hero heads into jump, the demon jumps unless it is already heading to
				// jump or jump_attack, and it clears both landing bools.
				if (heroAnimState_next.fullPathHash == Animator.StringToHash("Base Layer.jump") &&
					(demonAnimState_next.fullPathHash != Animator.StringToHash("Base Layer.jump") &&
						demonAnimState_next.fullPathHash != Animator.StringToHash("Base Layer.jump_attack")))
				{
					demon_animator.CrossFade("jump", 0.1f);
					demon_animator.SetBool("jump_idle", false);
					demon_animator.SetBool("jump_move", false);
				}
				if (hero_animState.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
					hero_animState.fullPathHash == Animator.StringToHash("Base Layer.move"))
				{
					// The hero has landed in idle or move while the demon is still in jump, so the
					// demon snaps to idle.
					if (demon_animState.fullPathHash == Animator.StringToHash("Base Layer.jump")) {
						demon_animator.Play("idle");
						demon_animator.SetBool("jump_idle", false);
						demon_animator.SetBool("jump_move", false);
					}
				}
				if (hero_animState.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
					hero_animState.fullPathHash == Animator.StringToHash("Base Layer.move"))
				{
					if (hero_animState.fullPathHash == Animator.StringToHash("Base Layer.jump_attack_end")) {
						demon_animator.Play("idle");
						demon_animator.SetBool("jump_idle", false);
						demon_animator.SetBool("jump_move", false);
					}
				}
				// Copies the hero's jump landing bools so both animators take the same landing
				// branch.
				if (demon_animator.GetBool("jump_idle") != hero_animator.GetBool("jump_idle")) {
					demon_animator.SetBool("jump_idle", hero_animator.GetBool("jump_idle"));
				}
				if (demon_animator.GetBool("jump_move") != hero_animator.GetBool("jump_move")) {
					demon_animator.SetBool("jump_move", hero_animator.GetBool("jump_move"));
				}
				if(reviveTag && hero_animState.fullPathHash != Animator.StringToHash("Base Layer.revive")) {
					reviveTag = false;
				}
				// Only the first match in this chain acts each frame, in this order: die, fall
				// (with blink), hit A, hit B, revive.
				if (hero_animState.fullPathHash == Animator.StringToHash("Base Layer.die") && demon_animState.fullPathHash != Animator.StringToHash("Base Layer.die")) {
					demon_animator.Play("die");
				} 
				else if(heroAnimState_next.fullPathHash == Animator.StringToHash("Base Layer.fellDown") &&
					demonAnimState_next.fullPathHash != Animator.StringToHash("Base Layer.fellDown")){
					demon_animator.CrossFade("fellDown", 0.1f);
					// The owner blinks after the default 0.4 s delay.
					StartCoroutine(Lie());
				}																					
				else if(hero_animState.fullPathHash == Animator.StringToHash("Base Layer.beAttackedA") &&
					demon_animState.fullPathHash != Animator.StringToHash("Base Layer.beAttackedA")){
					Debug.LogWarning("beAttackedA");
					demon_animator.Play("beAttackedA");
				}
				else if(hero_animState.fullPathHash == Animator.StringToHash("Base Layer.beAttackedB") && 
					demon_animState.fullPathHash != Animator.StringToHash("Base Layer.beAttackedB")){	
					Debug.LogWarning("beAttackedB");
					demon_animator.Play("beAttackedB");
				}
				else if(!demon_animator.IsInTransition(0) && hero_animState.fullPathHash == Animator.StringToHash("Base Layer.revive") && 
					demon_animState.fullPathHash != Animator.StringToHash("Base Layer.revive") && !reviveTag){

					reviveTag = true;
					demon_animator.CrossFade("revive", 0.1f);
				}
				// Pray is checked apart from the chain, so it can fire in the same frame as one of
				// its reactions.
				if (hero_animState.fullPathHash == Animator.StringToHash("Base Layer.pray") && 
					demon_animState.fullPathHash != Animator.StringToHash("Base Layer.pray"))
				{	
					demon_animator.Play("pray");
				}
			}

			// Runs on every client: a puff every 0.3–0.5 s in move and every 0.15–0.2 s in run; in
			// any other state the timer stays expired.
			if (!isDemonOver && isDemonStart) {
				move_smoke_timer -= Time.deltaTime;
				if (move_smoke_timer < 0f) {
					AnimatorStateInfo demon_animState = demon_animator.GetCurrentAnimatorStateInfo(0);
					if (demon_animState.fullPathHash == Animator.StringToHash("Base Layer.move")) {
						move_smoke_timer = Random.Range(0.3f, 0.5f);
						ddSystem.effectsMgr.getEffectByName("movingEffect", transform.localPosition, 5).transform.localPosition = transform.localPosition;

					} else if (demon_animState.fullPathHash == Animator.StringToHash("Base Layer.run")) {
						move_smoke_timer = Random.Range(0.15f, 0.2f);
						ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5).transform.localPosition = transform.localPosition;
					}
				}

			}

			// Runs on all clients whenever the state changes, so the damage object holds the new
			// attack's values.
			if (lastFrame_demon_animState.fullPathHash != demon_animator.GetCurrentAnimatorStateInfo(0).fullPathHash) {
				setDamageInfo();
			}

			// Clears "to_move" once 0.2 s pass without a direction key.
			if (reset_to_move_timer > 0f) {
				reset_to_move_timer -= Time.deltaTime;
				if (reset_to_move_timer <= 0f) {
					demon_animator.SetBool("to_move", false);
					reset_to_move_timer = 0;
				}
			}
			lastFrame_demon_animState = demon_animator.GetCurrentAnimatorStateInfo(0);

			lastFrame_pos = transform.position;

			CreatureAnimalStatePun creature_state = (CreatureAnimalStatePun)entity_state;

			// During a transition the owner publishes the target state, so remote copies head
			// where the owner is going rather than where it was.
			if (IsOwner) {
				AnimatorStateInfo state_info = demon_animator.GetCurrentAnimatorStateInfo(0);
				AnimatorStateInfo nextStateInfo = demon_animator.GetNextAnimatorStateInfo(0);
				if (demon_animator.IsInTransition(0))
				{
					if (creature_state.animator_cur_state != nextStateInfo.fullPathHash)
					{
						creature_state.animator_cur_state = nextStateInfo.fullPathHash;
					}
				}
				else
				{
					if (creature_state.animator_cur_state != state_info.fullPathHash)
					{
						creature_state.animator_cur_state = state_info.fullPathHash;
					}
				}
			}
			else
			{
				// Remote copies act only when not in a transition; fellDown uses a shorter fade
				// and blinks at once, with no delay.
				if (!demon_animator.IsInTransition(0))
				{
					if (demon_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != creature_state.animator_cur_state)
					{
						if (creature_state.animator_cur_state == Animator.StringToHash("Base Layer.move")) {
							demon_animator.CrossFade(creature_state.animator_cur_state, 0.1f);
						} else if(creature_state.animator_cur_state == Animator.StringToHash("Base Layer.fellDown")){
							demon_animator.CrossFade(creature_state.animator_cur_state, 0.05f);
							StartCoroutine(Lie(0f));
						} else {
							demon_animator.CrossFade(creature_state.animator_cur_state, 0.05f);
						}
					}
				}
			}
		}



		/// <summary>
		/// After delay_time, blinks for about 1.7 s: alpha 0.18 for 0.06 s, then full for 0.25 s, a
		/// 0.31 s cycle checked once per frame. It then restores the original colours.
		/// </summary>
		IEnumerator Lie(float delay_time = 0.4f)
		{

			yield return new WaitForSeconds(delay_time);



			float invincible_timer = 0f;
			float change_rate = 0.18f;
			float change_timer = 0f;
			bool is_hide = true;
			SetSpriteRenderAlpha(change_rate);
			while (invincible_timer <= 1.7f)
			{
				invincible_timer += Time.deltaTime;
				change_timer += Time.deltaTime;
				if (!is_hide && change_timer >= 0.25f)
				{
					change_rate = 0.18f;
					is_hide = true;
					change_timer = 0f;
					SetSpriteRenderAlpha(change_rate);
				} else if(is_hide && change_timer >= 0.06f)
				{
					change_rate = 1f;
					is_hide = false;
					change_timer = 0f;
					SetSpriteRenderAlpha(change_rate);
				}
				yield return new WaitForEndOfFrame();
			}

			RecoverSpriteRenderAlpha();

		}

		/// <summary>
		/// Writes each cached original colour with only the alpha replaced, so tints are kept; it
		/// needs GetSpriteRender to have filled both lists.
		/// </summary>
		private void SetSpriteRenderAlpha(float alpha)
		{
			for (int i = 0; i < spriteRenderList.Count; i++) {
				SpriteRenderer sr = spriteRenderList[i];
				Color color = original_color_list[i];
				color.a = alpha;
				if (null != sr) {
					sr.color = color;
				}
			}
		}

		/// <summary>
		/// Puts back the colours captured at setup.
		/// </summary>
		private void RecoverSpriteRenderAlpha()
		{
			if (null == spriteRenderList) {
				return;
			}
			for (int i = 0; i < spriteRenderList.Count; i++) {
				SpriteRenderer sr = spriteRenderList[i];
				Color color = original_color_list[i];
				if (null != sr) {
					sr.color = color;
				}
			}        
		}

		/// <summary>
		/// Skips renderers whose names contain effect, Effect, shadow, dialog or UI, or equal hair
		/// or faceFeature, so the blink leaves them untouched.
		/// </summary>
		private void GetSpriteRender()
		{
			spriteRenderList = new List<SpriteRenderer>();
			original_color_list = new List<Color>();
			SpriteRenderer[] spriteRerders = GetComponentsInChildren<SpriteRenderer>();
			foreach (var renderer in spriteRerders) {
				if (!renderer.transform.name.Contains("effect") && !renderer.transform.name.Contains("Effect") &&
					!renderer.transform.name.Contains("shadow") && !renderer.transform.name.Contains("dialog") &&
					!renderer.transform.name.Equals("hair") && !renderer.transform.name.Equals("faceFeature") && !renderer.transform.name.Contains("UI")) {
						spriteRenderList.Add(renderer);
					original_color_list.Add(renderer.color);
				}
			}
		}

		/// 主克隆者将数据发送出去
		 public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info)
		{
			// Reads and writes must stay in the same order: the base data first, then one int
			// state hash.
			base.OnPhotonSerializeView(stream, info);


			if (stream.IsWriting)
			{
				CreatureAnimalStatePun syncData = (CreatureAnimalStatePun)entity_state;
				stream.SendNext(syncData.animator_cur_state);
			}
			else
			{
				CreatureAnimalStatePun syncData = (CreatureAnimalStatePun)entity_state;
				syncData.animator_cur_state = (int)stream.ReceiveNext();
			}
			
		}		



		/// <summary>
		/// Presses during a transition are ignored. The first chain starts a dash attack from run
		/// or sets "a" from attack-like states; the second starts or advances the attackA combo.
		/// </summary>
		void attackA()
		{
			if (demon_animator.IsInTransition(0)) {
				return;
			}

			AnimatorStateInfo animState = demon_animator.GetCurrentAnimatorStateInfo(0);
			demon_animator.SetBool("to_sp", false);
			demon_animator.SetBool("attack_2_skill", false);
			// From run a press becomes dashAttack rather than the combo.
			if (animState.fullPathHash == Animator.StringToHash("Base Layer.run"))
			{
				demon_animator.Play("dashAttack");
				demon_animator.SetBool("a", false);
			}else if (animState.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
			{
				demon_animator.SetBool("a", true);
				demon_animator.SetBool("a_aa", false);

			}else if (animState.fullPathHash == Animator.StringToHash("Base Layer.skill.skill"))
			{
				demon_animator.SetBool("a", true);
				demon_animator.SetBool("a_aa", false);

			}else if (animState.fullPathHash == Animator.StringToHash("Base Layer.jump_attack"))
			{
				demon_animator.SetBool("a", true);
				demon_animator.SetBool("a_aa", false);
			}else if (animState.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
			{
				demon_animator.SetBool("a", true);
				demon_animator.SetBool("a_aa", false);

			}
			if (animState.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.move"))
			{
				// Update(0f) applies the new state at once, so the current-state checks see
				// attackA right away.
				demon_animator.Play("attackA");
				demon_animator.Update(0f);
				demon_animator.SetBool("a_aa", false);
				demon_animator.SetBool("attack_2_skill", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA"))
			{
				Debug.Log("a_aa = true");
				demon_animator.SetBool("a_aa", true);
				demon_animator.SetBool("aa_aaa", false);
				demon_animator.SetBool("attack_2_skill", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA"))
			{
				demon_animator.SetBool("aa_aaa", true);
				demon_animator.SetBool("aaa_aaaa", false);
				demon_animator.SetBool("attack_2_skill", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA"))
			{
				demon_animator.SetBool("aaa_aaaa", true);
				demon_animator.SetBool("attack_2_skill", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.jump"))
			{
				demon_animator.Play("jump_attack");
				demon_animator.SetBool("a", false);
			}
		}


		/// <summary>
		/// During a transition toward idle, move or run, plays specialAction at once; otherwise it
		/// cross-fades from those states, or sets "to_sp" from combo, dash or skill states and
		/// clears the next combo link so the combo stops.
		/// </summary>
		void SP_Attack()
		{	

			AnimatorStateInfo animState = demon_animator.GetCurrentAnimatorStateInfo(0);
			AnimatorStateInfo animState_next = demon_animator.GetNextAnimatorStateInfo(0);
			if (demon_animator.IsInTransition(0))
			{
				if (animState_next.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
					animState_next.fullPathHash == Animator.StringToHash("Base Layer.move") ||
					animState_next.fullPathHash == Animator.StringToHash("Base Layer.run")) {
					demon_animator.Play("specialAction");
				}
				return;
			}

			demon_animator.SetBool("a", false);
			demon_animator.SetBool("attack_2_skill", false);
			if (animState.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.move") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.run"))
			{
				demon_animator.CrossFade("specialAction", 0.1f);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA"))
			{
				demon_animator.SetBool("to_sp", true);
				demon_animator.SetBool("a_aa", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA"))
			{
				demon_animator.SetBool("to_sp", true);
				demon_animator.SetBool("aa_aaa", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA"))
			{
				demon_animator.SetBool("to_sp", true);
				demon_animator.SetBool("aaa_aaaa", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
			{
				demon_animator.SetBool("to_sp", true);
				demon_animator.SetBool("a", false);

			}else if (animState.fullPathHash == Animator.StringToHash("Base Layer.skill.skill"))
			{
				demon_animator.SetBool("to_sp", true);
				demon_animator.SetBool("a", false);

			}
		}

		/// <summary>
		/// Mirrors SP_Attack for the skill: it starts directly from idle, move or run, or sets
		/// "attack_2_skill" from a combo or dash state and clears the competing links.
		/// </summary>
		void Skill()
		{
			AnimatorStateInfo animState = demon_animator.GetCurrentAnimatorStateInfo(0);
			AnimatorStateInfo animState_next = demon_animator.GetNextAnimatorStateInfo(0);

			if (demon_animator.IsInTransition(0))
			{
				if (animState_next.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
					animState_next.fullPathHash == Animator.StringToHash("Base Layer.move") ||
					animState_next.fullPathHash == Animator.StringToHash("Base Layer.run")) {
					demon_animator.Play("skill");
				}
				return;
			}

			demon_animator.SetBool("a", false);
			if (animState.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.move") || 
				animState.fullPathHash == Animator.StringToHash("Base Layer.run"))
			{
				demon_animator.Play("skill");
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA"))
			{
				demon_animator.SetBool("attack_2_skill", true);
				demon_animator.SetBool("to_sp", false);
				demon_animator.SetBool("a_aa", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA"))
			{
				demon_animator.SetBool("attack_2_skill", true);
				demon_animator.SetBool("to_sp", false);
				demon_animator.SetBool("aa_aaa", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA"))
			{
				demon_animator.SetBool("attack_2_skill", true);
				demon_animator.SetBool("to_sp", false);
				demon_animator.SetBool("aaa_aaaa", false);
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
			{
				demon_animator.SetBool("attack_2_skill", true);
				demon_animator.SetBool("to_sp", false);
				demon_animator.SetBool("a", false);
			}
		}

		/// <summary>
		/// Critical and team are set for every state, but damage fields change only for the listed
		/// states; any other state keeps the previous values.
		/// </summary>
		void setDamageInfo()
		{
			
			DamageInfo damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			damageInfo.critical = hero.propertiesInspector.critical;
			damageInfo.attacker_team_type = hero.MyTeamType;
			AnimatorStateInfo animState = demon_animator.GetCurrentAnimatorStateInfo(0);

			if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackA"))
			{
				// With a scabbard, the first combo hit is forced to critical 100 and triggers the
				// scabbard.
				if (hero.scabbard != null) {
					damageInfo.critical = 100;
					hero.scabbard.Trigger();
				}
				// Example: demon_damage 20 and Attack 30 give 45 here, 50 for AAA, 60 for AAAA, 50
				// for a dash, 40 for specialAction and 65 for the skill; values are truncated by
				// the int cast.
				damageInfo.damage = (int)((demon_damage+ hero.Attribute.Attack) * 0.9f);
				damageInfo.damage_width = 0.4f;
				damageInfo.hard_value = 4;
				damageInfo.back_dis = 0.5f;
				damageInfo.attack_effect = "beSlashed_s";
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAA"))
			{
				damageInfo.damage = (int)((demon_damage + hero.Attribute.Attack) * 0.9f);
				damageInfo.damage_width = 0.4f;
				damageInfo.hard_value = 4;
				damageInfo.back_dis = 0.5f;
				damageInfo.attack_effect = "beSlashed_s";
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAA"))
			{
				damageInfo.damage = (int)((demon_damage + hero.Attribute.Attack) * 1f);
				damageInfo.damage_width = 0.4f;
				damageInfo.hard_value = 5;
				damageInfo.back_dis = 0.7f;
				damageInfo.attack_effect = "beStab";
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.attack.attackAAAA"))
			{
				damageInfo.damage = (int)((demon_damage + hero.Attribute.Attack) * 1.2f);
				damageInfo.damage_width = 0.6f;
				damageInfo.hard_value = 20;
				damageInfo.back_dis = 0.7f;
				damageInfo.attack_effect = "beHit";
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
			{
				damageInfo.damage = (demon_damage + hero.Attribute.Attack);
				damageInfo.damage_width = 0.5f;
				damageInfo.hard_value = 25;
				damageInfo.back_dis = 0.5f;
				damageInfo.attack_effect = "beHit";
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.jump_attack"))
			{
				damageInfo.damage = (demon_damage + hero.Attribute.Attack);
				damageInfo.damage_width = 0.4f;
				damageInfo.hard_value = 5;
				damageInfo.back_dis = 0.4f;
				damageInfo.attack_effect = "beSlashed_s";
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
			{
				damageInfo.damage = (int)((demon_damage + hero.Attribute.Attack) * 0.8f);
				damageInfo.damage_width = 0.4f;
				damageInfo.hard_value = 4;
				damageInfo.back_dis = 0.3f;
				damageInfo.attack_effect = "beStab";
			}
			else if (animState.fullPathHash == Animator.StringToHash("Base Layer.skill.skill"))
			{
				damageInfo.damage = (int)((demon_damage + hero.Attribute.Attack) * 1.3f);
				damageInfo.damage_width = 0.8f;
				damageInfo.hard_value = 25;
				damageInfo.back_dis = 0.5f;
				damageInfo.attack_effect = "beHit";
			}
		}

		/// <summary>
		/// Passes the string argument unchanged to the hero's DashFront.
		/// </summary>
		[DoNotRenameAttribute]
		void DashFront(string speed_duration) {
			hero.DashFront(speed_duration);
		}


		/// <summary>
		/// Depth-first walk of the hero's hierarchy; sr_list keeps only the renderers enabled right
		/// now, so the ones hidden before the form stay hidden after it.
		/// </summary>
		void setup_sr_list(Transform t)
		{
			SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
			if (sr != null)
			{
				sr_all_list.Add(sr);
				if (sr.enabled)
				{
					sr_list.Add(sr);
				}
			}
			for (int i = 0; i < t.childCount; i++)
			{
				Transform child = t.GetChild(i);
				setup_sr_list(child);
			}
		}

		/// <summary>
		/// LateUpdate runs after every Update, so any hero sprite re-enabled this frame is hidden
		/// again. Dialog, sign and head or PvP UI renderers are left visible.
		/// </summary>
		void LateUpdate()
		{
			if (!isDemonOver && isDemonStart) {
				for (int i = 0; i < sr_all_list.Count; i++) {
					SpriteRenderer sr = sr_all_list[i];
					if (sr != null && !sr.transform.name.Equals("dialogBox") && !sr.transform.name.Equals("sign") && 
						!sr.transform.name.Equals("UI_head_tips") && !sr.transform.name.Equals("UI_pvp_hp")) {
						sr.enabled = false;
					}
				}
			}
		}

		public void RecoverHero()
		{
			// Targets all clients, the caller included, so every copy restores the hero.
			photonView.RPC("RpcRecoverHero", RpcTarget.All, new object[]{});
		}

		[PunRPC, DoNotRenameAttribute]
		protected void RpcRecoverHero()
		{
			// Setting this first stops LateUpdate from hiding the sprites that are re-enabled
			// below.
			isDemonOver = true;

			for (int i = 0; i < sr_list.Count; i++) {
				SpriteRenderer sr = sr_list[i];
				if (sr != null) {
					sr.enabled = true;
				}
			}
			GameObject summonEffect =  ddSystem.effectsMgr.getEffectByName("summon_effect");
			Vector3 pos = transform.position;
			pos.y -= 0.1f;
			summonEffect.transform.position = pos;

			hero.GetComponent<HumanAppearance>().ShowWeapon();


			// Deactivates every child of the demon so it disappears while the delayed end runs.
			for (int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).gameObject.SetActive(false);
			}

			CharacterAttackSub.GetInstance().removeObserver(this);

			StartCoroutine(recoverHeroEnd());
		}

		/// <summary>
		/// After 0.3 s every client tells the hero the form is over, but only the owner broadcasts
		/// DestorySelf to this object and its children.
		/// </summary>
		IEnumerator recoverHeroEnd()
		{
			yield return new WaitForSeconds(0.3f);

			hero.DemonOver();

			if (IsOwner) {
				BroadcastMessage("DestorySelf");
			}
		}

		public void HandleInput(InputController.KeyType input)
		{
            // Input is ignored before setup and after the form ends.
            if (!isDemonStart || isDemonOver)
            {
                return;
            }

			AnimatorStateInfo animState = demon_animator.GetCurrentAnimatorStateInfo(0);
			// Movement and jumping only apply in idle, move, run or the jump states; each call
			// adds demon_true_speed to the hero's move offsets.
			if (animState.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.move") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.run") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.jump") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.jump_attack") ||
				animState.fullPathHash == Animator.StringToHash("Base Layer.jump_attack_end")
				)
			{
				switch (input)
				{
					case InputController.KeyType.Up:
						hero.moveHandler.offset_y += demon_true_speed;
						break;
					case InputController.KeyType.Down:
						hero.moveHandler.offset_y -= demon_true_speed;
						break;
					case InputController.KeyType.Left:
						hero.moveHandler.offset_x -= demon_true_speed;

						// needTurn is set when the offset points against the facing; for example,
						// facing right (dir > 0) and pressing Left makes offset_x negative, so
						// needTurn is true.
						if (hero.moveHandler.offset_x < 0 && hero.getDir() > 0)
						{
							hero.moveHandler.needTurn = true;
						}
						else
						{
							hero.moveHandler.needTurn = false;
						}
						break;
					case InputController.KeyType.Right:
						hero.moveHandler.offset_x += demon_true_speed;
						if (hero.moveHandler.offset_x > 0 && hero.getDir() < 0)
						{
							hero.moveHandler.needTurn = true;
						}
						else
						{
							hero.moveHandler.needTurn = false;
						}
						break;
					case InputController.KeyType.Jump:
						// Jumps only when not talking, not already jumping, and HeroAnim.jump
						// accepts it.
						if (!hero.m_isTalking && !hero.IsJumping && hero.GetComponent<HeroAnim>().jump())
						{
							hero.Jump();
						}
                        break;
				}

			}

			// This switch runs in any state, so attack, skill and pickup keys work even while the
			// movement block above is skipped.
			switch (input)
			{
				case InputController.KeyType.Up:
				case InputController.KeyType.Down:
				case InputController.KeyType.Left:
				case InputController.KeyType.Right:
					demon_animator.SetBool("to_move", true);
					reset_to_move_timer = 0.2f;

					break;
				case InputController.KeyType.Attack:

					if (!hero.m_isTalking)
					{
						// In combo mode a press within 0.25 s of the last accepted one returns
						// without updating the stamp, so rapid presses are measured from the last
						// accepted press.
						if (GameSettingMgr.singleton.isUseCombo) {
							if (Time.realtimeSinceStartup - attackIntervalTimer < attackInterval) {
								return;
							}
						}
						attackA();
						attackIntervalTimer = Time.realtimeSinceStartup;
					}
					break;
				case InputController.KeyType.SP_ATK:
					if (!hero.m_isTalking)
					{
						SP_Attack();
						demon_animator.SetBool("sp_over", true);
					}
					break;
				case InputController.KeyType.PickUp:
					// Saving a dying hero takes priority over picking up an item.
					if (hero.AnotherDyingHero != null)
					{
						hero.beginSaveMan();
					}
					else
					{
						if (hero.FocusItemOnGround != null || hero.FocusSceneItem != null)
						{
							hero.Talking(pickUpDialog[GameSettingMgr.singleton.language], true, false, false);
						}
					}
					break;
				case InputController.KeyType.Skill:
					if (!hero.m_isTalking)
					{
						Skill();
					}
					break;

			}
		}


		#region Observer implementation

		public void onNotify(ObEvent obEvent)
		{
			switch (obEvent.type)
			{
				case ObEventType.BeforeStageChange:
					// Before the stage changes, the demon moves under the system object; after the
					// change it goes back under the new stage's other_layer.
					this.transform.parent = this.ddSystem.transform;
					break;
				case ObEventType.StageChanged:
					this.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
					break;
			}
		}

		#endregion

		#region save state
		/// <summary>
		/// Saves the animator's state hash, normalizedTime and loop flag along with the flags and
		/// timers that Update uses.
		/// </summary>
		public override void SetSaveState (DrareRix.TorritroStateObject saveDict) {
			base.SetSaveState (saveDict);

			saveDict.SetAttribute ("animFullPathHash", demon_animator.GetCurrentAnimatorStateInfo (0).fullPathHash);
			saveDict.SetAttribute ("normalizedTime", demon_animator.GetCurrentAnimatorStateInfo (0).normalizedTime);
			saveDict.SetAttribute ("loop", demon_animator.GetCurrentAnimatorStateInfo (0).loop);
			saveDict.SetAttribute ("isDemonStart", isDemonStart);
			saveDict.SetAttribute ("isDemonOver", isDemonOver);
			saveDict.SetAttribute ("lastFrame_pos", lastFrame_pos);
			saveDict.SetAttribute ("demon_move_timer", demon_move_timer);
			saveDict.SetAttribute ("demon_true_speed", demon_true_speed);
			saveDict.SetAttribute ("move_smoke_timer", move_smoke_timer);
			saveDict.SetAttribute ("reset_to_move_timer", reset_to_move_timer);
			saveDict.SetAttribute ("isInit", isInit);
			saveDict.SetAttribute ("reviveTag", reviveTag);
			saveDict.SetAttribute ("attackIntervalTimer", attackIntervalTimer);
		}

		public override void RestoreState (DrareRix.TorritroStateObjectRestore saveDict) {
			base.RestoreState (saveDict);

			if (demon_animator) {
				int animFullPathHash = default(int);
				float normalizedTime = default(float);
				bool loop = default(bool);
				saveDict.TryGetAttribute ("animFullPathHash", out animFullPathHash);
				saveDict.TryGetAttribute ("normalizedTime", out normalizedTime);
				saveDict.TryGetAttribute ("loop", out loop);

				// A normalizedTime above 1 is played at 1, so 2.3 resumes at the end of the clip;
				// otherwise a looping state is wrapped by modulo 1 (1.0 becomes 0) and 0.6 resumes
				// at 0.6.
				if (normalizedTime > 1f) {
					demon_animator.Play (animFullPathHash, 0, 1f);
				} else {
					if (loop) {
						normalizedTime %= 1f;
					}
					demon_animator.Play (animFullPathHash, 0, normalizedTime);
				}
			}

			// These are restored in the same keys used by SetSaveState.
			saveDict.TryGetAttribute ("isDemonStart", out isDemonStart);
			saveDict.TryGetAttribute ("isDemonOver", out isDemonOver);
			saveDict.TryGetAttribute ("lastFrame_pos", ref lastFrame_pos);
			saveDict.TryGetAttribute ("demon_move_timer", out demon_move_timer);
			saveDict.TryGetAttribute ("demon_true_speed", out demon_true_speed);
			saveDict.TryGetAttribute ("move_smoke_timer", out move_smoke_timer);
			saveDict.TryGetAttribute ("reset_to_move_timer", out reset_to_move_timer);
			saveDict.TryGetAttribute ("isInit", out isInit);
			saveDict.TryGetAttribute ("reviveTag", out reviveTag);
			saveDict.TryGetAttribute ("attackIntervalTimer", out attackIntervalTimer);
		}
		#endregion
	}
}
