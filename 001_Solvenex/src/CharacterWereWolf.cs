/*
 * Turns a hero into a networked wolf form: it follows the hero's position and facing, hides the
 * hero's sprites, drives its own animator from the hero's animator states, and turns input into
 * movement on the hero's move handler. Start registers with three observer subjects and starts a
 * coroutine that finds the hero's PhotonView from the instantiation data, calls setup, adds a PvP
 * outline and caches sprite colours; only then is isInit set. On the owner, Update drives the wolf
 * animator, ramps speed and counts down duration until RpcRecoverHero goes to all clients. Other
 * clients copy the animator state hash that OnPhotonSerializeView sends. A change of wolf state
 * refreshes the damage object, attacks made during specialAction heal the hero, and SetSaveState
 * and RestoreState use matching keys.
 */
using UnityEngine; using System.Collections; using System.Collections.Generic; using DrareRix; using Photon.Pun; namespace Solvenex { public class CharacterWereWolf :Entity, Observer{

	/// <summary>
	/// duration is the length of the form in seconds; wolf_timer counts up toward it in Update on
	/// the owner.
	/// </summary>
	public float duration;private float wolf_timer;
	/// <summary>
	/// Share of a hit's real damage given back as HP during specialAction, using integer maths: at
	/// 50, a 37-damage hit heals 37*50/100 = 18.
	/// </summary>
	public int wolf_special_attack_healing_percent = 50;
	/// <summary>
	/// Added to hero.Attribute.Attack before setDamageInfo applies each attack's multiplier.
	/// </summary>
	public float wolf_damage;
	/// <summary>
	/// Base speed; Update scales it into wolf_true_speed, which HandleInput adds to the hero's move
	/// offsets.
	/// </summary>
	public float wolf_move_speed;
	private Hero hero;
	private HeroAnim heroAnim;
	private Animator hero_animator;
	private Animator wolf_animator;
	/// <summary>
	/// Hero sprite renderers that were enabled at setup; recovery re-enables only these.
	/// </summary>
	private List<SpriteRenderer> sr_list;
	/// <summary>
	/// Every sprite renderer under the hero; LateUpdate turns most of them off each frame while the
	/// form lasts.
	/// </summary>
	private List<SpriteRenderer> sr_all_list;
	/// <summary>
	/// isWolfStart is set by setup and isWolfOver by recovery or destruction; most per-frame work
	/// runs only while the first is true and the second false.
	/// </summary>
	private bool isWolfStart;
	private bool isWolfOver;
	/// <summary>
	/// Position at the end of the last Update, compared each frame to tell whether the wolf moved.
	/// </summary>
	private Vector3 lastFrame_pos;
	private float wolf_move_timer;
	private float wolf_true_speed;
	private float move_smoke_timer;
	/// <summary>
	/// Added to the hero's noumenon local y to give the wolf's noumenon height.
	/// </summary>
	private float hero_and_wolf_noumenon_diff_y = 0.244f;
	/// <summary>
	/// Wolf state from the previous frame; a different hash this frame triggers setDamageInfo.
	/// </summary>
	private AnimatorStateInfo lastFrame_wolf_animState;
	/// <summary>
	/// Counts down from 0.15 s after each direction input and clears the "to_move" bool when it
	/// runs out.
	/// </summary>
	private float reset_to_move_timer;
	/// <summary>
	/// Throttles the PVE check for living monsters to once per second.
	/// </summary>
	private float check_enemiesOver_timer;
	/// <summary>
	/// Localised line the hero says when pick-up is pressed in wolf form, indexed by language.
	/// </summary>
	private DictionaryOfGameLanguageAndString pickUpDialog;
	/// <summary>
	/// Becomes true only after the PhotonView coroutine links the hero, so Update destroys the wolf
	/// for a missing hero only after that link existed.
	/// </summary>
	private bool isInit;
	private float boxCollider_hideTimer;
	/// <summary>
	/// spriteRenderList and original_color_list run in parallel: index i in one matches index i in
	/// the other.
	/// </summary>
	private List<SpriteRenderer> spriteRenderList;
	private List<Color> original_color_list;
	/// <summary>
	/// Real time of the last accepted attack press; with combo enabled, presses less than
	/// attackInterval after it are dropped.
	/// </summary>
	private float attackIntervalTimer = 0.0f;
	float attackInterval = 0.25f;
	/// <summary>
	/// Update and OnPhotonSerializeView cast entity_state to CreatureAnimalStatePun; wrapping it
	/// here after base.Awake is what lets those casts succeed.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		entity_state = new CreatureAnimalStatePun(entity_state);
	}
	/// <summary>
	/// Reports the hero's ping once the hero is known, and falls back to the base value while the
	/// coroutine is still searching.
	/// </summary>
	public override int SelfPing
	{
		get {
			if(hero != null)
				return hero.SelfPing;
			else
				return base.SelfPing;
		}
	}
	/// <summary>
	/// Observers added here are removed in ClearSelfFromSub, which OnDestroy calls; the attack
	/// observer is also removed earlier by RpcRecoverHero.
	/// </summary>
	protected override void Start(){
		base.Start();
		// onNotify moves the wolf out of this layer before a stage change and back into the new
		// stage's layer afterwards.
		transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;

		wolf_animator = GetComponent<Animator>();
		// Seeds the previous-frame state so the first Update compares against the real current
		// state.
		lastFrame_wolf_animState = wolf_animator.GetCurrentAnimatorStateInfo(0);
		pickUpDialog = NpcDialogCtrl.Instance.wolf_pick_dialog[0];
		CharacterAttackSub.GetInstance().addObserver(this);
		BeforeStageChangeSub.getInstance().addObserver(this);
		StageChangedSub.getSingleton().addObserver(this);

		StartCoroutine(DelayToGetPhotonView());
	}
	/// <summary>
	/// The token read from the instantiation data carries the hero's view id; the loop polls once
	/// per frame until that view exists and has no timeout.
	/// </summary>
	private IEnumerator DelayToGetPhotonView()
	{
		EntityToken et = new EntityToken(photonView.InstantiationData);
		PhotonView p_view = PhotonView.Find(et.sync_view_id);
		while(null == p_view)
		{
			yield return new WaitForEndOfFrame();
			p_view = PhotonView.Find(et.sync_view_id);
		}
		hero = p_view.GetComponent<Hero>();
		// Tells the hero which object is its wolf before setup hides the hero's sprites and
		// weapon.
		hero.SetCharacterWerewolf(gameObject);
		setup(hero);
		// In PvP the outline colour comes from casting the hero's team type to the outline colour
		// enum, and the hero's view is set as its owner.
		if(ddSystem.pvpMgr.getIsPVPMode)
		{
			if(null != NoumenonTransform)
			{
				Outline outline = NoumenonTransform.gameObject.AddComponent<Outline>();
				outline.color = (Outline.OutlineColorType)hero.MyTeamType;
				outline.owner_photonview = hero.photonView;
			}
			else
				Debug.LogError(gameObject.name + " noumenon is empty");
		}

		// Sprites are cached after setup, and isInit is set last.
		GetSpriteRender();
		isInit = true;
	}
	/// <summary>
	/// Caches the hero's animator and HeroAnim, collects the hero's sprites, marks the form as
	/// started, snaps position and facing to the hero, and shows a summon effect 0.1 below the
	/// wolf.
	/// </summary>
	public void setup(Hero h)
	{
		hero = h;
		hero_animator = h.GetComponent<Animator>();
		heroAnim = h.GetComponent<HeroAnim>();
		sr_list = new List<SpriteRenderer>();
		sr_all_list = new List<SpriteRenderer>();
		setup_sr_list(h.transform);
		isWolfStart = true;
		transform.position = hero.transform.position;
		changeDir(hero.getDir());

		// Looks the system object up by name; RpcRecoverHero uses the ddSystem field for the same
		// effect.
		GameObject effect = GameObject.Find("system").GetComponent<DDSystem>().effectsMgr.getEffectByName("summon_effect");
		Vector3 pos = transform.position;
		pos.y -= 0.1f;
		effect.transform.position = pos;

		h.GetComponent<HumanAppearance>().HideWeapon ();
	}
	protected override void Update()
	{
		base.Update();

		// Before init the hero may not be linked yet, so the frame is skipped; after init a
		// missing hero means the wolf removes itself.
		if(hero == null)
		{
			if(isInit)
				DestorySelf();
			return;
		}

		// Runs on every client: the wolf sits 0.05 below the hero, and its noumenon sits 0.244
		// above the hero's; with a hero noumenon at y 0.5, the wolf's is at 0.744.
		if(isWolfStart)
		{
			Vector3 heroPos = hero.transform.position;
			heroPos.y -= 0.05f;
			transform.position = heroPos;

			changeDir(hero.getDir());

			Vector3 hero_noumenon_pos = hero.transform.Find("noumenon").localPosition;
			Vector3 wolf_noumenon_pos = transform.Find("noumenon").localPosition;
			wolf_noumenon_pos.y = hero_noumenon_pos.y + hero_and_wolf_noumenon_diff_y;
			transform.Find("noumenon").localPosition = wolf_noumenon_pos;		
		}
		// Only the owner drives the animator; other clients get the state from the sync section at
		// the end of Update.
		if(IsOwner && !isWolfOver && isWolfStart)
		{
			AnimatorStateInfo hero_animState = hero_animator.GetCurrentAnimatorStateInfo(0);
			AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0); 
			AnimatorStateInfo wolf_nextState = wolf_animator.GetNextAnimatorStateInfo (0);
			AnimatorStateInfo hero_nextState = hero_animator.GetNextAnimatorStateInfo (0); 

			// Moving starts "move" only from idle, when specialAction isn't next, the hero can
			// move and no hit or fall is coming; heroAnim.move keeps the hero's animator in step.
			if(lastFrame_pos != transform.position)
			{
				if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.idle") &&  wolf_nextState.fullPathHash != Animator.StringToHash("Base Layer.specialAction")
					&& heroAnim.IsCanMove() && hero_nextState.fullPathHash != Animator.StringToHash("Base Layer.beAttackedA") 
					&& hero_nextState.fullPathHash != Animator.StringToHash("Base Layer.beAttackedB") && hero_nextState.fullPathHash != Animator.StringToHash("Base Layer.fellDown"))
				{
					wolf_animator.Play ("move");
					heroAnim.move();
				}
			}
			else
			{
				// Standing still fades move or run back to idle, but not in the middle of a
				// transition.
				if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.move") || wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.run"))
				{
					if (!wolf_animator.IsInTransition(0))
						wolf_animator.CrossFade ("idle", 0.1f);
				}
			}

			// Acceleration timer: one second of move switches to run, run lets the timer grow to
			// about 1.5, and any other state drains it at twice the rate.
			if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.move"))
			{
				wolf_move_timer += Time.deltaTime;
				if(wolf_move_timer > 1.0f)
				{
					if (!wolf_animator.IsInTransition(0))
					wolf_animator.CrossFade ("run", 0.1f);

				}
			}
			else if(wolf_currstate.fullPathHash == Animator.StringToHash("Base Layer.run"))
			{
				if(wolf_move_timer < 1.5f)
					wolf_move_timer += Time.deltaTime;
			}
			else
			{
				if(wolf_move_timer > 0)
					wolf_move_timer -= Time.deltaTime * 2;
			}
			// Speed factor is 0.7 + 0.3 times the timer: 0.7 at rest, 1.0 after one second, and
			// about 1.15 at the 1.5 cap in run.
			float wolf_acce_ratio = wolf_move_timer / 1.0f;
			wolf_true_speed = (0.7f + 0.3f * wolf_acce_ratio) * wolf_move_speed;

			// Copies the hero's coming jump, unless the wolf is already heading into jump or
			// jump_attack.
			if(hero_nextState.fullPathHash == Animator.StringToHash ("Base Layer.jump"))
			{
				if(wolf_nextState.fullPathHash != Animator.StringToHash ("Base Layer.jump")
				   && wolf_nextState.fullPathHash != Animator.StringToHash("Base Layer.jump_attack"))
					wolf_animator.Play ("jump");
			}

			// These three checks return the wolf to idle from jump, jump_attack_end or fellDown
			// once the hero is idle or moving again.
			if(hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.idle") ||
				hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.move"))
			{
				if(wolf_currstate.fullPathHash == Animator.StringToHash("Base Layer.jump"))
					wolf_animator.Play ("idle");
			}
			if(hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.idle") ||
				hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.move"))
			{
				if(wolf_currstate.fullPathHash == Animator.StringToHash("Base Layer.jump_attack_end"))
					wolf_animator.Play ("idle");
			}
			if(hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.idle") ||
				hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.move"))
			{
				if(wolf_currstate.fullPathHash == Animator.StringToHash("Base Layer.fellDown"))
					wolf_animator.Play ("idle");
			}

			// Hero reactions in order of priority: die, then a coming fall (which also starts the
			// blink after 0.4 s), then either hit state.
			if(hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.die"))
			{
				if(wolf_currstate.fullPathHash != Animator.StringToHash ("Base Layer.die"))
					wolf_animator.Play ("die");
			}
			else if(hero_nextState.fullPathHash == Animator.StringToHash ("Base Layer.fellDown"))
			{
				if(wolf_nextState.fullPathHash != Animator.StringToHash ("Base Layer.fellDown"))
				{
					wolf_animator.CrossFade ("fellDown", 0.1f);
					StartCoroutine (Lie (0.4f));
				}
			}
			else if(hero_animState.fullPathHash == Animator.StringToHash("Base Layer.beAttackedA"))
			{
				if(wolf_currstate.fullPathHash != Animator.StringToHash ("Base Layer.beAttackedA"))
					wolf_animator.Play ("beAttackedA");
			}
			else if(hero_animState.fullPathHash == Animator.StringToHash("Base Layer.beAttackedB"))
			{
				if(wolf_currstate.fullPathHash != Animator.StringToHash ("Base Layer.beAttackedB"))
					wolf_animator.Play ("beAttackedB");
			}

			// Revive is copied only from fellDown and only when no transition is running.
			if (!wolf_animator.IsInTransition (0) && hero_animState.fullPathHash == Animator.StringToHash ("Base Layer.revive") && wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.fellDown"))
			{
				wolf_animator.CrossFade ("revive", 0.1f);
			}

			// The special-status Wolf PvP mode stops the countdown; RpcRecoverHero makes the same
			// check and ignores the call in that mode.
			bool isNeedCountDown = true;
			if (GameSettingMgr.singleton.gameMode == GameMode.PVP_SpecialStatus && ddSystem.pvpMgr.pvpMode as PVPSpecialStatusMode != null && (ddSystem.pvpMgr.pvpMode as PVPSpecialStatusMode).GetStatusType () == PVPSpecialStatusMode.StatusType.Wolf)
			{
				isNeedCountDown = false;
			}
			if (isNeedCountDown)
			{
				// In PVE, while more than 10 s remain, a check once a second for living monsters
				// can cut the rest to 8 s; with duration 30 and timer 5, a cleared stage sets the
				// timer to 22.
				if (GameSettingMgr.singleton.gameMode == GameMode.PVE && duration - wolf_timer > 10.0f)
				{
					check_enemiesOver_timer -= Time.deltaTime;
					if (check_enemiesOver_timer < 0.0f)
					{
						check_enemiesOver_timer = 1.0f;
						bool isEnemiesClear = true;
						for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
						{
							Monster monster = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<Monster>();
							if (monster != null && monster.IsAlive)
							{
								isEnemiesClear = false;
								break;
							}
						}
						if (isEnemiesClear)
						{
							wolf_timer = duration - 8.0f;
						}
					}

				}
				wolf_timer += Time.deltaTime;
				// The end waits until the wolf is idle, moving or running, so an attack, jump or
				// hit finishes first; this check runs each frame until that holds, and the RPC
				// makes every client restore the hero.
				if (wolf_timer > duration)
				{
					if (wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.idle")
						|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.move")
						|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.run"))
					{
						photonView.RPC ("RpcRecoverHero", RpcTarget.All);
					}
				}
			}
		}

		// Dust runs on every client; the timer is reset only in move or run, so it stays negative
		// elsewhere and dust appears on the first move or run frame.
		if(!isWolfOver && isWolfStart)
		{
			move_smoke_timer -= Time.deltaTime;
			if(move_smoke_timer < 0.0f)
			{
				AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0); 
				if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.move"))
				{
					// Walking dust every 0.2 to 0.4 s, running dust every 0.1 to 0.2 s.
					move_smoke_timer = UnityEngine.Random.Range(0.2f, 0.4f);
					GameObject movingEffect = ddSystem.effectsMgr.getEffectByName("movingEffect" , transform.localPosition, 5);
					movingEffect.transform.localPosition = transform.localPosition;
				}
				else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.run"))
				{
					move_smoke_timer = UnityEngine.Random.Range(0.1f, 0.2f);
					GameObject runningEffect = ddSystem.effectsMgr.getEffectByName("runningEffect" , transform.localPosition, 5);
					runningEffect.transform.localPosition = transform.localPosition;
				}
			}
		}

		// Any state change, including one set by the network, refreshes the damage object for the
		// new state.
		if(lastFrame_wolf_animState.fullPathHash != wolf_animator.GetCurrentAnimatorStateInfo(0).fullPathHash)
		{
			setDamageInfo();
		}
		lastFrame_wolf_animState = wolf_animator.GetCurrentAnimatorStateInfo(0);
		// Each direction press renders the 0.15 s window anew, so "to_move" stays true while input
		// keeps coming and clears 0.15 s after it stops.
		if(reset_to_move_timer > 0.0f)
		{
			reset_to_move_timer -= Time.deltaTime;
			if(reset_to_move_timer <= 0.0f)
			{
				wolf_animator.SetBool ("to_move", false);
				reset_to_move_timer = 0.0f;
			}
		}

		// Recorded after the movement checks so next frame's comparison covers exactly one frame.
		lastFrame_pos = transform.position;
		#region  Pun2??????????????????
		CreatureAnimalStatePun ca_state = (CreatureAnimalStatePun)entity_state;
		if(!IsOwner)
		{
			// Other clients fade to the received state only when not in a transition and the state
			// differs; a received fellDown also starts the blink with no delay.
			if(!wolf_animator.IsInTransition (0))
			{
				if (wolf_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != ca_state.animator_cur_state)
				{
					wolf_animator.CrossFade (ca_state.animator_cur_state, 0.05f);
					if(ca_state.animator_cur_state != Animator.StringToHash("Base Layer.idle"))
					{
						if(ca_state.animator_cur_state == Animator.StringToHash("Base Layer.fellDown"))
						{
							wolf_animator.CrossFade (ca_state.animator_cur_state, 0.05f);
							StartCoroutine(Lie (0.0f));
						}
						else if(ca_state.animator_cur_state == Animator.StringToHash("Base Layer.move"))
						{
							wolf_animator.CrossFade (ca_state.animator_cur_state, 0.05f);
						}
						
					}
				}
			}
		}
		else 
		{
			AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0); 
			AnimatorStateInfo wolf_nextState = wolf_animator.GetNextAnimatorStateInfo (0);
			// During a transition the owner sends the target state, so other clients head to where
			// the owner is going, not where it is leaving from.
			if(wolf_animator.IsInTransition(0))
			{
				if(ca_state.animator_cur_state != wolf_nextState.fullPathHash)
				{
					ca_state.animator_cur_state = wolf_nextState.fullPathHash;
				}
			}
			else 
			{
				if(ca_state.animator_cur_state != wolf_currstate.fullPathHash)
				{
					ca_state.animator_cur_state = wolf_currstate.fullPathHash;
				}
			}
		}
		#endregion
	}
	/// <summary>
	/// After the delay, blinks the wolf's cached sprites for about 1.7 s: 0.06 s at alpha 0.18,
	/// then 0.25 s fully shown, repeating about five times, then restores the stored colours.
	/// </summary>
	private IEnumerator Lie(float delay_time = 0.4f)
	{
		yield return new WaitForSeconds(delay_time);
		float invincible_timer = 0;
		float sr_alpha = 0.18f;
		float change_timer = 0.0f;
		bool isHide = true;
		SetSpriteRenderAlpha(sr_alpha);
		while(invincible_timer <= 1.7f)
		{
			invincible_timer += Time.deltaTime;
			change_timer += Time.deltaTime;
			if(isHide == false && change_timer >= 0.25f)
			{
				sr_alpha = 0.18f;
				isHide = true;
				change_timer = 0.0f;
				SetSpriteRenderAlpha(sr_alpha);
			}
			else if(isHide == true && change_timer >= 0.06f)
			{
				sr_alpha = 1.0f;
				isHide = false;
				change_timer = 0.0f;
				SetSpriteRenderAlpha(sr_alpha);
			}
			yield return new WaitForEndOfFrame();
		}
		RecoverSpriteRenderAlpha();
	}
	/// <summary>
	/// Keeps each renderer's stored RGB and changes only alpha; renderers that no longer exist are
	/// skipped so the lists stay aligned.
	/// </summary>
	private void SetSpriteRenderAlpha(float alpha)
	{
		for (int i = 0; i < spriteRenderList.Count; i++)
		{
			SpriteRenderer spriteRender = spriteRenderList[i];
			Color color = original_color_list[i];
			color.a = alpha;
			if (null != spriteRender)
			{
				spriteRender.color = color;
			}
		}
	}
	private void RecoverSpriteRenderAlpha()
	{
		// The lists are built only after the PhotonView coroutine ends, so a restore before that
		// does nothing.
		if (spriteRenderList == null)
			return;
		for (int i = 0; i < spriteRenderList.Count; i++)
		{
			SpriteRenderer spriteRender = spriteRenderList[i];
			Color color = original_color_list[i];
			if (null != spriteRender)
			{
				spriteRender.color = color;
			}
		}
	}
	/// <summary>
	/// Collects the wolf's own child sprites, leaving out effects, shadows, dialogs, UI and the
	/// exact names hair and faceFeature, and stores each starting colour at the same index; the
	/// call without arguments skips inactive objects.
	/// </summary>
	private void GetSpriteRender()
	{
		spriteRenderList = new List<SpriteRenderer>();
		original_color_list = new List<Color>();

		SpriteRenderer[] sra = GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer sr in sra)
		{
			if (sr.transform.name.Contains("effect") || sr.transform.name.Contains("Effect") || sr.transform.name.Contains("shadow")
				|| sr.transform.name.Contains("dialog") || sr.transform.name.Equals("hair") || sr.transform.name.Equals("faceFeature") || sr.transform.name.Contains("UI"))
			{
				continue;
			}
			spriteRenderList.Add(sr);
			original_color_list.Add(sr.color);
		}
	}

	/// <summary>
	/// After the base data, the owner writes one int state hash and readers read it back in the
	/// same order; both sides must stay in step.
	/// </summary>
	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView (stream, info);
		if (stream.IsWriting)
		{
			//We own this player: send the others our data
			CreatureAnimalStatePun ca_state = (CreatureAnimalStatePun)entity_state;
			stream.SendNext(ca_state.animator_cur_state);
		}
		else
		{
			//Network player, receive data
			CreatureAnimalStatePun ca_state = (CreatureAnimalStatePun)entity_state;
			ca_state.animator_cur_state = (int)stream.ReceiveNext();
		}
	}

	/// <summary>
	/// Ignored before setup and after recovery; the first switch moves only in idle, move, run or
	/// the jump states, while the second handles flags and actions in any state.
	/// </summary>
	public void HandleInput(InputController.KeyType input)
	{
		if(isWolfStart == false || isWolfOver == true)
			return;
		AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0); 
		if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.idle")
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.move")
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.run")
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.jump")
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.jump_attack")
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.jump_attack_end"))
		{
			switch(input)
			{
				case InputController.KeyType.Up:
					// Movement goes through the hero's move handler, so the hero moves and the
					// wolf follows in Update.
					hero.moveHandler.offset_y += wolf_true_speed;
					break;
				case InputController.KeyType.Down:
					hero.moveHandler.offset_y -= wolf_true_speed;
					break;
				case InputController.KeyType.Left:
					hero.moveHandler.offset_x -= wolf_true_speed;
					// Turning is requested only when the offset points against the hero's facing:
					// facing right (dir > 0) and pressing Left makes offset_x negative and sets
					// needTurn.
					if(hero.moveHandler.offset_x < 0 && hero.getDir() > 0)
						hero.moveHandler.needTurn = true;
					else
						hero.moveHandler.needTurn = false;
					break;
				case InputController.KeyType.Right:
					hero.moveHandler.offset_x += wolf_true_speed;
					if(hero.moveHandler.offset_x > 0 && hero.getDir() < 0)
						hero.moveHandler.needTurn = true;
					else
						hero.moveHandler.needTurn = false;
					break;		
				case InputController.KeyType.Jump:
					// A jump needs the hero not talking and not jumping, and HeroAnim.jump must
					// agree; the wolf then uses a fixed 1.3 height and 0.65 s time.
					if(!hero.m_isTalking && !hero.IsJumping && hero.GetComponent<HeroAnim>().jump())
					{
						hero.SetOnceJumpHeightAndTime(1.3f, 0.65f);
						hero.Jump();
					}
					break;
			}
		}
		switch(input)
		{
			case InputController.KeyType.Up:
			case InputController.KeyType.Down:
			case InputController.KeyType.Left:
			case InputController.KeyType.Right:
				// Each direction press sets "to_move" and restarts the 0.15 s reset countdown in
				// Update.
				wolf_animator.SetBool ("to_move", true);
				reset_to_move_timer = 0.15f;
				break;
			case InputController.KeyType.Attack:
				if(!hero.m_isTalking)
				{
					if (GameSettingMgr.singleton.isUseCombo)
					{
						// realtimeSinceStartup ignores time scale; the timestamp is updated even
						// when attackA returns early during a transition.
						if (Time.realtimeSinceStartup - attackIntervalTimer < attackInterval)
						{
							return;
						}
					}
					attackA();
					attackIntervalTimer = Time.realtimeSinceStartup;
				}
				break;
			case InputController.KeyType.SP_ATK:
				if(!hero.m_isTalking)
				{
					SP_Attack();
					wolf_animator.SetBool ("sp_over", true);
				}
				break;
			case InputController.KeyType.PickUp:
				// Picking up isn't possible in wolf form; the hero only says the localised line
				// when something is in focus.
				if(hero.FocusItemOnGround != null || hero.FocusSceneItem != null)
				{
					hero.Talking(pickUpDialog[GameSettingMgr.singleton.language]);
				}
				break;
		}
	}
	/// <summary>
	/// Moves the combo forward by state: run starts dashAttack, idle or move starts attackA, jump
	/// starts jump_attack, and later steps set the bool for the next link; attackAAA has no next
	/// step here.
	/// </summary>
	public void attackA()
	{
		if(wolf_animator.IsInTransition (0))
			return;

		AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0);

		// Clears any pending special so an attack press overrides it.
		wolf_animator.SetBool ("to_sp", false);

		if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.run"))
		{
			wolf_animator.Play ("dashAttack");
			wolf_animator.SetBool ("a", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.dashAttack"))
		{
			wolf_animator.SetBool ("a", true);
			wolf_animator.SetBool ("a_aa", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.jump_attack"))
		{
			wolf_animator.SetBool ("a", true);
			wolf_animator.SetBool ("a_aa", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.specialAction"))
		{
			wolf_animator.SetBool ("a", true);
			wolf_animator.SetBool ("a_aa", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.idle") 
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.move"))
		{
			wolf_animator.Play ("attackA");
			// Update(0) applies the new state at once without moving time forward, so the bools
			// set next act on attackA.
			wolf_animator.Update (0);
			wolf_animator.SetBool ("a_aa", false);
			wolf_animator.SetBool ("attack_2_skill", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackA"))
		{
			wolf_animator.SetBool ("a_aa", true);
			wolf_animator.SetBool ("aa_aaa", false);
			wolf_animator.SetBool ("attack_2_skill", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackAA"))
		{
			wolf_animator.SetBool ("aa_aaa", true);
			wolf_animator.SetBool ("aaa_aaaa", false);
			wolf_animator.SetBool ("attack_2_skill", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.jump"))
		{
			wolf_animator.Play ("jump_attack");
			wolf_animator.SetBool ("a", false);
		}

	}

	/// <summary>
	/// In a transition, special starts only when the wolf is heading into idle, move or run;
	/// otherwise it sets "to_sp" on combo states and clears their next-attack bool so the special
	/// wins.
	/// </summary>
	public void SP_Attack()
	{
		AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0); 
		AnimatorStateInfo wolf_nextState = wolf_animator.GetNextAnimatorStateInfo (0);
		if(wolf_animator.IsInTransition (0))
		{
			if(wolf_nextState.fullPathHash == Animator.StringToHash ("Base Layer.idle") 
				|| wolf_nextState.fullPathHash == Animator.StringToHash ("Base Layer.move")
				|| wolf_nextState.fullPathHash == Animator.StringToHash ("Base Layer.run"))
			{
				wolf_animator.Play ("specialAction");
			}
			return;
		}

		wolf_animator.SetBool ("a", false);

		if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.idle") 
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.move")
			|| wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.run"))
		{
			wolf_animator.Play ("specialAction");
			wolf_animator.CrossFade ("specialAction", 0.1f);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackA"))
		{
			wolf_animator.SetBool ("to_sp", true);
			wolf_animator.SetBool ("a_aa", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackAA"))
		{
			wolf_animator.SetBool ("to_sp", true);
			wolf_animator.SetBool ("aa_aaa", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackAAA"))
		{
			wolf_animator.SetBool ("to_sp", true);
			wolf_animator.SetBool ("aaa_aaaa", false);
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.dashAttack"))
		{
			wolf_animator.SetBool ("to_sp", true);
		}
	}

	/// <summary>
	/// Reloads the damage object on each state change: critical and team always, damage fields only
	/// for attack states, which keep the old values otherwise.
	/// </summary>
	void setDamageInfo()
	{
		DamageInfo di = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		di.critical = hero.propertiesInspector.critical;
		di.attacker_team_type = hero.MyTeamType;
		AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0);
		if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackA"))
		{
			// With a scabbard, attackA and dashAttack become sure criticals and trigger it.
			if (hero.scabbard != null)
			{
				di.critical = 100;
				hero.scabbard.Trigger();
			}
			// Damage is (wolf_damage + Attack) times the state's factor, truncated: 20 + 35 = 55,
			// times 0.9 = 49.5, gives 49.
			di.damage = (int)((wolf_damage + hero.Attribute.Attack) * 0.9f);
			di.damage_width = 0.5f;

			di.hard_value = 5;
			di.back_dis = 0.3f;
			di.attack_effect = "beScratch";
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackAA"))
		{
			di.damage = (int)((wolf_damage + hero.Attribute.Attack) * 1.0f);
			di.damage_width = 0.6f;

			di.hard_value = 5;
			di.back_dis = 0.3f;
			di.attack_effect = "beScratch";
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.attack.attackAAA"))
		{
			di.damage = (int)((wolf_damage + hero.Attribute.Attack) * 1.1f);
			di.damage_width = 0.7f;

			di.hard_value = 25;
			di.back_dis = 0.5f;
			di.attack_effect = "beScratch";
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.dashAttack"))
		{
			if (hero.scabbard != null)
			{
				di.critical = 100;
				hero.scabbard.Trigger();
			}
			di.damage = (int)((wolf_damage + hero.Attribute.Attack) * 1.05f);
			di.damage_width = 0.7f;

			di.hard_value = 5;
			di.back_dis = 0.6f;
			di.attack_effect = "beScratch";
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.jump_attack"))
		{
			di.damage = (int)(wolf_damage + hero.Attribute.Attack);
			di.damage_width = 0.5f;

			di.hard_value = 5;
			di.back_dis = 0.4f;
			di.attack_effect = "beScratch";
		}
		else if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.specialAction"))
		{
			di.damage = (int)((wolf_damage + hero.Attribute.Attack) * 0.8f);
			di.damage_width = 0.8f;

			di.hard_value = 4;
			di.back_dis = 0.3f;
			di.attack_effect = "blood_spread_effect";
		}
	}
	/// <summary>
	/// Passes the string through to the hero unchanged; this method does not parse it.
	/// </summary>
	[OPS.Obfuscator.Attribute.DoNotRenameAttribute]
	public void DashFront(string speed_duration)
	{
		hero.DashFront(speed_duration);
	}

	/// <summary>
	/// LateUpdate runs after every Update in the frame, so hero sprites turned on during Update are
	/// off again before rendering, apart from the dialog, sign, head-tip and PvP HP renderers.
	/// </summary>
	void LateUpdate()
	{
		if(!isWolfOver && isWolfStart)
		{
			for(int i = 0; i < sr_all_list.Count; i++)
			{
				SpriteRenderer sr = sr_all_list[i] as SpriteRenderer;
				if (sr != null && (!sr.transform.name.Equals("dialogBox")) && (!sr.transform.name.Equals("sign")) && (!sr.transform.name.Equals("UI_head_tips")) && (!sr.transform.name.Equals("UI_pvp_hp")))
				{
					sr.enabled = false;
				}
			}
		}
	}
	/// <summary>
	/// Walks the tree depth-first; every renderer goes into sr_all_list, and only renderers enabled
	/// now go into sr_list.
	/// </summary>
	private void setup_sr_list(Transform t)
	{
		SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
		if(sr != null)
		{
			sr_all_list.Add(sr);
			if(sr.enabled)
				sr_list.Add(sr);
		}
		for(int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			setup_sr_list(child);
		}
	}
	/// <summary>
	/// Runs on every client; in Wolf special-status mode it returns, otherwise it shows the hero
	/// again, hides the wolf's children and ends the form after 0.3 s.
	/// </summary>
	[PunRPC]
	protected void RpcRecoverHero()
	{
		bool isNeedCountDown = true;
		if (GameSettingMgr.singleton.gameMode == GameMode.PVP_SpecialStatus && ddSystem.pvpMgr.pvpMode as PVPSpecialStatusMode != null && (ddSystem.pvpMgr.pvpMode as PVPSpecialStatusMode).GetStatusType() == PVPSpecialStatusMode.StatusType.Wolf)
		{
			isNeedCountDown = false;
		}
		if (isNeedCountDown == false)
			return;
		isWolfOver = true;
		for(int i = 0; i < sr_list.Count; i++)
		{
			SpriteRenderer sr = sr_list[i] as SpriteRenderer;
			if(sr != null)
			{
				sr.enabled = true;
			}
		}

		GameObject effect = ddSystem.effectsMgr.getEffectByName("summon_effect");
		Vector3 pos = transform.position;
		pos.y -= 0.1f;
		effect.transform.position = pos;

		hero.GetComponent<HumanAppearance>().ShowWeapon();
		hero.ColorBean.RecoverSpriteRendererColor_Hero();
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
		// Only the attack observer is removed here; the stage observers stay until OnDestroy.
		CharacterAttackSub.GetInstance().removeObserver(this);
		StartCoroutine(recoverHeroEnd());
	}
	/// <summary>
	/// Waits 0.3 s for the summon effect before telling the hero the form is over; only the owner
	/// broadcasts DestorySelf to this object and its children.
	/// </summary>
	private IEnumerator recoverHeroEnd()
	{
		yield return new WaitForSeconds(0.3f);
		hero.WerewolfOver();
		if (IsOwner)
		{
			BroadcastMessage("DestorySelf");
		}
	}

	/// <summary>
	/// Attack events from other objects, matched by name, are skipped; only the wolf's own hits
	/// during specialAction heal the hero.
	/// </summary>
	public void onNotify(ObEvent obEvent)
	{
		switch(obEvent.type)
		{
			case (ObEventType.CharacterAttack):
				AttackInfo ai = (AttackInfo)obEvent.obj;
				if(ai != null && ai.attacker != null && !ai.attacker.name.Equals(transform.name))
					break;
				AnimatorStateInfo wolf_currstate = wolf_animator.GetCurrentAnimatorStateInfo (0); 
				if(wolf_currstate.fullPathHash == Animator.StringToHash ("Base Layer.specialAction"))
				{
					int healing_number = ai.real_damage * wolf_special_attack_healing_percent / 100;
					hero.propertiesInspector.CurrentHp += healing_number;
					GameObject effect_healing = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
					effect_healing.transform.parent = transform;
					effect_healing.transform.localPosition = new Vector3(0, 0, -0.2f);
					hero.DamageValueShow(healing_number, false, Debuff.DebuffType.None);
					ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString());
				}
				break;
			case (ObEventType.BeforeStageChange):
				// Before a stage change the wolf moves under the system object, and afterwards it
				// moves back under the new stage's other layer.
				transform.parent = ddSystem.transform;
				break;
			case (ObEventType.StageChanged):
					transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
				break;
		}
	}

	/// <summary>
	/// Always removes the observers; outside PVE nothing else runs, and in PVE with a hero still
	/// present it repeats most of RpcRecoverHero and ends the form at once.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		ClearSelfFromSub();
		if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
		{
			return;
		}
		if(hero != null)
		{
			isWolfOver = true;
			for(int i = 0; i < sr_list.Count; i++)
			{
				SpriteRenderer sr = sr_list[i] as SpriteRenderer;
				if(sr != null)
				{
					sr.enabled = true;
				}
			}
			hero.GetComponent<HumanAppearance>().ShowWeapon();
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.SetActive(false);
			}
			hero.WerewolfOver();
		}
	}

	public void ClearSelfFromSub()
	{
		CharacterAttackSub.GetInstance().removeObserver(this);
		BeforeStageChangeSub.getInstance().removeObserver(this);
		StageChangedSub.getSingleton().removeObserver(this);
	}

	/// <summary>
	/// Keys here must match RestoreState; a new persisted field needs an entry in both.
	/// </summary>
	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("duration", duration);
		saveDict.SetAttribute("wolf_timer", wolf_timer);

		saveDict.SetAttribute("wolf_damage", wolf_damage);
		saveDict.SetAttribute("wolf_move_speed", wolf_move_speed);
		saveDict.SetAttribute("wolf_special_attack_healing_percent", wolf_special_attack_healing_percent);

		saveDict.SetAttribute("isWolfStart", isWolfStart);
		saveDict.SetAttribute("isWolfOver", isWolfOver);
		saveDict.SetAttribute("lastFrame_pos", lastFrame_pos);
		saveDict.SetAttribute("wolf_move_timer", wolf_move_timer);
		saveDict.SetAttribute("wolf_true_speed", wolf_true_speed);
		saveDict.SetAttribute("move_smoke_timer", move_smoke_timer);

		saveDict.SetAttribute("hero_and_wolf_noumenon_diff_y", hero_and_wolf_noumenon_diff_y);
		saveDict.SetAttribute("reset_to_move_timer", reset_to_move_timer);
		saveDict.SetAttribute("check_enemiesOver_timer", check_enemiesOver_timer);
		saveDict.SetAttribute("isInit", isInit);
		saveDict.SetAttribute("boxCollider_hideTimer", boxCollider_hideTimer);

		saveDict.SetAttribute("attackIntervalTimer", attackIntervalTimer);
		saveDict.SetAttribute("attackInterval", attackInterval);
	}
	/// <summary>
	/// Restores only plain values; the hero, animators and sprite lists stay unchanged here.
	/// </summary>
	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("duration", out duration);
		saveDict.TryGetAttribute("wolf_timer", out wolf_timer);

		saveDict.TryGetAttribute("wolf_damage", out wolf_damage);
		saveDict.TryGetAttribute("wolf_move_speed", out wolf_move_speed);
		saveDict.TryGetAttribute("wolf_special_attack_healing_percent", out wolf_special_attack_healing_percent);

		saveDict.TryGetAttribute("isWolfStart", out isWolfStart);
		saveDict.TryGetAttribute("isWolfOver", out isWolfOver);
		saveDict.TryGetAttribute("lastFrame_pos", ref lastFrame_pos);
		saveDict.TryGetAttribute("wolf_move_timer", out wolf_move_timer);
		saveDict.TryGetAttribute("wolf_true_speed", out wolf_true_speed);
		saveDict.TryGetAttribute("move_smoke_timer", out move_smoke_timer);

		saveDict.TryGetAttribute("hero_and_wolf_noumenon_diff_y", out hero_and_wolf_noumenon_diff_y);
		saveDict.TryGetAttribute("reset_to_move_timer", out reset_to_move_timer);
		saveDict.TryGetAttribute("check_enemiesOver_timer", out check_enemiesOver_timer);
		saveDict.TryGetAttribute("isInit", out isInit);
		saveDict.TryGetAttribute("boxCollider_hideTimer", out boxCollider_hideTimer);

		saveDict.TryGetAttribute("attackIntervalTimer", out attackIntervalTimer);
		saveDict.TryGetAttribute("attackInterval", out attackInterval);
	}
}
}
